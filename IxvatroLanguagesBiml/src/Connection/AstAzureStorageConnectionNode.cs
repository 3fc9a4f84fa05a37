/*
 * Holds the settings of an Azure storage connection element: three strings (Account, AccountKey
 * and StorageDomain) and two flags (UseDeveloperStorage and UseHttps). The node carries these
 * through XML parsing, Biml text output, duplication, merging, per-property XML output, lookup by
 * name, JSON output and structural comparison. Overrides that add output call the base first, and
 * overrides that match names fall back to the base for names they do not claim. The five
 * properties appear in the same order in each method, so a new one has to be added to each method
 * to round-trip. The flags are parsed as bool and use default(bool) where the strings use null.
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
    public partial class AstAzureStorageConnectionNode : AstConnectionBaseNode
    {
        /// <summary>
        /// Each property pairs a value field with its own set-count field. The setter passes both
        /// by ref to SetValue together with the property name.
        /// </summary>
        private string _account;
        private int _accountSetCount;
        private string _accountKey;
        private int _accountKeySetCount;
        private bool _useDeveloperStorage;
        private int _useDeveloperStorageSetCount;
        private bool _useHttps;
        private int _useHttpsSetCount;
        private string _storageDomain;
        private int _storageDomainSetCount;

        /// <summary>
        /// No fields are set here, so the three strings start as null and both flags start as
        /// false.
        /// </summary>
        public AstAzureStorageConnectionNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("Account", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Account
        {
            get { return _account; }
            set { SetValue(ref _account, value, "Account", ref _accountSetCount); }
        }

        [AstXNameBinding("AccountKey", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string AccountKey
        {
            get { return _accountKey; }
            set { SetValue(ref _accountKey, value, "AccountKey", ref _accountKeySetCount); }
        }

        /// <summary>
        /// This is a bool attribute binding. It differs from the string bindings only in the
        /// property type.
        /// </summary>
        [AstXNameBinding("UseDeveloperStorage", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool UseDeveloperStorage
        {
            get { return _useDeveloperStorage; }
            set { SetValue(ref _useDeveloperStorage, value, "UseDeveloperStorage", ref _useDeveloperStorageSetCount); }
        }

        [AstXNameBinding("UseHttps", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool UseHttps
        {
            get { return _useHttps; }
            set { SetValue(ref _useHttps, value, "UseHttps", ref _useHttpsSetCount); }
        }

        [AstXNameBinding("StorageDomain", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string StorageDomain
        {
            get { return _storageDomain; }
            set { SetValue(ref _storageDomain, value, "StorageDomain", ref _storageDomainSetCount); }
        }

        /// <summary>
        /// The new modifier hides the base static member, so reading it through this type gives
        /// this class's name.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAzureStorageConnectionNode"; }
        }

        /// <summary>
        /// This is the element name in Biml markup, as in &lt;AzureStorageConnection ...&gt;.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "AzureStorageConnection";
        }

        /// <summary>
        /// Names are matched exactly and in order, and the first match returns. Unmatched
        /// attributes go to base.ParseAttribute.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "Account")
            {
                ParseAttributeValue<string>(attribute, "Account", value => Account = value);
                return;
            }

            if (attribute.Name == "AccountKey")
            {
                ParseAttributeValue<string>(attribute, "AccountKey", value => AccountKey = value);
                return;
            }

            if (attribute.Name == "UseDeveloperStorage")
            {
                // The text is parsed as bool rather than string, and ParseAttributeValue decides
                // how the text converts. The result is assigned through the property setter.
                ParseAttributeValue<bool>(attribute, "UseDeveloperStorage", value => UseDeveloperStorage = value);
                return;
            }

            if (attribute.Name == "UseHttps")
            {
                ParseAttributeValue<bool>(attribute, "UseHttps", value => UseHttps = value);
                return;
            }

            if (attribute.Name == "StorageDomain")
            {
                ParseAttributeValue<string>(attribute, "StorageDomain", value => StorageDomain = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // The base attributes are written before these five, which then appear in the order
            // shown.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "Account", Account, null);
            EmitAttribute(builder, "AccountKey", AccountKey, null);
            // The flags pass default(bool), which is false, as their default argument, where the
            // string properties pass null.
            EmitAttribute(builder, "UseDeveloperStorage", UseDeveloperStorage, default(bool));
            EmitAttribute(builder, "UseHttps", UseHttps, default(bool));
            EmitAttribute(builder, "StorageDomain", StorageDomain, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node under the given parent that keeps only the XML mapping names.
            // DuplicateInto then copies the five values.
            return new AstAzureStorageConnectionNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // A null target or a target of another type makes the as cast return null, and that
            // throws ArgumentException. The base copy has already run by then.
            var result = targetItem as AstAzureStorageConnectionNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // All five values are assigned through the target's setters. The flags are plain bool
            // values.
            result.Account = Account;
            result.AccountKey = AccountKey;
            result.UseDeveloperStorage = UseDeveloperStorage;
            result.UseHttps = UseHttps;
            result.StorageDomain = StorageDomain;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a hard cast, so a node of another type throws InvalidCastException after the
            // base merge. Every value is replaced, including null strings and false flags.
            var node = (AstAzureStorageConnectionNode)frameworkItem;
            Account = node.Account;
            AccountKey = node.AccountKey;
            UseDeveloperStorage = node.UseDeveloperStorage;
            UseHttps = node.UseHttps;
            StorageDomain = node.StorageDomain;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // The base call comes first, then each call gets the requested propertyName with its
            // own attribute name.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "Account", Account);
            EmitAttributeXml(propertyName, "AccountKey", AccountKey);
            EmitAttributeXml(propertyName, "UseDeveloperStorage", UseDeveloperStorage);
            EmitAttributeXml(propertyName, "UseHttps", UseHttps);
            EmitAttributeXml(propertyName, "StorageDomain", StorageDomain);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // The match is case-sensitive. An unknown name such as "useHttps" goes to
            // base.GetPropertyValue.
            switch (propertyName)
            {
                case "Account":
                    return Account;
                case "AccountKey":
                    return AccountKey;
                case "UseDeveloperStorage":
                    // The flags are returned boxed as object, so callers get a bool inside an
                    // object rather than a string.
                    return UseDeveloperStorage;
                case "UseHttps":
                    return UseHttps;
                case "StorageDomain":
                    return StorageDomain;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is shared by ref from the base call through each append, so the
            // separators stay correct across inherited and local entries.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Account", Account, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "AccountKey", AccountKey, null);
            // As in the Biml output, the flags pass default(bool) as the default argument, while
            // the strings pass null.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "UseDeveloperStorage", UseDeveloperStorage, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "UseHttps", UseHttps, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "StorageDomain", StorageDomain, null);
        }

        public override bool StructureEquals(object value)
        {
            // Returns false for null, for another type, or when the base comparison fails.
            // object.Equals treats two null strings as equal, compares strings by content, and
            // compares the boxed flags by value.
            var node = value as AstAzureStorageConnectionNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(Account, node.Account)
                && Equals(AccountKey, node.AccountKey)
                && Equals(UseDeveloperStorage, node.UseDeveloperStorage)
                && Equals(UseHttps, node.UseHttps)
                && Equals(StorageDomain, node.StorageDomain);
        }
    }
}
