/*
 * Models an Oracle database connection. It adds one setting to the shared database-connection
 * base: IsDatabaseCharSetUnicode, a three-state AutomaticBoolean that starts at Default. Every
 * path handles that setting after the base. Parsing reads it from an XML attribute; Biml, XML and
 * JSON emission write it after the base's output; DuplicateInto and MergeFrom copy it across;
 * GetPropertyValue looks it up by name; and StructureEquals compares it once the base agrees. A
 * new setting would need the same treatment in each of these methods to stay consistent.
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
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Connection
{
    public partial class AstOracleConnectionNode : AstDbConnectionNode
    {
        /// <summary>
        /// The field starts at AutomaticBoolean.Default rather than the enum's zero value, and it
        /// matches the default given to EmitAttribute and AppendJsonValue below. The initializer
        /// bypasses SetValue, so the counter stays at 0 until the first real assignment.
        /// </summary>
        private AutomaticBoolean _isDatabaseCharSetUnicode = AutomaticBoolean.Default;
        /// <summary>
        /// This counter is passed by reference to SetValue on each write of
        /// IsDatabaseCharSetUnicode.
        /// </summary>
        private int _isDatabaseCharSetUnicodeSetCount;

        public AstOracleConnectionNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("IsDatabaseCharSetUnicode", PropertyRole.Definition, SchemaType.Attribute, false)]
        public AutomaticBoolean IsDatabaseCharSetUnicode
        {
            get { return _isDatabaseCharSetUnicode; }
            // Every write goes through SetValue with the property name and the counter, including
            // writes from parsing, duplication and merging.
            set { SetValue(ref _isDatabaseCharSetUnicode, value, "IsDatabaseCharSetUnicode", ref _isDatabaseCharSetUnicodeSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstOracleConnectionNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "OracleConnection";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Only this exact attribute name is claimed here; anything else falls through to the
            // base, so inherited attributes still parse.
            if (attribute.Name == "IsDatabaseCharSetUnicode")
            {
                ParseAttributeValue<AutomaticBoolean>(attribute, "IsDatabaseCharSetUnicode", value => IsDatabaseCharSetUnicode = value);
                // Returning early keeps the base from also handling an attribute this class has
                // consumed.
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // The base's attributes are written first, so this attribute always follows them.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "IsDatabaseCharSetUnicode", IsDatabaseCharSetUnicode, AutomaticBoolean.Default);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the XmlMapping names are copied; IsDatabaseCharSetUnicode keeps its Default
            // until DuplicateInto sets it.
            return new AstOracleConnectionNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The as cast turns a target of the wrong type into a null, which becomes an
            // ArgumentException below instead of a NullReferenceException.
            var result = targetItem as AstOracleConnectionNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.IsDatabaseCharSetUnicode = IsDatabaseCharSetUnicode;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so a source of another type throws InvalidCastException.
            var node = (AstOracleConnectionNode)frameworkItem;
            IsDatabaseCharSetUnicode = node.IsDatabaseCharSetUnicode;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "IsDatabaseCharSetUnicode", IsDatabaseCharSetUnicode);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Any name other than IsDatabaseCharSetUnicode is resolved by the base.
            switch (propertyName)
            {
                case "IsDatabaseCharSetUnicode":
                    return IsDatabaseCharSetUnicode;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The value is appended after the base's members, with Default passed as its default
            // next to the include flags.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsDatabaseCharSetUnicode", IsDatabaseCharSetUnicode, AutomaticBoolean.Default);
        }

        public override bool StructureEquals(object value)
        {
            // A null value or a value of another type fails before the base comparison, because
            // the || short-circuits.
            var node = value as AstOracleConnectionNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The static object.Equals compares the boxed enum values by value.
            return Equals(IsDatabaseCharSetUnicode, node.IsDatabaseCharSetUnicode);
        }
    }
}
