/*
 * Models one column mapping entry, written and read as a Column element. It pairs a required
 * SourceColumn with an optional TargetColumn, plus IsUsed, SortKeyPosition, Mapping and Target
 * values. Every property setter goes through SetValue with its own counter, and Validate reads the
 * SourceColumn counter to decide whether the required attribute is missing. Parsing, Biml, XML and
 * JSON output, lookup by name, duplication, merging and structural comparison each list the same
 * six properties in the same order, after handing inherited members to the base class. Adding a
 * property therefore means updating every one of these methods.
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
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Transformation
{
    public partial class AstDataflowColumnMappingNode : AstNamedNode
    {
        /// <summary>
        /// Each value field is paired with a counter that its property setter passes by reference
        /// to SetValue. Validate and MergeFrom use only _sourceColumnSetCount.
        /// </summary>
        private string _sourceColumn;
        private int _sourceColumnSetCount;
        private string _targetColumn;
        private int _targetColumnSetCount;
        /// <summary>
        /// IsUsed starts as true rather than false. The Biml and JSON writers pass true as its
        /// default, so they agree with this starting value.
        /// </summary>
        private bool _isUsed = true;
        private int _isUsedSetCount;
        private int _sortKeyPosition;
        private int _sortKeyPositionSetCount;
        private string _mapping;
        private int _mappingSetCount;
        private string _target;
        private int _targetSetCount;

        public AstDataflowColumnMappingNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// This is the only binding here whose last argument is true, and SourceColumn is the only
        /// property that Validate checks.
        /// </summary>
        [AstXNameBinding("SourceColumn", PropertyRole.Definition, SchemaType.Attribute, true)]
        public string SourceColumn
        {
            get { return _sourceColumn; }
            // Writes go through SetValue with the counter passed by reference. Assigning
            // _sourceColumn directly would leave that counter untouched, and Validate depends on
            // the counter.
            set { SetValue(ref _sourceColumn, value, "SourceColumn", ref _sourceColumnSetCount); }
        }

        [AstXNameBinding("TargetColumn", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string TargetColumn
        {
            get { return _targetColumn; }
            set { SetValue(ref _targetColumn, value, "TargetColumn", ref _targetColumnSetCount); }
        }

        [AstXNameBinding("IsUsed", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsUsed
        {
            get { return _isUsed; }
            set { SetValue(ref _isUsed, value, "IsUsed", ref _isUsedSetCount); }
        }

        [AstXNameBinding("SortKeyPosition", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int SortKeyPosition
        {
            get { return _sortKeyPosition; }
            set { SetValue(ref _sortKeyPosition, value, "SortKeyPosition", ref _sortKeyPositionSetCount); }
        }

        [AstXNameBinding("Mapping", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Mapping
        {
            get { return _mapping; }
            set { SetValue(ref _mapping, value, "Mapping", ref _mappingSetCount); }
        }

        [AstXNameBinding("Target", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Target
        {
            get { return _target; }
            set { SetValue(ref _target, value, "Target", ref _targetSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            // Declared new because it hides the base class's static member of the same name. It
            // returns the class name, not the Column element name.
            get { return "AstDataflowColumnMappingNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // The XML local name is Column, which differs from the class name, so lookups by
            // element name must use Column.
            return "Column";
        }

        /// <summary>
        /// Known attribute names are tested one at a time, and each branch returns after storing
        /// the converted value through its setter. Any other name falls through to the base parser,
        /// so inherited attributes are still read.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "SourceColumn")
            {
                ParseAttributeValue<string>(attribute, "SourceColumn", value => SourceColumn = value);
                return;
            }

            if (attribute.Name == "TargetColumn")
            {
                ParseAttributeValue<string>(attribute, "TargetColumn", value => TargetColumn = value);
                return;
            }

            // IsUsed and SortKeyPosition are converted by ParseAttributeValue to bool and int
            // through its type argument, rather than kept as text.
            if (attribute.Name == "IsUsed")
            {
                ParseAttributeValue<bool>(attribute, "IsUsed", value => IsUsed = value);
                return;
            }

            if (attribute.Name == "SortKeyPosition")
            {
                ParseAttributeValue<int>(attribute, "SortKeyPosition", value => SortKeyPosition = value);
                return;
            }

            if (attribute.Name == "Mapping")
            {
                ParseAttributeValue<string>(attribute, "Mapping", value => Mapping = value);
                return;
            }

            if (attribute.Name == "Target")
            {
                ParseAttributeValue<string>(attribute, "Target", value => Target = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes are written first, so inherited attributes come before these six in
            // the output.
            base.GetBimlAttributeFragment(builder);
            // Each call gets the current value and a default to compare against. The defaults are
            // null for the strings, true for IsUsed and 0 for SortKeyPosition, which match the
            // fields' starting values.
            EmitAttribute(builder, "SourceColumn", SourceColumn, null);
            EmitAttribute(builder, "TargetColumn", TargetColumn, null);
            EmitAttribute(builder, "IsUsed", IsUsed, true);
            EmitAttribute(builder, "SortKeyPosition", SortKeyPosition, default(int));
            EmitAttribute(builder, "Mapping", Mapping, null);
            EmitAttribute(builder, "Target", Target, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // The check reads the counter, not the value. The outcome therefore depends on what
            // SetValue did to _sourceColumnSetCount, not on whether SourceColumn is null.
            if (_sourceColumnSetCount < 1)
            {
                ReportRequired(validationReporter, "SourceColumn");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Builds an empty node of the same type under the given parent and copies only the XML
            // mapping names. The property values are filled in afterwards by DuplicateInto.
            return new AstDataflowColumnMappingNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Base members are copied before the type check. A target of the wrong type raises
            // ArgumentException only after that base copy has already run.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstDataflowColumnMappingNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Values are copied through the target's setters, so the target's counters change
            // through its own SetValue calls. This node's counters are not copied.
            result.SourceColumn = SourceColumn;
            result.TargetColumn = TargetColumn;
            result.IsUsed = IsUsed;
            result.SortKeyPosition = SortKeyPosition;
            result.Mapping = Mapping;
            result.Target = Target;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a hard cast, so merging from a node of another type throws
            // InvalidCastException, not the ArgumentException that DuplicateInto throws.
            var node = (AstDataflowColumnMappingNode)frameworkItem;
            SourceColumn = node.SourceColumn;
            // The counter is overwritten after the setter has run. After a merge, Validate
            // therefore sees the source node's SourceColumn counter, not whatever the setter just
            // recorded here.
            _sourceColumnSetCount = node._sourceColumnSetCount;
            TargetColumn = node.TargetColumn;
            IsUsed = node.IsUsed;
            SortKeyPosition = node.SortKeyPosition;
            Mapping = node.Mapping;
            Target = node.Target;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Inherited properties are handled first. Each call then pairs the requested property
            // name with one of this node's six attribute names.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "SourceColumn", SourceColumn);
            EmitAttributeXml(propertyName, "TargetColumn", TargetColumn);
            EmitAttributeXml(propertyName, "IsUsed", IsUsed);
            EmitAttributeXml(propertyName, "SortKeyPosition", SortKeyPosition);
            EmitAttributeXml(propertyName, "Mapping", Mapping);
            EmitAttributeXml(propertyName, "Target", Target);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Maps a property name to its current value, boxing IsUsed and SortKeyPosition. Any
            // name not listed, including inherited ones, is resolved by the base class.
            switch (propertyName)
            {
                case "SourceColumn":
                    return SourceColumn;
                case "TargetColumn":
                    return TargetColumn;
                case "IsUsed":
                    return IsUsed;
                case "SortKeyPosition":
                    return SortKeyPosition;
                case "Mapping":
                    return Mapping;
                case "Target":
                    return Target;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by reference through the base call and through each
            // append, so the comma state carries across the whole object. The defaults given here
            // are the same ones used for Biml emission.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SourceColumn", SourceColumn, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TargetColumn", TargetColumn, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsUsed", IsUsed, true);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SortKeyPosition", SortKeyPosition, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Mapping", Mapping, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Target", Target, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstDataflowColumnMappingNode;
            // A null or differently typed value fails the as-cast and returns false before the
            // base comparison runs.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Uses the static object.Equals, so two null strings compare equal and value types are
            // compared by value after boxing. The && chain stops at the first property that
            // differs.
            return Equals(SourceColumn, node.SourceColumn)
                && Equals(TargetColumn, node.TargetColumn)
                && Equals(IsUsed, node.IsUsed)
                && Equals(SortKeyPosition, node.SortKeyPosition)
                && Equals(Mapping, node.Mapping)
                && Equals(Target, node.Target);
        }
    }
}
