/*
 * Models a SQL Server PDW connection on top of the database-connection base, with seven settings.
 * Three are strings (Qualifier, StagingDatabase and HostNameInCertificate), one is the integer
 * LoaderPort, and three are flags for encryption and certificate handling. Every override
 * delegates to the base first and then walks these seven settings in one fixed order. That holds
 * for parsing, Biml and XML emission, JSON output, duplication, merging, lookup by name and
 * structural comparison. Adding or renaming a setting means changing each of these methods and
 * using the same string name everywhere: the binding attribute, the parse test, the emitters and
 * the switch.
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
    public partial class AstSqlServerPdwConnectionNode : AstDbConnectionNode
    {
        /// <summary>
        /// None of the fields has an initializer, so strings start null, LoaderPort starts at 0 and
        /// the flags start false. These are the same defaults passed to EmitAttribute and
        /// AppendJsonValue below.
        /// </summary>
        private string _qualifier;
        /// <summary>
        /// Each SetCount counter is handed by reference to SetValue together with its field.
        /// </summary>
        private int _qualifierSetCount;
        private string _stagingDatabase;
        private int _stagingDatabaseSetCount;
        /// <summary>
        /// The field starts at 0, which is also the default passed for LoaderPort when emitting
        /// Biml and JSON.
        /// </summary>
        private int _loaderPort;
        private int _loaderPortSetCount;
        /// <summary>
        /// The three bool fields start false, which matches the default(bool) used for each of them
        /// in emission.
        /// </summary>
        private bool _encryptData;
        private int _encryptDataSetCount;
        /// <summary>
        /// This string is handled like Qualifier and StagingDatabase: its default is null and it is
        /// compared by ordinal equality.
        /// </summary>
        private string _hostNameInCertificate;
        private int _hostNameInCertificateSetCount;
        private bool _useSystemCertificateStore;
        private int _useSystemCertificateStoreSetCount;
        private bool _verifyServerCertificate;
        private int _verifyServerCertificateSetCount;

        public AstSqlServerPdwConnectionNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// The first argument must match the name used in ParseAttribute, in the emitters and in
        /// the GetPropertyValue switch.
        /// </summary>
        [AstXNameBinding("Qualifier", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Qualifier
        {
            get { return _qualifier; }
            // Every assignment goes through SetValue, whether it comes from parsing, duplication,
            // merging or direct use.
            set { SetValue(ref _qualifier, value, "Qualifier", ref _qualifierSetCount); }
        }

        [AstXNameBinding("StagingDatabase", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string StagingDatabase
        {
            get { return _stagingDatabase; }
            set { SetValue(ref _stagingDatabase, value, "StagingDatabase", ref _stagingDatabaseSetCount); }
        }

        [AstXNameBinding("LoaderPort", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int LoaderPort
        {
            get { return _loaderPort; }
            // The value is stored as given through SetValue.
            set { SetValue(ref _loaderPort, value, "LoaderPort", ref _loaderPortSetCount); }
        }

        [AstXNameBinding("EncryptData", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool EncryptData
        {
            get { return _encryptData; }
            // The flag setters follow the same SetValue pattern as the string setters, each with
            // its own counter.
            set { SetValue(ref _encryptData, value, "EncryptData", ref _encryptDataSetCount); }
        }

        [AstXNameBinding("HostNameInCertificate", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string HostNameInCertificate
        {
            get { return _hostNameInCertificate; }
            set { SetValue(ref _hostNameInCertificate, value, "HostNameInCertificate", ref _hostNameInCertificateSetCount); }
        }

        [AstXNameBinding("UseSystemCertificateStore", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool UseSystemCertificateStore
        {
            get { return _useSystemCertificateStore; }
            set { SetValue(ref _useSystemCertificateStore, value, "UseSystemCertificateStore", ref _useSystemCertificateStoreSetCount); }
        }

        [AstXNameBinding("VerifyServerCertificate", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool VerifyServerCertificate
        {
            get { return _verifyServerCertificate; }
            set { SetValue(ref _verifyServerCertificate, value, "VerifyServerCertificate", ref _verifyServerCertificateSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstSqlServerPdwConnectionNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "SqlServerPdwConnection";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Seven names are tested one after another. A match parses the value, assigns it and
            // returns, so the base only sees attribute names this class does not own.
            if (attribute.Name == "Qualifier")
            {
                ParseAttributeValue<string>(attribute, "Qualifier", value => Qualifier = value);
                return;
            }

            if (attribute.Name == "StagingDatabase")
            {
                ParseAttributeValue<string>(attribute, "StagingDatabase", value => StagingDatabase = value);
                return;
            }

            if (attribute.Name == "LoaderPort")
            {
                // ParseAttributeValue converts the text to int before the setter runs.
                ParseAttributeValue<int>(attribute, "LoaderPort", value => LoaderPort = value);
                return;
            }

            if (attribute.Name == "EncryptData")
            {
                // The three flag attributes are parsed as bool in the same way.
                ParseAttributeValue<bool>(attribute, "EncryptData", value => EncryptData = value);
                return;
            }

            if (attribute.Name == "HostNameInCertificate")
            {
                ParseAttributeValue<string>(attribute, "HostNameInCertificate", value => HostNameInCertificate = value);
                return;
            }

            if (attribute.Name == "UseSystemCertificateStore")
            {
                ParseAttributeValue<bool>(attribute, "UseSystemCertificateStore", value => UseSystemCertificateStore = value);
                return;
            }

            if (attribute.Name == "VerifyServerCertificate")
            {
                ParseAttributeValue<bool>(attribute, "VerifyServerCertificate", value => VerifyServerCertificate = value);
                return;
            }

            // This is reached only when none of the seven names matched.
            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // The base's attributes come first, followed by the seven settings in declaration
            // order.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "Qualifier", Qualifier, null);
            EmitAttribute(builder, "StagingDatabase", StagingDatabase, null);
            // 0 and false are passed as the defaults for the numeric and flag settings, matching
            // the values the fields start with.
            EmitAttribute(builder, "LoaderPort", LoaderPort, default(int));
            EmitAttribute(builder, "EncryptData", EncryptData, default(bool));
            EmitAttribute(builder, "HostNameInCertificate", HostNameInCertificate, null);
            EmitAttribute(builder, "UseSystemCertificateStore", UseSystemCertificateStore, default(bool));
            EmitAttribute(builder, "VerifyServerCertificate", VerifyServerCertificate, default(bool));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The husk has this node's XmlMapping names and the seven settings at their initial
            // values: null, 0 and false.
            return new AstSqlServerPdwConnectionNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // A target of the wrong type becomes null here and is reported as an
            // ArgumentException.
            var result = targetItem as AstSqlServerPdwConnectionNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // All seven values are copied through the target's setters, so SetValue and its
            // counters run on the copy.
            result.Qualifier = Qualifier;
            result.StagingDatabase = StagingDatabase;
            result.LoaderPort = LoaderPort;
            result.EncryptData = EncryptData;
            result.HostNameInCertificate = HostNameInCertificate;
            result.UseSystemCertificateStore = UseSystemCertificateStore;
            result.VerifyServerCertificate = VerifyServerCertificate;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so a source node of another type throws InvalidCastException.
            var node = (AstSqlServerPdwConnectionNode)frameworkItem;
            // Each setting is overwritten unconditionally, so a source holding null, 0 or false
            // replaces a value already set here.
            Qualifier = node.Qualifier;
            StagingDatabase = node.StagingDatabase;
            LoaderPort = node.LoaderPort;
            EncryptData = node.EncryptData;
            HostNameInCertificate = node.HostNameInCertificate;
            UseSystemCertificateStore = node.UseSystemCertificateStore;
            VerifyServerCertificate = node.VerifyServerCertificate;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Each call receives the same propertyName, and the calls run in declaration order
            // after the base.
            EmitAttributeXml(propertyName, "Qualifier", Qualifier);
            EmitAttributeXml(propertyName, "StagingDatabase", StagingDatabase);
            EmitAttributeXml(propertyName, "LoaderPort", LoaderPort);
            EmitAttributeXml(propertyName, "EncryptData", EncryptData);
            EmitAttributeXml(propertyName, "HostNameInCertificate", HostNameInCertificate);
            EmitAttributeXml(propertyName, "UseSystemCertificateStore", UseSystemCertificateStore);
            EmitAttributeXml(propertyName, "VerifyServerCertificate", VerifyServerCertificate);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // The switch matches names exactly and case-sensitively, and unknown names go to the
            // base. LoaderPort and the flags come back boxed, as int and bool.
            switch (propertyName)
            {
                case "Qualifier":
                    return Qualifier;
                case "StagingDatabase":
                    return StagingDatabase;
                case "LoaderPort":
                    return LoaderPort;
                case "EncryptData":
                    return EncryptData;
                case "HostNameInCertificate":
                    return HostNameInCertificate;
                case "UseSystemCertificateStore":
                    return UseSystemCertificateStore;
                case "VerifyServerCertificate":
                    return VerifyServerCertificate;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The settings are appended after the base's members, each with its default (null, 0
            // or false) passed beside includeDefaultValues and includeNullValues.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Qualifier", Qualifier, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "StagingDatabase", StagingDatabase, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "LoaderPort", LoaderPort, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EncryptData", EncryptData, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "HostNameInCertificate", HostNameInCertificate, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "UseSystemCertificateStore", UseSystemCertificateStore, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "VerifyServerCertificate", VerifyServerCertificate, default(bool));
        }

        public override bool StructureEquals(object value)
        {
            // A null value or a value of another type returns false before the base comparison
            // runs.
            var node = value as AstSqlServerPdwConnectionNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Checks run in declaration order and stop at the first mismatch. The static Equals
            // compares the boxed int and bool values by value and the strings ordinally, with two
            // nulls counting as equal.
            return Equals(Qualifier, node.Qualifier)
                && Equals(StagingDatabase, node.StagingDatabase)
                && Equals(LoaderPort, node.LoaderPort)
                && Equals(EncryptData, node.EncryptData)
                && Equals(HostNameInCertificate, node.HostNameInCertificate)
                && Equals(UseSystemCertificateStore, node.UseSystemCertificateStore)
                && Equals(VerifyServerCertificate, node.VerifyServerCertificate);
        }
    }
}
