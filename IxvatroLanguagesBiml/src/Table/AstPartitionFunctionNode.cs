/*
 * Models a named node that declares a data type (a System.Data.DbType), a length, a precision, a
 * scale and a boundary side, plus an ordered collection of boundary value child nodes, and emits
 * them as a PartitionFunction element. ParseAttribute routes each known attribute through its
 * property setter. ParseChild reads the children from a BoundaryValues wrapper element, creating
 * AstPartitionFunctionBoundaryValueNode instances parented to this node. The start values Int32,
 * 0, -1, -1 and Left appear in the field initializers, in GetBimlAttributeFragment and in GetJson,
 * so all three must change together. Duplication, merging, JSON output and structural equality run
 * the base class first, then handle the scalar properties, and handle the collection last.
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
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;
using DbType = System.Data.DbType;

namespace Ixvatro.Languages.Biml.Table
{
    public partial class AstPartitionFunctionNode : AstNamedNode
    {
        /// <summary>
        /// Stays Int32 unless a DataType attribute or a caller sets it. The same value is passed as
        /// the default in GetBimlAttributeFragment and in GetJson.
        /// </summary>
        private DbType _dataType = DbType.Int32;
        private int _dataTypeSetCount;
        /// <summary>
        /// Starts at 0 (default(int)), which both output methods also receive as Length's default.
        /// </summary>
        private int _length;
        private int _lengthSetCount;
        /// <summary>
        /// Precision and Scale start at -1 rather than 0, and both output methods are given -1 as
        /// their default. An explicit 0 therefore differs from the start value.
        /// </summary>
        private int _precision = -1;
        private int _precisionSetCount;
        private int _scale = -1;
        private int _scaleSetCount;
        /// <summary>
        /// Stays Left unless a BoundarySide attribute or a caller sets it. Left is also the default
        /// passed to both output methods.
        /// </summary>
        private BoundarySide _boundarySide = BoundarySide.Left;
        private int _boundarySideSetCount;
        /// <summary>
        /// Assigned once in the constructor and exposed without a setter, so boundary values are
        /// added or removed through this collection and the collection itself is never replaced.
        /// </summary>
        private VulcanCollection<AstPartitionFunctionBoundaryValueNode> _boundaryValues;

        public AstPartitionFunctionNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The name "BoundaryValues" is the same string used for the wrapper element in
            // ParseChild, for EmitCollection and as the GetPropertyValue key.
            _boundaryValues = CreateCollection<AstPartitionFunctionBoundaryValueNode>("BoundaryValues");
        }

        [AstXNameBinding("DataType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public DbType DataType
        {
            get { return _dataType; }
            set { SetValue(ref _dataType, value, "DataType", ref _dataTypeSetCount); }
        }

        [AstXNameBinding("Length", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Length
        {
            get { return _length; }
            set { SetValue(ref _length, value, "Length", ref _lengthSetCount); }
        }

        [AstXNameBinding("Precision", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Precision
        {
            get { return _precision; }
            set { SetValue(ref _precision, value, "Precision", ref _precisionSetCount); }
        }

        [AstXNameBinding("Scale", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Scale
        {
            get { return _scale; }
            set { SetValue(ref _scale, value, "Scale", ref _scaleSetCount); }
        }

        [AstXNameBinding("BoundarySide", PropertyRole.Definition, SchemaType.Attribute, false)]
        public BoundarySide BoundarySide
        {
            get { return _boundarySide; }
            set { SetValue(ref _boundarySide, value, "BoundarySide", ref _boundarySideSetCount); }
        }

        /// <summary>
        /// The binding names the child element "BoundaryValue" (singular), while the wrapper
        /// element and the collection are "BoundaryValues". Both spellings are relied on below.
        /// </summary>
        [AstXNameBinding("BoundaryValue", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstPartitionFunctionBoundaryValueNode> BoundaryValues
        {
            get { return _boundaryValues; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstPartitionFunctionNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "PartitionFunction";
        }

        /// <summary>
        /// Each matched attribute returns at once, so base.ParseAttribute only receives names this
        /// class does not handle. The lambdas assign through the property setters, so parsed values
        /// reach SetValue and its set counters exactly as code assignments would.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "DataType")
            {
                ParseAttributeValue<DbType>(attribute, "DataType", value => DataType = value);
                return;
            }

            if (attribute.Name == "Length")
            {
                ParseAttributeValue<int>(attribute, "Length", value => Length = value);
                return;
            }

            if (attribute.Name == "Precision")
            {
                ParseAttributeValue<int>(attribute, "Precision", value => Precision = value);
                return;
            }

            if (attribute.Name == "Scale")
            {
                ParseAttributeValue<int>(attribute, "Scale", value => Scale = value);
                return;
            }

            if (attribute.Name == "BoundarySide")
            {
                ParseAttributeValue<BoundarySide>(attribute, "BoundarySide", value => BoundarySide = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "BoundaryValues", context))
            {
                // The factory creates a boundary value node parented to this node for each
                // BoundaryValue element and returns null for any other element name inside the
                // wrapper.
                ParseCollection<AstPartitionFunctionBoundaryValueNode>(child, BoundaryValues, context, elementName => elementName == "BoundaryValue" ? new AstPartitionFunctionBoundaryValueNode(this) : null);
                return;
            }

            // Any child other than the BoundaryValues wrapper is left to the base class.
            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Each property is paired with its start value (for example, Precision with -1), so
            // these defaults must stay in step with the field initializers.
            EmitAttribute(builder, "DataType", DataType, DbType.Int32);
            EmitAttribute(builder, "Length", Length, default(int));
            EmitAttribute(builder, "Precision", Precision, -1);
            EmitAttribute(builder, "Scale", Scale, -1);
            EmitAttribute(builder, "BoundarySide", BoundarySide, BoundarySide.Left);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection sits on the left of the ||, so it runs even when the base already
            // wrote children. hasChildren ends up true if either the base or the collection
            // produced output.
            hasChildren = EmitCollection(builder, indentCount, "BoundaryValues", BoundaryValues) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Returns true as soon as one boundary value exists, even when the base reports
            // nothing.
            return BoundaryValues.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Returns the base list with the boundary value nodes appended in collection order.
            // The scalar properties are not nodes and are not added.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_boundaryValues != null)
            {
                foreach (AstPartitionFunctionBoundaryValueNode item in _boundaryValues)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the XmlMapping names are copied here. The scalars and boundary values are
            // filled in by DuplicateInto.
            return new AstPartitionFunctionNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstPartitionFunctionNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The scalars are copied through their setters. The boundary values are handed to
            // DuplicateCollection along with the same duplicateMapping the base call received.
            result.DataType = DataType;
            result.Length = Length;
            result.Precision = Precision;
            result.Scale = Scale;
            result.BoundarySide = BoundarySide;
            DuplicateCollection(BoundaryValues, result.BoundaryValues, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a hard cast, so a frameworkItem of another type throws InvalidCastException
            // before any property is touched.
            var node = (AstPartitionFunctionNode)frameworkItem;
            // The scalars are overwritten with the source's values even when those equal the
            // defaults. The collection goes to MergeCollection together with the unbound
            // references and the mergeBoundXObjects flag.
            DataType = node.DataType;
            Length = node.Length;
            Precision = node.Precision;
            Scale = node.Scale;
            BoundarySide = node.BoundarySide;
            MergeCollection(BoundaryValues, node.BoundaryValues, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "DataType", DataType);
            EmitAttributeXml(propertyName, "Length", Length);
            EmitAttributeXml(propertyName, "Precision", Precision);
            EmitAttributeXml(propertyName, "Scale", Scale);
            EmitAttributeXml(propertyName, "BoundarySide", BoundarySide);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Keys are the exact property name strings. "BoundaryValues" returns the live
            // collection object, so changes made through it affect this node, and unknown names
            // are answered by the base class.
            switch (propertyName)
            {
                case "DataType":
                    return DataType;
                case "Length":
                    return Length;
                case "Precision":
                    return Precision;
                case "Scale":
                    return Scale;
                case "BoundarySide":
                    return BoundarySide;
                case "BoundaryValues":
                    return BoundaryValues;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The defaults passed here mirror the field initializers. The collection comes last,
            // and its output is governed by includeEmptyCollections.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DataType", DataType, DbType.Int32);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Length", Length, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Precision", Precision, -1);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Scale", Scale, -1);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BoundarySide", BoundarySide, BoundarySide.Left);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "BoundaryValues", BoundaryValues);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstPartitionFunctionNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The && chain stops at the first difference and compares the scalars before the
            // collection. For example, Int32 against Int64 returns false without visiting any
            // boundary value.
            return Equals(DataType, node.DataType)
                && Equals(Length, node.Length)
                && Equals(Precision, node.Precision)
                && Equals(Scale, node.Scale)
                && Equals(BoundarySide, node.BoundarySide)
                && CollectionStructureEquals(BoundaryValues, node.BoundaryValues);
        }
    }
}
