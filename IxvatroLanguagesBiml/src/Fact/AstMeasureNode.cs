/*
 * Models one measure element of the Biml markup. A measure holds an optional reference to a table
 * column, an aggregation function and a null-processing setting, each read from and written back
 * to an XML attribute. Parsing records the column name as an unbound reference, and BindReference
 * later resolves it through a symbol table and assigns AggregateColumn. The three properties then
 * pass through Biml and XML output, JSON output, duplication, merging, by-name lookup and
 * structural comparison. Each override runs the base class first and then handles its own three
 * properties, so a new property must be added to every one of these members.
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

namespace Ixvatro.Languages.Biml.Fact
{
    public partial class AstMeasureNode : AstNamedNode
    {
        /// <summary>
        /// Holds the bound column. It is null until the reference is bound or assigned, and
        /// ForceNull sets it back to null.
        /// </summary>
        private AstTableColumnBaseNode _aggregateColumn;
        /// <summary>
        /// Passed by reference to SetReference together with the field; the property setter is the
        /// only code here that uses it.
        /// </summary>
        private int _aggregateColumnSetCount;
        /// <summary>
        /// Set to None explicitly because None is not the first enum member, so
        /// default(SsasAggregationFunction) would be AverageOfChildren.
        /// </summary>
        private SsasAggregationFunction _aggregateFunction = SsasAggregationFunction.None;
        private int _aggregateFunctionSetCount;
        /// <summary>
        /// Starts at Automatic. GetBimlAttributeFragment and GetJson repeat Automatic as the
        /// default, so all three must change together.
        /// </summary>
        private SsasNullProcessing _nullProcessing = SsasNullProcessing.Automatic;
        private int _nullProcessingSetCount;

        public AstMeasureNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("AggregateColumnName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstTableColumnBaseNode AggregateColumn
        {
            get { return _aggregateColumn; }
            set
            {
                // The name string "AggregateColumn" must match the one used in ParseAttribute,
                // BindReference, ForceNull, GetPropertyValue and GetJson.
                SetReference(ref _aggregateColumn, value, "AggregateColumn", ref _aggregateColumnSetCount);
                // Runs after every assignment, including the null from ForceNull and the copies
                // made by MergeFrom and DuplicateInto; the partial hook does nothing unless a
                // partial implementation is declared.
                OnAggregateColumnChanged();
            }
        }

        partial void OnAggregateColumnChanged();

        [AstXNameBinding("AggregateFunction", PropertyRole.Definition, SchemaType.Attribute, false)]
        public SsasAggregationFunction AggregateFunction
        {
            get { return _aggregateFunction; }
            set { SetValue(ref _aggregateFunction, value, "AggregateFunction", ref _aggregateFunctionSetCount); }
        }

        [AstXNameBinding("NullProcessing", PropertyRole.Definition, SchemaType.Attribute, false)]
        public SsasNullProcessing NullProcessing
        {
            get { return _nullProcessing; }
            set { SetValue(ref _nullProcessing, value, "NullProcessing", ref _nullProcessingSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstMeasureNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Measure";
        }

        /// <summary>
        /// Compares the attribute name with each handled name in turn. A matched branch returns, so
        /// the base class never sees that attribute, and only an unmatched name falls through to
        /// the base.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "AggregateColumnName")
            {
                // The name is not looked up here. It is recorded as an unbound reference under the
                // key "AggregateColumn", which is the key BindReference matches, so the column is
                // resolved later against the symbol table.
                AddUnboundReference("AggregateColumn", attribute, context);
                return;
            }

            if (attribute.Name == "AggregateFunction")
            {
                ParseAttributeValue<SsasAggregationFunction>(attribute, "AggregateFunction", value => AggregateFunction = value);
                return;
            }

            if (attribute.Name == "NullProcessing")
            {
                ParseAttributeValue<SsasNullProcessing>(attribute, "NullProcessing", value => NullProcessing = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// For "AggregateColumn" this looks the name up as an AstTableColumnBaseNode, assigns it
        /// and returns true. A name that is not found, or any other property name, goes to the base
        /// class, and the base result is returned.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "AggregateColumn")
            {
                AstTableColumnBaseNode referenceValue = LookupReference<AstTableColumnBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    AggregateColumn = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        /// <summary>
        /// Clears a reference by property name. For "AggregateColumn" the property is set to null,
        /// which also fires OnAggregateColumnChanged, and the base is called in every case, this
        /// one included.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "AggregateColumn")
            {
                AggregateColumn = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        /// <summary>
        /// Writes the three attributes after the base attributes. The reference uses the attribute
        /// name "AggregateColumnName", which ParseAttribute reads, and the enum defaults repeat the
        /// field initializers None and Automatic.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "AggregateColumnName", AggregateColumn);
            EmitAttribute(builder, "AggregateFunction", AggregateFunction, SsasAggregationFunction.None);
            EmitAttribute(builder, "NullProcessing", NullProcessing, SsasNullProcessing.Automatic);
        }

        /// <summary>
        /// Creates an empty node under the given parent and copies only the XML mapping's property
        /// and element names; DuplicateInto copies the property values.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstMeasureNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so with a wrongly typed target the base
            // part is written before the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstMeasureNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The reference goes through DuplicateReference with the mapping of originals to
            // copies, while the two enum values are assigned as they are.
            result.AggregateColumn = DuplicateReference(AggregateColumn, duplicateMapping);
            result.AggregateFunction = AggregateFunction;
            result.NullProcessing = NullProcessing;
        }

        /// <summary>
        /// Overwrites this node's three properties with the other node's after the base merge. The
        /// direct cast throws InvalidCastException for another type, and unlike DuplicateInto the
        /// column reference is copied as it is, not mapped.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstMeasureNode)frameworkItem;
            AggregateColumn = node.AggregateColumn;
            AggregateFunction = node.AggregateFunction;
            NullProcessing = node.NullProcessing;
        }

        /// <summary>
        /// Runs the base first, then gives each helper the requested property name together with
        /// its own name; the reference is written under "AggregateColumnName".
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitReferenceXml(propertyName, "AggregateColumn", "AggregateColumnName", AggregateColumn);
            EmitAttributeXml(propertyName, "AggregateFunction", AggregateFunction);
            EmitAttributeXml(propertyName, "NullProcessing", NullProcessing);
        }

        /// <summary>
        /// Matches the exact, case-sensitive property name. Enum values are returned boxed, and any
        /// other name goes to the base class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "AggregateColumn":
                    return AggregateColumn;
                case "AggregateFunction":
                    return AggregateFunction;
                case "NullProcessing":
                    return NullProcessing;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// Appends the three properties after the base JSON. The reference goes through
        /// AppendJsonReference, which does not receive includeDefaultValues, and the enums pass
        /// their initializer values as defaults.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "AggregateColumn", AggregateColumn);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "AggregateFunction", AggregateFunction, SsasAggregationFunction.None);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "NullProcessing", NullProcessing, SsasNullProcessing.Automatic);
        }

        /// <summary>
        /// Returns false for null, another type or a failing base comparison. Otherwise it compares
        /// the column with ReferenceStructureEquals and then both enums by value, stopping at the
        /// first difference.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstMeasureNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ReferenceStructureEquals(AggregateColumn, node.AggregateColumn)
                && Equals(AggregateFunction, node.AggregateFunction)
                && Equals(NullProcessing, node.NullProcessing);
        }
    }
}
