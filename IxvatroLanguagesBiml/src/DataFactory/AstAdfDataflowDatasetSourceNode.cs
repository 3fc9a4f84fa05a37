/*
 * Models a data-flow source that reads through a dataset. It adds four settings to the dataset
 * base node: drifted-column type inference, an isolation level, a row limit and a query. Values
 * come in from markup attributes through ParseAttribute and go back out through the Biml writer,
 * EmitXmlForProperty and GetJson; each of these calls the base first and then handles the four
 * settings in the same fixed order. DuplicateHusk and DuplicateInto work as a pair: the husk
 * carries only the XML mapping, and DuplicateInto then copies the settings onto it. MergeFrom,
 * GetPropertyValue and StructureEquals read or overwrite the same four values.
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

namespace Ixvatro.Languages.Biml.DataFactory
{
    public partial class AstAdfDataflowDatasetSourceNode : AstAdfDataflowDatasetBaseNode
    {
        /// <summary>
        /// Each setting has a backing field and a matching int counter, and the setter passes both
        /// by ref to SetValue. The counters are touched nowhere else in this class.
        /// </summary>
        private bool _inferDriftedColumnTypes;
        private int _inferDriftedColumnTypesSetCount;
        /// <summary>
        /// Starts at None, the same value that GetBimlAttributeFragment and GetJson pass as this
        /// setting's default, so a change here needs the same change there.
        /// </summary>
        private AdfDataflowSourceIsolationLevel _isolationLevel = AdfDataflowSourceIsolationLevel.None;
        private int _isolationLevelSetCount;
        /// <summary>
        /// Starts at 0, which matches RowsLimitDefaultValue and the default handed to both writers.
        /// </summary>
        private int _rowsLimit;
        private int _rowsLimitSetCount;
        /// <summary>
        /// Null until set. Null is also the default passed to the writers, and StructureEquals
        /// treats two null queries as equal.
        /// </summary>
        private string _query;
        private int _querySetCount;

        public AstAdfDataflowDatasetSourceNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("InferDriftedColumnTypes", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool InferDriftedColumnTypes
        {
            get { return _inferDriftedColumnTypes; }
            set { SetValue(ref _inferDriftedColumnTypes, value, "InferDriftedColumnTypes", ref _inferDriftedColumnTypesSetCount); }
        }

        [AstXNameBinding("IsolationLevel", PropertyRole.Definition, SchemaType.Attribute, false)]
        public AdfDataflowSourceIsolationLevel IsolationLevel
        {
            get { return _isolationLevel; }
            set { SetValue(ref _isolationLevel, value, "IsolationLevel", ref _isolationLevelSetCount); }
        }

        [AstXNameBinding("RowsLimit", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int RowsLimit
        {
            get { return _rowsLimit; }
            set { SetValue(ref _rowsLimit, value, "RowsLimit", ref _rowsLimitSetCount); }
        }

        /// <summary>
        /// Exposes the row limit's default, 0 for int, which is also the field's starting value.
        /// </summary>
        public static int RowsLimitDefaultValue
        {
            get { return default(int); }
        }

        [AstXNameBinding("Query", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Query
        {
            get { return _query; }
            set { SetValue(ref _query, value, "Query", ref _querySetCount); }
        }

        /// <summary>
        /// Hides the base's static name with this type's own. Static members are not virtual, so
        /// callers get this text only when they name this type.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfDataflowDatasetSourceNode"; }
        }

        /// <summary>
        /// The element name this node answers to in markup.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "DatasetSource";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // The comparison is done as XName, so the string becomes a name with no namespace and
            // a namespaced attribute with the same local name does not match. Each branch returns
            // after parsing, so the base never sees an attribute handled here, and any unmatched
            // name falls through to base.ParseAttribute.
            if (attribute.Name == "InferDriftedColumnTypes")
            {
                // The lambda is where the parsed value lands, so it goes through the property
                // setter and SetValue rather than straight into the field.
                ParseAttributeValue<bool>(attribute, "InferDriftedColumnTypes", value => InferDriftedColumnTypes = value);
                return;
            }

            if (attribute.Name == "IsolationLevel")
            {
                ParseAttributeValue<AdfDataflowSourceIsolationLevel>(attribute, "IsolationLevel", value => IsolationLevel = value);
                return;
            }

            if (attribute.Name == "RowsLimit")
            {
                ParseAttributeValue<int>(attribute, "RowsLimit", value => RowsLimit = value);
                return;
            }

            if (attribute.Name == "Query")
            {
                ParseAttributeValue<string>(attribute, "Query", value => Query = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes are written before these, so their order in the output follows the
            // class hierarchy.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "InferDriftedColumnTypes", InferDriftedColumnTypes, default(bool));
            // The last argument is the setting's starting value, None, and it is kept equal to the
            // field initializer.
            EmitAttribute(builder, "IsolationLevel", IsolationLevel, AdfDataflowSourceIsolationLevel.None);
            EmitAttribute(builder, "RowsLimit", RowsLimit, default(int));
            EmitAttribute(builder, "Query", Query, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Builds an empty node of this type under the new parent, copying only the XML
            // property and element names. Every setting stays at its initial value until
            // DuplicateInto fills it.
            return new AstAdfDataflowDatasetSourceNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs first, and only then is the target's type checked; a target of
            // another type raises ArgumentException.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAdfDataflowDatasetSourceNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Assigned through the public setters rather than the fields, so the target goes
            // through SetValue just as parsing does.
            result.InferDriftedColumnTypes = InferDriftedColumnTypes;
            result.IsolationLevel = IsolationLevel;
            result.RowsLimit = RowsLimit;
            result.Query = Query;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so an item of an unrelated type throws InvalidCastException
            // here, after the base merge has already run. Every setting is then overwritten with
            // the source's value, defaults included.
            var node = (AstAdfDataflowDatasetSourceNode)frameworkItem;
            InferDriftedColumnTypes = node.InferDriftedColumnTypes;
            IsolationLevel = node.IsolationLevel;
            RowsLimit = node.RowsLimit;
            Query = node.Query;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Each call receives the requested property name along with its own name. The base
            // call runs as well, so one request reaches every level of the hierarchy.
            EmitAttributeXml(propertyName, "InferDriftedColumnTypes", InferDriftedColumnTypes);
            EmitAttributeXml(propertyName, "IsolationLevel", IsolationLevel);
            EmitAttributeXml(propertyName, "RowsLimit", RowsLimit);
            EmitAttributeXml(propertyName, "Query", Query);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Unknown names fall through to the base, so names handled in base classes still
            // resolve. The bool, enum and int values come back boxed.
            switch (propertyName)
            {
                case "InferDriftedColumnTypes":
                    return InferDriftedColumnTypes;
                case "IsolationLevel":
                    return IsolationLevel;
                case "RowsLimit":
                    return RowsLimit;
                case "Query":
                    return Query;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma goes by ref through the base and through every append, so each
            // call sees the value left by the one before it.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "InferDriftedColumnTypes", InferDriftedColumnTypes, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsolationLevel", IsolationLevel, AdfDataflowSourceIsolationLevel.None);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "RowsLimit", RowsLimit, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Query", Query, null);
        }

        public override bool StructureEquals(object value)
        {
            // The as operator yields null for a null argument or any other type, which ends the
            // check early.
            var node = value as AstAdfDataflowDatasetSourceNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Static object.Equals compares the boxed values, and two null queries count as equal.
            // For example, nodes that differ only in RowsLimit, 0 against 100, are not equal.
            return Equals(InferDriftedColumnTypes, node.InferDriftedColumnTypes)
                && Equals(IsolationLevel, node.IsolationLevel)
                && Equals(RowsLimit, node.RowsLimit)
                && Equals(Query, node.Query);
        }
    }
}
