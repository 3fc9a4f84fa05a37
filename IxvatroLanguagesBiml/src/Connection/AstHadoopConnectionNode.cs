/*
 * Models a Hadoop connection element that adds two optional child credential nodes, WebHCat and
 * WebHDFS, to what it inherits from its base connection node. Parsing sends each matching child
 * element through ParseSingleton with a factory that builds a credential node parented to this
 * connection. Every other child goes to the base parser. Each override that serializes, copies,
 * merges, lists or compares the node calls the base class first and then handles WebHCat before
 * WebHDFS, so output and list order are fixed. The two children are assigned only through their
 * setters, which hand the field and its set counter to SetChild.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Cube;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Languages.Biml.Dimension;
using Ixvatro.Languages.Biml.Fact;
using Ixvatro.Languages.Biml.FileFormat;
using Ixvatro.Languages.Biml.Layout;
using Ixvatro.Languages.Biml.LogProvider;
using Ixvatro.Languages.Biml.Metadata;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Principal;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Connection
{
    public partial class AstHadoopConnectionNode : AstConnectionBaseNode
    {
        /// <summary>
        /// Backing field for WebHCat; in this class it is written only through SetChild, which also
        /// receives _webHCatSetCount by reference.
        /// </summary>
        private AstHadoopCredentialNode _webHCat;
        private int _webHCatSetCount;
        /// <summary>
        /// Backing field for WebHDFS, paired with its own counter the same way as WebHCat.
        /// </summary>
        private AstHadoopCredentialNode _webHDFS;
        private int _webHDFSSetCount;

        public AstHadoopConnectionNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// The binding names the WebHCat child element and fixes its node type to
        /// AstHadoopCredentialNode, the same type the factory below creates.
        /// </summary>
        [AstXNameBinding("WebHCat", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstHadoopCredentialNode))]
        public AstHadoopCredentialNode WebHCat
        {
            get { return _webHCat; }
            // Parsing, duplication and merging all assign through this setter, so every path
            // reaches the field and its counter through SetChild.
            set { SetChild(ref _webHCat, value, "WebHCat", ref _webHCatSetCount); }
        }

        [AstXNameBinding("WebHDFS", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstHadoopCredentialNode))]
        public AstHadoopCredentialNode WebHDFS
        {
            get { return _webHDFS; }
            set { SetChild(ref _webHDFS, value, "WebHDFS", ref _webHDFSSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstHadoopConnectionNode"; }
        }

        /// <summary>
        /// The element name is fixed here, unlike the credential node's, which depends on which
        /// slot of its parent it fills.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "HadoopConnection";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Checks WebHCat before WebHDFS and returns on the first match, so one element is never
        /// handled twice. A child matching neither falls through to the base parser, which keeps
        /// inherited child elements recognized.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "WebHCat", context))
            {
                // The factory passed here creates the node with this connection as its parent,
                // which is what lets the credential node later work out its own element name.
                WebHCat = ParseSingleton<AstHadoopCredentialNode>(child, "WebHCat", context, CreateWebHCatItem);
                return;
            }

            if (IsElement(child, "WebHDFS", context))
            {
                WebHDFS = ParseSingleton<AstHadoopCredentialNode>(child, "WebHDFS", context, CreateWebHDFSItem);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Factory for ParseSingleton. Only the exact, case-sensitive name WebHDFS yields a new
        /// credential node parented to this connection; any other name yields null.
        /// </summary>
        private AstHadoopCredentialNode CreateWebHDFSItem(string elementName)
        {
            switch (elementName)
            {
                case "WebHDFS":
                    return new AstHadoopCredentialNode(this);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Same pattern as CreateWebHDFSItem, but matching only the name WebHCat.
        /// </summary>
        private AstHadoopCredentialNode CreateWebHCatItem(string elementName)
        {
            switch (elementName)
            {
                case "WebHCat":
                    return new AstHadoopCredentialNode(this);
                default:
                    return null;
            }
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
        }

        /// <summary>
        /// Collects the base children first and then appends WebHCat and WebHDFS. EmitChild sits on
        /// the left of each || so it always runs. With hasChildren on the left, a true result from
        /// the base would short-circuit and skip the children. Example: if the base returns true,
        /// WebHCat is set and WebHDFS is null, the result stays true whatever the WebHDFS call
        /// returns.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitChild(builder, indentCount, WebHCat) || hasChildren;
            hasChildren = EmitChild(builder, indentCount, WebHDFS) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // True as soon as either credential child is present, without consulting the base;
            // only when both are null does the base decide.
            return WebHDFS != null || WebHCat != null || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Extends the base list in place with the non-null credential children, WebHCat first. A
        /// null child is left out, so the list gains zero, one or two entries.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (WebHCat != null)
            {
                list.Add(WebHCat);
            }
            if (WebHDFS != null)
            {
                list.Add(WebHDFS);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node under the new parent that carries over only the XML mapping's
            // property and element names; DuplicateInto fills in the content afterwards.
            return new AstHadoopConnectionNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstHadoopConnectionNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Each child is copied through DuplicateChild with the shared mapping from original
            // items to their copies. The copy is assigned through the setter, so the target's
            // counter is updated by SetChild.
            result.WebHCat = DuplicateChild(WebHCat, duplicateMapping);
            result.WebHDFS = DuplicateChild(WebHDFS, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast: a frameworkItem of another type throws InvalidCastException instead
            // of being skipped.
            var node = (AstHadoopConnectionNode)frameworkItem;
            // MergeChild receives both the current and the incoming child, and its result replaces
            // the current one.
            WebHCat = MergeChild(WebHCat, node.WebHCat, unboundReferences, mergeBoundXObjects);
            WebHDFS = MergeChild(WebHDFS, node.WebHDFS, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // After the base has handled inherited properties, the requested name is forwarded
            // along with each child's own property name.
            EmitChildXml(propertyName, "WebHCat", WebHCat);
            EmitChildXml(propertyName, "WebHDFS", WebHDFS);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // A C# string switch is ordinal and case-sensitive, so any unmatched name, including a
            // differently cased one, is resolved by the base class.
            switch (propertyName)
            {
                case "WebHCat":
                    return WebHCat;
                case "WebHDFS":
                    return WebHDFS;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by reference through the base call and both child
            // calls, so whichever call writes first sets the flag for the next.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "WebHCat", WebHCat);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "WebHDFS", WebHDFS);
        }

        public override bool StructureEquals(object value)
        {
            // The as cast yields null for null or another type, so those compare unequal before
            // the base is asked. The children are then compared structurally in order, stopping at
            // the first difference.
            var node = value as AstHadoopConnectionNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ChildStructureEquals(WebHCat, node.WebHCat)
                && ChildStructureEquals(WebHDFS, node.WebHDFS);
        }
    }
}
