/*
 * Holds three attribute-backed settings (an isolation level, an account name and an impersonation
 * mode) and carries them through parsing, markup and JSON output, duplication, merging and
 * structural comparison. Each setter routes the new value and that property's own set counter into
 * SetValue. IsolationLevel starts at ReadCommitted and ImpersonationMode at its enum's zero value,
 * and these same starting values are passed as defaults to EmitAttribute and AppendJsonValue, so
 * an initializer change needs those arguments changed with it. Duplication takes two steps:
 * DuplicateHusk creates the empty node of this type and DuplicateInto copies the three values onto
 * it.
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
using Ixvatro.Languages.Biml.Task;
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
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;


namespace Ixvatro.Languages.Biml.Connection
{
    /// <summary>
    /// The Analysis Services settings of a database connection: the isolation level and whom the server impersonates.
    /// </summary>
    public partial class AstAnalysisMetadataNode : AstNode
    {
        /// <summary>
        /// Initialized to ReadCommitted rather than the enum's zero value, so a fresh node reports
        /// ReadCommitted even when no IsolationLevel attribute is parsed.
        /// </summary>
        private IsolationLevel _isolationLevel = IsolationLevel.ReadCommitted;
        private int _isolationLevelSetCount;
        /// <summary>
        /// Null until set; null is also the default passed to the markup and JSON writers for this
        /// property.
        /// </summary>
        private string _accountToImpersonate;
        private int _accountToImpersonateSetCount;
        /// <summary>
        /// No initializer, so it starts at default(SsasImpersonationMode), the enum's zero value.
        /// </summary>
        private SsasImpersonationMode _impersonationMode;
        /// <summary>
        /// Each property has its own counter, passed by reference to SetValue alongside its backing
        /// field.
        /// </summary>
        private int _impersonationModeSetCount;

        public AstAnalysisMetadataNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// Binds the property to the IsolationLevel XML attribute with the Definition role; the
        /// other two properties bind the same way under their own names.
        /// </summary>
        [AstXNameBinding("IsolationLevel", PropertyRole.Definition, SchemaType.Attribute, false)]
        public IsolationLevel IsolationLevel
        {
            get { return _isolationLevel; }
            set { SetValue(ref _isolationLevel, value, "IsolationLevel", ref _isolationLevelSetCount); }
        }

        [AstXNameBinding("AccountToImpersonate", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string AccountToImpersonate
        {
            get { return _accountToImpersonate; }
            set { SetValue(ref _accountToImpersonate, value, "AccountToImpersonate", ref _accountToImpersonateSetCount); }
        }

        [AstXNameBinding("ImpersonationMode", PropertyRole.Definition, SchemaType.Attribute, false)]
        public SsasImpersonationMode ImpersonationMode
        {
            get { return _impersonationMode; }
            set { SetValue(ref _impersonationMode, value, "ImpersonationMode", ref _impersonationModeSetCount); }
        }

        /// <summary>
        /// The new modifier hides the base class static, so which name is returned depends on the
        /// compile-time type used to reach it.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAnalysisMetadataNode"; }
        }

        /// <summary>
        /// Element name used in markup, without the Ast prefix and Node suffix of the class name.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "AnalysisMetadata";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Each branch returns after handling its own attribute, so an attribute is parsed
            // once; string names convert to namespace-free XNames, so namespaced attributes fall
            // through to the base.
            if (attribute.Name == "IsolationLevel")
            {
                // The generic argument picks the type the attribute text is parsed into before the
                // lambda assigns it through the setter.
                ParseAttributeValue<IsolationLevel>(attribute, "IsolationLevel", value => IsolationLevel = value);
                return;
            }

            if (attribute.Name == "AccountToImpersonate")
            {
                ParseAttributeValue<string>(attribute, "AccountToImpersonate", value => AccountToImpersonate = value);
                return;
            }

            if (attribute.Name == "ImpersonationMode")
            {
                ParseAttributeValue<SsasImpersonationMode>(attribute, "ImpersonationMode", value => ImpersonationMode = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes are written first, then the three settings in declaration order.
            base.GetBimlAttributeFragment(builder);
            // Inside this class IsolationLevel names both a property and its type; C# lets
            // IsolationLevel.ReadCommitted reach the enum member, which matches the field
            // initializer.
            EmitAttribute(builder, "IsolationLevel", IsolationLevel, IsolationLevel.ReadCommitted);
            EmitAttribute(builder, "AccountToImpersonate", AccountToImpersonate, null);
            EmitAttribute(builder, "ImpersonationMode", ImpersonationMode, default(SsasImpersonationMode));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node of this type, copying only the XML mapping's property and
            // element names; the three settings keep their initial values until DuplicateInto
            // runs.
            return new AstAnalysisMetadataNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy is applied before the type check, so a target of the wrong type has
            // already received it when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAnalysisMetadataNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Values are copied through the target's setters, so the target's own counters and
            // SetValue handling are involved.
            result.IsolationLevel = IsolationLevel;
            result.AccountToImpersonate = AccountToImpersonate;
            result.ImpersonationMode = ImpersonationMode;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast: an item of another type throws InvalidCastException instead of the
            // ArgumentException thrown by DuplicateInto.
            var node = (AstAnalysisMetadataNode)frameworkItem;
            // All three are overwritten unconditionally; for example, a source with a null
            // AccountToImpersonate clears the account on this node.
            IsolationLevel = node.IsolationLevel;
            AccountToImpersonate = node.AccountToImpersonate;
            ImpersonationMode = node.ImpersonationMode;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Every call receives the requested propertyName together with its own attribute name,
            // after the base has handled the same request.
            EmitAttributeXml(propertyName, "IsolationLevel", IsolationLevel);
            EmitAttributeXml(propertyName, "AccountToImpersonate", AccountToImpersonate);
            EmitAttributeXml(propertyName, "ImpersonationMode", ImpersonationMode);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Exact, case-sensitive matching; the enum properties come back boxed as object, and
            // unknown names go to the base.
            switch (propertyName)
            {
                case "IsolationLevel":
                    return IsolationLevel;
                case "AccountToImpersonate":
                    return AccountToImpersonate;
                case "ImpersonationMode":
                    return ImpersonationMode;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by reference, so the comma state after the base
            // entries carries through the three appends in order.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsolationLevel", IsolationLevel, IsolationLevel.ReadCommitted);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "AccountToImpersonate", AccountToImpersonate, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ImpersonationMode", ImpersonationMode, default(SsasImpersonationMode));
        }

        public override bool StructureEquals(object value)
        {
            // The as test also admits subclass instances; a null or unrelated object, or a failing
            // base comparison, returns false before any field is read.
            var node = value as AstAnalysisMetadataNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The && chain stops at the first mismatch; for example, two nodes with ReadCommitted,
            // a null account and the same mode compare equal, because static Equals treats two
            // nulls as equal.
            return Equals(IsolationLevel, node.IsolationLevel)
                && Equals(AccountToImpersonate, node.AccountToImpersonate)
                && Equals(ImpersonationMode, node.ImpersonationMode);
        }
    }
}
