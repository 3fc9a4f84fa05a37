/*
 * Models an attached file node with a text Content value and a FileConnection reference to a file
 * connection node. Content is set straight from its attribute, while the FileConnectionName
 * attribute is only recorded as an unbound reference during parsing and turned into a node later
 * through BindReference. Both setters route through SetValue or SetReference with a per-field
 * counter, and the reference setter then calls OnFileConnectionChanged. Duplication maps the
 * reference through the shared dictionary, whereas merging takes the source node's reference
 * object as it is.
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
using Ixvatro.Languages.Biml.Connection;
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
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Task
{
    public partial class AstAttachedFileNode : AstNode
    {
        /// <summary>
        /// Each value field is paired with a counter that its property setter passes by reference
        /// into SetValue or SetReference.
        /// </summary>
        private string _content;
        private int _contentSetCount;
        private AstFileConnectionNode _fileConnection;
        private int _fileConnectionSetCount;

        public AstAttachedFileNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("Content", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Content
        {
            get { return _content; }
            set { SetValue(ref _content, value, "Content", ref _contentSetCount); }
        }

        /// <summary>
        /// The attribute name FileConnectionName differs from the property name FileConnection;
        /// parsing and emission use the former, while AddUnboundReference, BindReference, ForceNull
        /// and GetPropertyValue key on the latter.
        /// </summary>
        [AstXNameBinding("FileConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstFileConnectionNode FileConnection
        {
            get { return _fileConnection; }
            set
            {
                // OnFileConnectionChanged runs after every assignment, including null from
                // ForceNull, the lookup result from BindReference and the values set by
                // DuplicateInto and MergeFrom.
                SetReference(ref _fileConnection, value, "FileConnection", ref _fileConnectionSetCount);
                OnFileConnectionChanged();
            }
        }

        partial void OnFileConnectionChanged();

        /// <summary>
        /// The new modifier hides the base static; it gives the class name, while
        /// GetSchemaLocalName gives the element name AttachedFile.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAttachedFileNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "AttachedFile";
        }

        /// <summary>
        /// Known attribute names are consumed and return early; anything else, including a
        /// differently cased name, goes to the base. Comparing an XName with a string converts the
        /// string to a name with no namespace, so a namespaced Content attribute does not match.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "Content")
            {
                ParseAttributeValue<string>(attribute, "Content", value => Content = value);
                return;
            }

            if (attribute.Name == "FileConnectionName")
            {
                // The reference is not resolved here: the attribute is recorded under the property
                // name "FileConnection", which is the name BindReference later checks for.
                AddUnboundReference("FileConnection", attribute, context);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// When the lookup finds a file connection node the property is set and true is returned; a
        /// null lookup result, or any other property name, leaves the answer to the base.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "FileConnection")
            {
                AstFileConnectionNode referenceValue = LookupReference<AstFileConnectionNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    FileConnection = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        /// <summary>
        /// Clears FileConnection when it is the named property, yet still passes the call to the
        /// base for every name, so base handling runs for FileConnection too.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "FileConnection")
            {
                FileConnection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        /// <summary>
        /// Base attributes are written first, then Content with null as its default value, then the
        /// reference under its attribute name FileConnectionName.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "Content", Content, null);
            EmitReferenceAttribute(builder, "FileConnectionName", FileConnection);
        }

        /// <summary>
        /// Creates an empty node under parentItem carrying only the XML property and element names;
        /// DuplicateInto then supplies Content and the reference.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstAttachedFileNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs first; a target of another type then raises ArgumentException.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAttachedFileNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.Content = Content;
            // Content is assigned directly, while the reference goes through DuplicateReference
            // with the shared duplicateMapping rather than being copied as it is.
            result.FileConnection = DuplicateReference(FileConnection, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a node of another type throws InvalidCastException; unlike
            // DuplicateInto, the source's FileConnection object itself is assigned, not looked up
            // in any mapping.
            var node = (AstAttachedFileNode)frameworkItem;
            Content = node.Content;
            FileConnection = node.FileConnection;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Each emit call receives the requested propertyName alongside the name it handles;
            // the reference call also gets FileConnectionName, the attribute the property is
            // written under.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "Content", Content);
            EmitReferenceXml(propertyName, "FileConnection", "FileConnectionName", FileConnection);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Case-sensitive name lookup; FileConnection returns the node itself, which stays null
            // until it is bound or set.
            switch (propertyName)
            {
                case "Content":
                    return Content;
                case "FileConnection":
                    return FileConnection;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // Content goes through AppendJsonValue with null as its default, while the reference
            // uses AppendJsonReference, which is not given includeDefaultValues.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Content", Content, null);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "FileConnection", FileConnection);
        }

        public override bool StructureEquals(object value)
        {
            // False for null or another type; otherwise the base must agree, Content must match by
            // ordinal string equality, and the references must satisfy ReferenceStructureEquals.
            var node = value as AstAttachedFileNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(Content, node.Content)
                && ReferenceStructureEquals(FileConnection, node.FileConnection);
        }
    }
}
