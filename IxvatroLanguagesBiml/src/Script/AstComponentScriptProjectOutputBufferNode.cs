/*
 * Describes one output buffer of a script component project. It is a named node that carries a
 * script-facing name, an exclusion group, a synchronous flag, an output id and an ordered
 * collection of column nodes. ScriptName falls back to Name with its white space removed when no
 * value was set. IsSynchronous starts as true, while the integer attributes start at zero.
 * ParseAttribute and ParseChild fill these from an "OutputBuffer" element. The emit, JSON, lookup,
 * duplication, merge and equality overrides each call the base version first and then handle this
 * type's members in the same fixed order.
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
    public partial class AstComponentScriptProjectOutputBufferNode : AstNamedNode
    {
        /// <summary>
        /// Holds the explicit value only; while it is null, ScriptName derives one from Name.
        /// </summary>
        private string _scriptName;
        private int _scriptNameSetCount;
        /// <summary>
        /// Zero is both the field default and the default passed to EmitAttribute and
        /// AppendJsonValue.
        /// </summary>
        private int _exclusionGroup;
        private int _exclusionGroupSetCount;
        /// <summary>
        /// Starts as true, unlike the other fields; the true passed as the default to EmitAttribute
        /// and AppendJsonValue must match this initializer.
        /// </summary>
        private bool _isSynchronous = true;
        private int _isSynchronousSetCount;
        /// <summary>
        /// Has the same zero default as ExclusionGroup on both output paths.
        /// </summary>
        private int _outputId;
        private int _outputIdSetCount;
        /// <summary>
        /// Created once in the constructor; Columns has no setter, so parsing, duplication and
        /// merging all work on this same collection.
        /// </summary>
        private VulcanCollection<AstComponentScriptProjectOutputBufferColumnNode> _columns;

        public AstComponentScriptProjectOutputBufferNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _columns = CreateCollection<AstComponentScriptProjectOutputBufferColumnNode>("Columns");
        }

        /// <summary>
        /// The name the generated code uses: the Name without its white space unless one is given.
        /// </summary>
        [AstXNameBinding("ScriptName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ScriptName
        {
            // Example: with Name "Main Output" and nothing set, the getter returns "MainOutput";
            // with Name null it returns null. An explicit value is returned unchanged. The derived
            // name is recomputed on each read, so renaming the buffer changes it until an explicit
            // name is set.
            get { return _scriptName ?? (Name == null ? null : string.Concat(Name.Where(c => !char.IsWhiteSpace(c)))); }
            set { SetValue(ref _scriptName, value, "ScriptName", ref _scriptNameSetCount); }
        }

        [AstXNameBinding("ExclusionGroup", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int ExclusionGroup
        {
            get { return _exclusionGroup; }
            set { SetValue(ref _exclusionGroup, value, "ExclusionGroup", ref _exclusionGroupSetCount); }
        }

        [AstXNameBinding("IsSynchronous", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsSynchronous
        {
            get { return _isSynchronous; }
            set { SetValue(ref _isSynchronous, value, "IsSynchronous", ref _isSynchronousSetCount); }
        }

        [AstXNameBinding("OutputId", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int OutputId
        {
            get { return _outputId; }
            set { SetValue(ref _outputId, value, "OutputId", ref _outputIdSetCount); }
        }

        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstComponentScriptProjectOutputBufferColumnNode> Columns
        {
            get { return _columns; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstComponentScriptProjectOutputBufferNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "OutputBuffer";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Each attribute name is compared as an unqualified XName. The first match parses the
            // value, assigns it through the property setter and returns; any other attribute goes
            // to the base parser.
            if (attribute.Name == "ScriptName")
            {
                ParseAttributeValue<string>(attribute, "ScriptName", value => ScriptName = value);
                return;
            }

            if (attribute.Name == "ExclusionGroup")
            {
                ParseAttributeValue<int>(attribute, "ExclusionGroup", value => ExclusionGroup = value);
                return;
            }

            if (attribute.Name == "IsSynchronous")
            {
                // Parsed as bool by ParseAttributeValue; when the attribute is absent, the field
                // keeps its initial true.
                ParseAttributeValue<bool>(attribute, "IsSynchronous", value => IsSynchronous = value);
                return;
            }

            if (attribute.Name == "OutputId")
            {
                ParseAttributeValue<int>(attribute, "OutputId", value => OutputId = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Columns", context))
            {
                // Only elements named "Column" get a node, created with this buffer as its parent;
                // the factory returns null for any other name.
                ParseCollection<AstComponentScriptProjectOutputBufferColumnNode>(child, Columns, context, elementName => elementName == "Column" ? new AstComponentScriptProjectOutputBufferColumnNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // ScriptName is read through the getter, so a buffer that has a Name hands the derived
            // name to EmitAttribute even when none was parsed.
            EmitAttribute(builder, "ScriptName", ScriptName, null);
            EmitAttribute(builder, "ExclusionGroup", ExclusionGroup, default(int));
            // The third argument is the default value; it is true here to match the field
            // initializer, while the integer attributes use zero.
            EmitAttribute(builder, "IsSynchronous", IsSynchronous, true);
            EmitAttribute(builder, "OutputId", OutputId, default(int));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // The emit call stays on the left of || so it always runs.
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Kept in step with GetBimlChildFragment, whose only addition to the base is the
            // Columns collection.
            return Columns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            // Adds each column after the base nodes, in collection order.
            if (_columns != null)
            {
                foreach (AstComponentScriptProjectOutputBufferColumnNode item in _columns)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstComponentScriptProjectOutputBufferNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // Checked after the base copy has run, so a target of the wrong type has already been
            // changed by the base when the ArgumentException is thrown.
            var result = targetItem as AstComponentScriptProjectOutputBufferNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Copying through the getter hands a name derived from Name to the target's setter as
            // an explicit value.
            result.ScriptName = ScriptName;
            result.ExclusionGroup = ExclusionGroup;
            result.IsSynchronous = IsSynchronous;
            result.OutputId = OutputId;
            // Columns are duplicated last, with the same mapping dictionary that the base call
            // received.
            DuplicateCollection(Columns, result.Columns, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast: a node of another type throws InvalidCastException after the base
            // merge has already run.
            var node = (AstComponentScriptProjectOutputBufferNode)frameworkItem;
            // Scalar values are overwritten from the source, including default values such as zero
            // or true, while the columns go through MergeCollection.
            ScriptName = node.ScriptName;
            ExclusionGroup = node.ExclusionGroup;
            IsSynchronous = node.IsSynchronous;
            OutputId = node.OutputId;
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "ScriptName", ScriptName);
            EmitAttributeXml(propertyName, "ExclusionGroup", ExclusionGroup);
            EmitAttributeXml(propertyName, "IsSynchronous", IsSynchronous);
            EmitAttributeXml(propertyName, "OutputId", OutputId);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Keys match the property names; unknown names go to the base lookup.
            switch (propertyName)
            {
                case "ScriptName":
                    return ScriptName;
                case "ExclusionGroup":
                    return ExclusionGroup;
                case "IsSynchronous":
                    return IsSynchronous;
                case "OutputId":
                    return OutputId;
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
            // Each scalar is given the same default as in GetBimlAttributeFragment, so both
            // outputs treat the same values as defaults.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ScriptName", ScriptName, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ExclusionGroup", ExclusionGroup, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsSynchronous", IsSynchronous, true);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "OutputId", OutputId, default(int));
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Columns", Columns);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstComponentScriptProjectOutputBufferNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Reached only when value is this type or a subclass and the base comparison holds. It
            // then compares the four scalars, reading ScriptName through its getter, and compares
            // the columns structurally.
            return Equals(ScriptName, node.ScriptName)
                && Equals(ExclusionGroup, node.ExclusionGroup)
                && Equals(IsSynchronous, node.IsSynchronous)
                && Equals(OutputId, node.OutputId)
                && CollectionStructureEquals(Columns, node.Columns);
        }
    }
}
