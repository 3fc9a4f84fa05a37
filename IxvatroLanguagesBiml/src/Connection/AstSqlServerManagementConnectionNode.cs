/*
 * Models a SQL Server management connection, which adds a single string setting, Password, to the
 * general connection base. Password goes through the same steps as the base's own settings. It is
 * read from the Password XML attribute; written back to Biml, XML and JSON after the base; copied
 * by DuplicateInto and MergeFrom; returned by name from GetPropertyValue; and compared in
 * StructureEquals. This code stores and emits the value exactly as given, without changing it.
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
    public partial class AstSqlServerManagementConnectionNode : AstConnectionBaseNode
    {
        /// <summary>
        /// The field is null until assigned and has no initializer.
        /// </summary>
        private string _password;
        /// <summary>
        /// This counter is passed by reference to SetValue on each write of Password.
        /// </summary>
        private int _passwordSetCount;

        public AstSqlServerManagementConnectionNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("Password", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Password
        {
            get { return _password; }
            // Writes from parsing, duplication and merging all pass through SetValue along with
            // the property name.
            set { SetValue(ref _password, value, "Password", ref _passwordSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstSqlServerManagementConnectionNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "SqlServerManagementConnection";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Only the exact name Password is claimed; every other attribute goes to the base.
            if (attribute.Name == "Password")
            {
                // The attribute text is assigned unchanged through the setter.
                ParseAttributeValue<string>(attribute, "Password", value => Password = value);
                // The early return stops the base from handling the same attribute a second time.
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // The base's attributes are written first, then Password with null as its default.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "Password", Password, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The new node has this node's XmlMapping names but no Password; DuplicateInto copies
            // the Password value across.
            return new AstSqlServerManagementConnectionNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The as cast makes a wrong-typed target null, which is reported as an
            // ArgumentException.
            var result = targetItem as AstSqlServerManagementConnectionNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The value is assigned through the target's setter, so SetValue runs on the copy as
            // well.
            result.Password = Password;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so a source of another type throws InvalidCastException.
            var node = (AstSqlServerManagementConnectionNode)frameworkItem;
            // The source's Password replaces this one even when the source value is null.
            Password = node.Password;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Password is handled after all of the base's properties.
            EmitAttributeXml(propertyName, "Password", Password);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // The lookup is exact and case-sensitive; any other name, in any casing, goes to the
            // base.
            switch (propertyName)
            {
                case "Password":
                    return Password;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Password is appended after the base's members, with null passed as its default next
            // to includeNullValues.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Password", Password, null);
        }

        public override bool StructureEquals(object value)
        {
            // A null value or a value of another type fails immediately; otherwise the base
            // compares the inherited properties first.
            var node = value as AstSqlServerManagementConnectionNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The static Equals compares strings ordinally. Two nulls match, but null and an empty
            // string do not.
            return Equals(Password, node.Password);
        }
    }
}
