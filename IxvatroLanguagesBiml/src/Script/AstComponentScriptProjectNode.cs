/*
 * Models a script component project in the Biml AST. On top of what AstScriptProjectNode holds, it
 * owns one optional input buffer node and an ordered collection of output buffer nodes. ParseChild
 * fills both from a "ScriptComponentProject" element. The Biml, JSON, property lookup,
 * duplication, merge and structural-equality overrides each call the base version first and then
 * handle these two children. The child nodes are created with this node as their parent item, so
 * the buffers are attached to the project that parsed or duplicated them. When a new child kind is
 * added, HasAnyBimlChildNodes and GetBimlChildFragment must be changed together.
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
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Script
{
    public partial class AstComponentScriptProjectNode : AstScriptProjectNode
    {
        /// <summary>
        /// Single optional child that is null when none has been parsed or assigned;
        /// HasAnyBimlChildNodes and DefinedAstNodes test for that case before using it.
        /// </summary>
        private AstComponentScriptProjectInputBufferNode _inputBuffer;
        /// <summary>
        /// Passed by ref to SetChild, together with _inputBuffer, on each assignment through
        /// InputBuffer; nothing else in this class reads or writes it.
        /// </summary>
        private int _inputBufferSetCount;
        /// <summary>
        /// Created once in the constructor and never replaced, since OutputBuffers has no setter;
        /// callers change its contents, not the instance.
        /// </summary>
        private VulcanCollection<AstComponentScriptProjectOutputBufferNode> _outputBuffers;

        public AstComponentScriptProjectNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The "OutputBuffers" name given here matches the key used in GetPropertyValue,
            // GetJson and the Biml wrapper element.
            _outputBuffers = CreateCollection<AstComponentScriptProjectOutputBufferNode>("OutputBuffers");
        }

        [AstXNameBinding("InputBuffer", PropertyRole.Definition, SchemaType.Child, false)]
        public AstComponentScriptProjectInputBufferNode InputBuffer
        {
            get { return _inputBuffer; }
            // Parsing, duplication and merging all assign the child through this setter, so each
            // of them goes through SetChild rather than writing the field directly.
            set { SetChild(ref _inputBuffer, value, "InputBuffer", ref _inputBufferSetCount); }
        }

        [AstXNameBinding("OutputBuffer", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstComponentScriptProjectOutputBufferNode> OutputBuffers
        {
            get { return _outputBuffers; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstComponentScriptProjectNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "ScriptComponentProject";
        }

        /// <summary>
        /// Handles the two child elements this type adds and passes any other element to the base
        /// parser. The OutputBuffers factory builds a node only for elements named "OutputBuffer"
        /// and returns null for any other name, leaving ParseCollection to deal with it.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "InputBuffer", context))
            {
                InputBuffer = ParseSingleton<AstComponentScriptProjectInputBufferNode>(child, "InputBuffer", context, elementName => new AstComponentScriptProjectInputBufferNode(this));
                return;
            }

            if (IsElement(child, "OutputBuffers", context))
            {
                ParseCollection<AstComponentScriptProjectOutputBufferNode>(child, OutputBuffers, context, elementName => elementName == "OutputBuffer" ? new AstComponentScriptProjectOutputBufferNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // The base fragment is written first. Each Emit call sits on the left of || so it
            // always runs; with hasChildren first, short-circuiting would skip writing a child
            // once an earlier one had been written.
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitChild(builder, indentCount, InputBuffer) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "OutputBuffers", OutputBuffers) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Mirrors GetBimlChildFragment: an input buffer or at least one output buffer counts
            // as child content, so any new child kind must be added to both methods.
            return InputBuffer != null || OutputBuffers.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Extends the base list with the input buffer, when present, followed by every output
        /// buffer in collection order.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (InputBuffer != null)
            {
                list.Add(InputBuffer);
            }
            if (_outputBuffers != null)
            {
                foreach (AstComponentScriptProjectOutputBufferNode item in _outputBuffers)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node of the same type under the given parent and copies only the
            // XmlMapping property and element names; the children are copied separately by
            // DuplicateInto.
            return new AstComponentScriptProjectNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a target of the wrong type has already
            // received the base-level data when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstComponentScriptProjectNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Both child copies receive the same duplicateMapping dictionary as the base call, so
            // every copy made in one duplication shares one map.
            result.InputBuffer = DuplicateChild(InputBuffer, duplicateMapping);
            DuplicateCollection(OutputBuffers, result.OutputBuffers, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // Unlike DuplicateInto, this is a direct cast: a node of another type throws
            // InvalidCastException, after the base merge has already run.
            var node = (AstComponentScriptProjectNode)frameworkItem;
            InputBuffer = MergeChild(InputBuffer, node.InputBuffer, unboundReferences, mergeBoundXObjects);
            MergeCollection(OutputBuffers, node.OutputBuffers, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitChildXml(propertyName, "InputBuffer", InputBuffer);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Keys match the property names; any other name, including those of inherited
            // properties, goes to the base lookup.
            switch (propertyName)
            {
                case "InputBuffer":
                    return InputBuffer;
                case "OutputBuffers":
                    return OutputBuffers;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by ref through every call, so each append receives the
            // comma state left by the one before it; the order of the calls fixes the order of
            // keys in the output.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "InputBuffer", InputBuffer);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "OutputBuffers", OutputBuffers);
        }

        public override bool StructureEquals(object value)
        {
            // Returns false for null, for any object that is not this type or a subclass of it,
            // and when the base comparison fails; only after those checks are the two children
            // compared.
            var node = value as AstComponentScriptProjectNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ChildStructureEquals(InputBuffer, node.InputBuffer)
                && CollectionStructureEquals(OutputBuffers, node.OutputBuffers);
        }
    }
}
