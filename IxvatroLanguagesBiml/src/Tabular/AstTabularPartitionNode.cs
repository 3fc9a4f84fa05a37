/*
 * Represents a named "Partition" element that has one enumerated DataView setting, starting at
 * TabularDataViewType.Full, and no children or references of its own. The value is parsed from the
 * DataView attribute and set through SetValue. It is emitted to Biml and JSON with Full supplied
 * as the default argument. It is copied as a plain enum value on duplication and on merge, with no
 * mapping. Structural equality adds a DataView comparison after the type and base checks.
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
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Tabular
{
    public partial class AstTabularPartitionNode : AstNamedNode
    {
        /// <summary>
        /// Starts at Full, the same literal passed as the default to EmitAttribute and
        /// AppendJsonValue. These three are separate literals, so changing one without the others
        /// would make them disagree.
        /// </summary>
        private TabularDataViewType _dataView = TabularDataViewType.Full;
        /// <summary>
        /// Passed by ref to SetValue alongside the field. Nothing else in this class reads it or
        /// writes it.
        /// </summary>
        private int _dataViewSetCount;

        public AstTabularPartitionNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("DataView", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TabularDataViewType DataView
        {
            get { return _dataView; }
            // Assignments go through SetValue; unlike the reference properties in this namespace,
            // there is no partial change hook.
            set { SetValue(ref _dataView, value, "DataView", ref _dataViewSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTabularPartitionNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Partition";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "DataView")
            {
                // ParseAttributeValue converts the attribute text to the enum and assigns it
                // through the lambda, so the setter runs. Handling of text that is not an enum
                // member is left to ParseAttributeValue.
                ParseAttributeValue<TabularDataViewType>(attribute, "DataView", value => DataView = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Written after the base attributes, with Full passed as this property's default
            // value.
            EmitAttribute(builder, "DataView", DataView, TabularDataViewType.Full);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty partition with only the XML mapping names; DataView is copied
            // afterwards by DuplicateInto.
            return new AstTabularPartitionNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Base state is copied before the type check, so a mismatched target is already partly
            // written when the exception is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstTabularPartitionNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // DataView is an enum value, so plain assignment copies it, and duplicateMapping is
            // not needed here.
            result.DataView = DataView;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a source of another type throws InvalidCastException after the
            // base merge. The assignment below always overwrites, even when the source holds Full.
            var node = (AstTabularPartitionNode)frameworkItem;
            DataView = node.DataView;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // The requested propertyName is passed along with this property's name and its current
            // value.
            EmitAttributeXml(propertyName, "DataView", DataView);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "DataView":
                    return DataView;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Unlike the reference helpers, this call receives both includeDefaultValues and the
            // default value Full.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DataView", DataView, TabularDataViewType.Full);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstTabularPartitionNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Equals on two boxed values of the same enum compares the values, so two partitions
            // that both hold Full are equal here once the base state matches.
            return Equals(DataView, node.DataView);
        }
    }
}
