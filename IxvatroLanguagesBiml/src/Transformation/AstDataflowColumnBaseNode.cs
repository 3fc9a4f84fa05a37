/*
 * Gives its subclasses five column type attributes: code page, data type, length, precision and
 * scale. The class carries them through parsing, Biml and XML emission, duplication, merging,
 * name-based lookup, JSON and structural equality. Each override handles these five and hands
 * everything else to AstNamedNode, either before or after its own work. DataType is the only one
 * that starts at a non-zero value, DbType.Int32, and that value is repeated wherever a starting
 * value is passed to a helper.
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
using DbType = System.Data.DbType;

namespace Ixvatro.Languages.Biml.Transformation
{
    public abstract partial class AstDataflowColumnBaseNode : AstNamedNode
    {
        /// <summary>
        /// Each field has a paired *SetCount integer that the setter passes to SetValue by
        /// reference. CodePage, Length, Precision and Scale start at 0, matching the default(int)
        /// passed in the emit and JSON calls.
        /// </summary>
        private int _codePage;
        private int _codePageSetCount;
        /// <summary>
        /// Starts at Int32 rather than the enum's zero value. GetBimlAttributeFragment and GetJson
        /// pass DbType.Int32 as the matching argument, so changing the initializer means changing
        /// those two calls as well.
        /// </summary>
        private DbType _dataType = DbType.Int32;
        private int _dataTypeSetCount;
        private int _length;
        private int _lengthSetCount;
        private int _precision;
        private int _precisionSetCount;
        private int _scale;
        private int _scaleSetCount;

        /// <summary>
        /// Protected, so only subclasses construct it, each passing its parent through to
        /// AstNamedNode.
        /// </summary>
        protected AstDataflowColumnBaseNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("CodePage", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int CodePage
        {
            get { return _codePage; }
            set { SetValue(ref _codePage, value, "CodePage", ref _codePageSetCount); }
        }

        [AstXNameBinding("DataType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public DbType DataType
        {
            get { return _dataType; }
            // Like the other setters, this goes through SetValue. DuplicateInto and MergeFrom also
            // assign through it.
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

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstDataflowColumnBaseNode"; }
        }

        /// <summary>
        /// Example: an attribute named Precision fails the CodePage, DataType and Length checks,
        /// matches the fourth, is parsed as an int and returns. A name outside these five reaches
        /// base.ParseAttribute at the end. String-to-XName conversion limits matches to attributes
        /// without a namespace.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "CodePage")
            {
                ParseAttributeValue<int>(attribute, "CodePage", value => CodePage = value);
                return;
            }

            if (attribute.Name == "DataType")
            {
                // The generic helper parses the attribute text into System.Data.DbType, which the
                // alias at the top of the file pins this name to.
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

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Inherited attributes are written before these five, and the call order sets their
            // order in the output.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "CodePage", CodePage, default(int));
            // Passes Int32, not default(DbType), so the argument matches the field initializer
            // like the zero defaults on the other lines.
            EmitAttribute(builder, "DataType", DataType, DbType.Int32);
            EmitAttribute(builder, "Length", Length, default(int));
            EmitAttribute(builder, "Precision", Precision, default(int));
            EmitAttribute(builder, "Scale", Scale, default(int));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // Casting to the abstract type accepts any subclass target. Only these five properties
            // are copied here; anything else comes from the base call or from subclass code.
            var result = targetItem as AstDataflowColumnBaseNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Values are set through the target's setters. Ints and the enum are value types, so
            // no state is shared afterwards.
            result.CodePage = CodePage;
            result.DataType = DataType;
            result.Length = Length;
            result.Precision = Precision;
            result.Scale = Scale;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so a frameworkItem of an unrelated type raises
            // InvalidCastException. All five values are taken unconditionally, so a source still
            // at 0 resets a non-zero Length here.
            var node = (AstDataflowColumnBaseNode)frameworkItem;
            CodePage = node.CodePage;
            DataType = node.DataType;
            Length = node.Length;
            Precision = node.Precision;
            Scale = node.Scale;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Every call gets the requested propertyName alongside its own name, so all five are
            // attempted for any request.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "CodePage", CodePage);
            EmitAttributeXml(propertyName, "DataType", DataType);
            EmitAttributeXml(propertyName, "Length", Length);
            EmitAttributeXml(propertyName, "Precision", Precision);
            EmitAttributeXml(propertyName, "Scale", Scale);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Exact, case-sensitive names. Results are boxed int or DbType values, and any other
            // name falls through to AstNamedNode.
            switch (propertyName)
            {
                case "CodePage":
                    return CodePage;
                case "DataType":
                    return DataType;
                case "Length":
                    return Length;
                case "Precision":
                    return Precision;
                case "Scale":
                    return Scale;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma travels by reference from the base output through each append.
            // DataType again passes Int32 as its starting value.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CodePage", CodePage, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DataType", DataType, DbType.Int32);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Length", Length, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Precision", Precision, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Scale", Scale, default(int));
        }

        public override bool StructureEquals(object value)
        {
            // The as cast lets any subclass take part. The static two-argument Equals then
            // compares the boxed values. Example: DataType Int32 against String returns false
            // before Length, Precision or Scale are checked.
            var node = value as AstDataflowColumnBaseNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(CodePage, node.CodePage)
                && Equals(DataType, node.DataType)
                && Equals(Length, node.Length)
                && Equals(Precision, node.Precision)
                && Equals(Scale, node.Scale);
        }
    }
}
