/*
 * Describes a script component's input buffer: the name its generated code uses, the pipeline
 * input ID it answers to, and a collection of column nodes. The constructor creates the Columns
 * collection, so it exists for the node's whole life. ParseChild fills it from a Columns element,
 * and DuplicateInto and MergeFrom fill it by copying. The scalar attributes go through
 * ParseAttribute and the setters. The column collection is carried alongside them through Biml
 * child output, JSON, structural comparison and DefinedAstNodes, which lists the columns after
 * whatever the base class returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    public partial class AstComponentScriptProjectInputBufferNode : AstNamedNode
    {
        /// <summary>
        /// Stays null until ScriptName is assigned; while it is null, the getter derives a name
        /// from Name.
        /// </summary>
        private string _scriptName;
        private int _scriptNameSetCount;
        /// <summary>
        /// The value the generated ProcessInput compares the pipeline's input ID against; it starts
        /// at 0 and only changes through the setter.
        /// </summary>
        private int _inputId;
        private int _inputIdSetCount;
        /// <summary>
        /// Assigned only in the constructor, and the Columns property has no setter, so callers
        /// change the collection's contents but never replace the collection itself.
        /// </summary>
        private VulcanCollection<AstComponentScriptProjectInputBufferColumnNode> _columns;

        public AstComponentScriptProjectInputBufferNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Created before any parsing can happen, so ParseChild, DuplicateCollection and
            // MergeCollection always have a collection to fill.
            _columns = CreateCollection<AstComponentScriptProjectInputBufferColumnNode>("Columns");
        }

        /// <summary>
        /// The name the generated code uses: the Name without its white space unless one is given.
        /// </summary>
        [AstXNameBinding("ScriptName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ScriptName
        {
            // For example, Name "Input 0" with no explicit ScriptName gives "Input0", and a null
            // Name gives null; the derived value is computed on every read and is not stored in
            // _scriptName.
            get { return _scriptName ?? (Name == null ? null : string.Concat(Name.Where(c => !char.IsWhiteSpace(c)))); }
            set { SetValue(ref _scriptName, value, "ScriptName", ref _scriptNameSetCount); }
        }

        [AstXNameBinding("InputId", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int InputId
        {
            get { return _inputId; }
            set { SetValue(ref _inputId, value, "InputId", ref _inputIdSetCount); }
        }

        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstComponentScriptProjectInputBufferColumnNode> Columns
        {
            get { return _columns; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstComponentScriptProjectInputBufferNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "InputBuffer";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ScriptName")
            {
                ParseAttributeValue<string>(attribute, "ScriptName", value => ScriptName = value);
                return;
            }

            if (attribute.Name == "InputId")
            {
                ParseAttributeValue<int>(attribute, "InputId", value => InputId = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Columns", context))
            {
                // The factory builds a column with this node as its parent for each Column element
                // and returns null for any other element name.
                ParseCollection<AstComponentScriptProjectInputBufferColumnNode>(child, Columns, context, elementName => elementName == "Column" ? new AstComponentScriptProjectInputBufferColumnNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Writes the getter's value, so a name derived from Name is emitted even when no
            // ScriptName was given; it equals the null default only when both _scriptName and Name
            // are null.
            EmitAttribute(builder, "ScriptName", ScriptName, null);
            EmitAttribute(builder, "InputId", InputId, default(int));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection sits on the left of || so it always runs; written the other way
            // round, a true hasChildren from the base would short-circuit the call and the columns
            // would never be written.
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Columns.Count > 0 short-circuits, so the base check only runs for a node without
            // columns.
            return Columns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // The base list is extended in place and returned, with the columns added after the
            // base entries in collection order.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_columns != null)
            {
                foreach (AstComponentScriptProjectInputBufferColumnNode item in _columns)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the XML mapping names are copied; ScriptName, InputId and the columns arrive
            // later through DuplicateInto.
            return new AstComponentScriptProjectInputBufferNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstComponentScriptProjectInputBufferNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Copies the getter's value, so when no ScriptName was set the target receives the
            // name derived from this node's Name rather than null.
            result.ScriptName = ScriptName;
            result.InputId = InputId;
            // Columns go through DuplicateCollection with the same duplicateMapping the base copy
            // used.
            DuplicateCollection(Columns, result.Columns, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a source of another type raises InvalidCastException after
            // base.MergeFrom has already run.
            var node = (AstComponentScriptProjectInputBufferNode)frameworkItem;
            // Like DuplicateInto, this reads the getter, so a derived name is handed to the setter
            // as an explicit value.
            ScriptName = node.ScriptName;
            InputId = node.InputId;
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "ScriptName", ScriptName);
            EmitAttributeXml(propertyName, "InputId", InputId);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "ScriptName":
                    return ScriptName;
                case "InputId":
                    return InputId;
                // Returns the collection instance itself, not a copy, so callers can change its
                // contents.
                case "Columns":
                    return Columns;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ScriptName", ScriptName, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "InputId", InputId, default(int));
            // Columns are appended last, after the two scalars, and includeEmptyCollections is
            // used only by this call.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Columns", Columns);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstComponentScriptProjectInputBufferNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // ScriptName is compared through its getter, so two buffers with the same Name and no
            // explicit ScriptName match on it; the columns are compared with
            // CollectionStructureEquals.
            return Equals(ScriptName, node.ScriptName)
                && Equals(InputId, node.InputId)
                && CollectionStructureEquals(Columns, node.Columns);
        }
    }
}
