/*
 * Holds the four string settings of an Azure Resource Manager connection element and carries them
 * through each path the node takes: XML parsing, Biml text output, duplication, merging,
 * per-property XML output, lookup by name, JSON output and structural comparison. Overrides that
 * add output call the base first, so inherited connection settings come before these four.
 * Overrides that match names fall back to the base for any name they do not claim. The four
 * properties appear in the same order in each method: ApplicationId, ApplicationKey, Environment,
 * TenantId. A new property has to be added to each method to round-trip.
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
    public partial class AstAzureResourceManagerConnectionNode : AstConnectionBaseNode
    {
        /// <summary>
        /// Each property has a value field and a set-count field. The setter passes both by ref to
        /// SetValue together with the property's name, so each counter belongs to one property
        /// only.
        /// </summary>
        private string _applicationId;
        private int _applicationIdSetCount;
        private string _applicationKey;
        private int _applicationKeySetCount;
        private string _environment;
        private int _environmentSetCount;
        private string _tenantId;
        private int _tenantIdSetCount;

        /// <summary>
        /// Does no setup of its own, so all four strings start as null until they are parsed,
        /// merged or assigned.
        /// </summary>
        public AstAzureResourceManagerConnectionNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// The binding maps the XML attribute ApplicationId to this property as a definition
        /// attribute, and the other three properties follow the same pattern.
        /// </summary>
        [AstXNameBinding("ApplicationId", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ApplicationId
        {
            get { return _applicationId; }
            set { SetValue(ref _applicationId, value, "ApplicationId", ref _applicationIdSetCount); }
        }

        [AstXNameBinding("ApplicationKey", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ApplicationKey
        {
            get { return _applicationKey; }
            set { SetValue(ref _applicationKey, value, "ApplicationKey", ref _applicationKeySetCount); }
        }

        [AstXNameBinding("Environment", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Environment
        {
            get { return _environment; }
            set { SetValue(ref _environment, value, "Environment", ref _environmentSetCount); }
        }

        [AstXNameBinding("TenantId", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string TenantId
        {
            get { return _tenantId; }
            set { SetValue(ref _tenantId, value, "TenantId", ref _tenantIdSetCount); }
        }

        /// <summary>
        /// The new modifier hides the base class's static member, so reading it through this type
        /// gives this class's own name.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAzureResourceManagerConnectionNode"; }
        }

        /// <summary>
        /// This is the element name used in Biml markup, as in &lt;AzureResourceManagerConnection
        /// ...&gt;, which is the class name without the Ast prefix and Node suffix.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "AzureResourceManagerConnection";
        }

        /// <summary>
        /// Attribute names are matched exactly, and matching stops at the first hit. Any other
        /// attribute, such as one of the inherited connection attributes, goes to
        /// base.ParseAttribute. Parsed values are assigned through the properties, so parsing goes
        /// through SetValue like any other assignment.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ApplicationId")
            {
                ParseAttributeValue<string>(attribute, "ApplicationId", value => ApplicationId = value);
                return;
            }

            if (attribute.Name == "ApplicationKey")
            {
                ParseAttributeValue<string>(attribute, "ApplicationKey", value => ApplicationKey = value);
                return;
            }

            if (attribute.Name == "Environment")
            {
                ParseAttributeValue<string>(attribute, "Environment", value => Environment = value);
                return;
            }

            if (attribute.Name == "TenantId")
            {
                ParseAttributeValue<string>(attribute, "TenantId", value => TenantId = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes are written first, so these four follow the inherited ones in the
            // order shown. Each of them passes null as its default argument.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "ApplicationId", ApplicationId, null);
            EmitAttribute(builder, "ApplicationKey", ApplicationKey, null);
            EmitAttribute(builder, "Environment", Environment, null);
            EmitAttribute(builder, "TenantId", TenantId, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node under the given parent that keeps only the XML mapping names.
            // Property values are filled in afterwards by DuplicateInto.
            return new AstAzureResourceManagerConnectionNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // A null target or a target of another type makes the as cast return null. That throws
            // ArgumentException, but only after base.DuplicateInto has already run.
            var result = targetItem as AstAzureResourceManagerConnectionNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Values are assigned through the target's setters, so the copy goes through its own
            // SetValue calls.
            result.ApplicationId = ApplicationId;
            result.ApplicationKey = ApplicationKey;
            result.Environment = Environment;
            result.TenantId = TenantId;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a hard cast, so merging from a node of another type throws
            // InvalidCastException after the base merge has already run. The other node's values
            // replace these even when they are null.
            var node = (AstAzureResourceManagerConnectionNode)frameworkItem;
            ApplicationId = node.ApplicationId;
            ApplicationKey = node.ApplicationKey;
            Environment = node.Environment;
            TenantId = node.TenantId;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Each call gets the requested propertyName along with its own attribute name, and the
            // base call comes first.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "ApplicationId", ApplicationId);
            EmitAttributeXml(propertyName, "ApplicationKey", ApplicationKey);
            EmitAttributeXml(propertyName, "Environment", Environment);
            EmitAttributeXml(propertyName, "TenantId", TenantId);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Names are matched case-sensitively. For example, "tenantId" matches no case here and
            // is passed to base.GetPropertyValue.
            switch (propertyName)
            {
                case "ApplicationId":
                    return ApplicationId;
                case "ApplicationKey":
                    return ApplicationKey;
                case "Environment":
                    return Environment;
                case "TenantId":
                    return TenantId;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by ref through the base call and each append, so the
            // comma state carries from the inherited output into these four entries in order.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ApplicationId", ApplicationId, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ApplicationKey", ApplicationKey, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Environment", Environment, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TenantId", TenantId, null);
        }

        public override bool StructureEquals(object value)
        {
            // Returns false for null, for any other type, and when the base parts differ. The
            // property checks use static object.Equals, so two nulls count as equal and strings
            // are compared by content, case-sensitively.
            var node = value as AstAzureResourceManagerConnectionNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(ApplicationId, node.ApplicationId)
                && Equals(ApplicationKey, node.ApplicationKey)
                && Equals(Environment, node.Environment)
                && Equals(TenantId, node.TenantId);
        }
    }
}
