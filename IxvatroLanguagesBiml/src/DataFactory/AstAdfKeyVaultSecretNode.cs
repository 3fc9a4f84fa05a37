/*
 * A node holding a reference to a linked service, a secret name and a secret version that Validate
 * does not require. The code moves these three values between markup, the object model, XML, JSON
 * and structural comparison. Parsing queues the LinkedServiceName attribute as an unbound
 * reference that BindReference later resolves through a symbol table, while the two strings are
 * assigned directly. Each setter passes a per-property set counter by reference to the base's
 * SetReference or SetValue, and Validate reads the SecretName counter rather than the string to
 * decide whether the name is missing. Duplication runs in two steps: DuplicateHusk makes an empty
 * node and DuplicateInto fills it, remapping the reference.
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
    public partial class AstAdfKeyVaultSecretNode : AstNode
    {
        /// <summary>
        /// Null until BindReference resolves the parsed name or a caller assigns a node; Validate
        /// treats null as missing.
        /// </summary>
        private AstAdfLinkedServiceBaseNode _linkedService;
        /// <summary>
        /// Set counter paired with _linkedService, passed only to SetReference.
        /// </summary>
        private int _linkedServiceSetCount;
        private string _secretName;
        /// <summary>
        /// Read by Validate and copied by MergeFrom. While it is below 1, SecretName is reported as
        /// required, whatever string the field holds.
        /// </summary>
        private int _secretNameSetCount;
        private string _secretVersion;
        private int _secretVersionSetCount;

        public AstAdfKeyVaultSecretNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// The attribute is called LinkedServiceName but the property is LinkedService.
        /// ParseAttribute, BindReference, ForceNull and the emit methods all rely on this exact
        /// pairing of strings, so renaming one needs every spot changed.
        /// </summary>
        [AstXNameBinding("LinkedServiceName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstAdfLinkedServiceBaseNode LinkedService
        {
            get { return _linkedService; }
            set
            {
                SetReference(ref _linkedService, value, "LinkedService", ref _linkedServiceSetCount);
                // Runs after every assignment, including the null set by ForceNull and the value
                // set by BindReference. A partial method with no implementation does nothing when
                // called.
                OnLinkedServiceChanged();
            }
        }

        partial void OnLinkedServiceChanged();

        [AstXNameBinding("SecretName", PropertyRole.Definition, SchemaType.Attribute, true)]
        public string SecretName
        {
            get { return _secretName; }
            set { SetValue(ref _secretName, value, "SecretName", ref _secretNameSetCount); }
        }

        /// <summary>
        /// Unlike the other two bindings, this one passes false as its last argument. Validate
        /// likewise never reports SecretVersion as missing.
        /// </summary>
        [AstXNameBinding("SecretVersion", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string SecretVersion
        {
            get { return _secretVersion; }
            set { SetValue(ref _secretVersion, value, "SecretVersion", ref _secretVersionSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfKeyVaultSecretNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "KeyVaultSecret";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // XName is compared with a plain string here, so only attributes without a namespace
            // match these checks.
            if (attribute.Name == "LinkedServiceName")
            {
                // The name is not resolved during parsing. The raw attribute is queued under the
                // property name LinkedService, and BindReference sets the actual node later.
                AddUnboundReference("LinkedService", attribute, context);
                return;
            }

            if (attribute.Name == "SecretName")
            {
                // Each handled attribute returns early, so base.ParseAttribute only receives
                // attributes this class does not handle.
                ParseAttributeValue<string>(attribute, "SecretName", value => SecretName = value);
                return;
            }

            if (attribute.Name == "SecretVersion")
            {
                ParseAttributeValue<string>(attribute, "SecretVersion", value => SecretVersion = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "LinkedService")
            {
                // Looks the name up as an AstAdfLinkedServiceBaseNode; a null result means no
                // usable target was found.
                AstAdfLinkedServiceBaseNode referenceValue = LookupReference<AstAdfLinkedServiceBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    LinkedService = referenceValue;
                    return true;
                }
            }

            // Reached for other property names and also when the lookup above returns null, so a
            // LinkedService name that fails to resolve is left to the base rather than handled
            // here.
            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Clears the reference through the setter so that SetReference and the change hook
            // both run, and then still calls the base for the same property name.
            if (propertyName == "LinkedService")
            {
                LinkedService = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes come first, followed by LinkedServiceName, SecretName and
            // SecretVersion in that order. Null is given as the default for both strings.
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "LinkedServiceName", LinkedService);
            EmitAttribute(builder, "SecretName", SecretName, null);
            EmitAttribute(builder, "SecretVersion", SecretVersion, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // The reference is checked by its value, while SecretName below is checked by its set
            // counter.
            if (LinkedService == null)
            {
                ReportRequired(validationReporter, "LinkedService");
            }
            // For example, a node parsed without a SecretName attribute never calls that setter.
            // Unless MergeFrom overwrote it, its counter is still 0, so the name is reported as
            // required.
            if (_secretNameSetCount < 1)
            {
                ReportRequired(validationReporter, "SecretName");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the XmlMapping names carry over; the three properties remain unset until
            // DuplicateInto copies them.
            return new AstAdfKeyVaultSecretNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copies its own state before the type check. A target of the wrong type has
            // therefore already been passed to the base when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAdfKeyVaultSecretNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // DuplicateReference resolves the linked service through duplicateMapping, so the copy
            // can point at a duplicated service. Both strings are copied as they are.
            result.LinkedService = DuplicateReference(LinkedService, duplicateMapping);
            result.SecretName = SecretName;
            result.SecretVersion = SecretVersion;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so a frameworkItem of another type throws
            // InvalidCastException rather than the ArgumentException that DuplicateInto uses.
            var node = (AstAdfKeyVaultSecretNode)frameworkItem;
            LinkedService = node.LinkedService;
            SecretName = node.SecretName;
            // Overwrites the counter after the setter has run so that Validate gives the same
            // SecretName result here as on the source. For example, a source counter of 0 leaves
            // this node's counter at 0.
            _secretNameSetCount = node._secretNameSetCount;
            SecretVersion = node.SecretVersion;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitReferenceXml(propertyName, "LinkedService", "LinkedServiceName", LinkedService);
            EmitAttributeXml(propertyName, "SecretName", SecretName);
            EmitAttributeXml(propertyName, "SecretVersion", SecretVersion);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Names are matched exactly and case-sensitively; any other name is answered by the
            // base.
            switch (propertyName)
            {
                case "LinkedService":
                    return LinkedService;
                case "SecretName":
                    return SecretName;
                case "SecretVersion":
                    return SecretVersion;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by reference through the base and through each append,
            // so the comma state left by one writer is used by the next.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "LinkedService", LinkedService);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SecretName", SecretName, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SecretVersion", SecretVersion, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAdfKeyVaultSecretNode;
            // A null value, or one that is not this type or a subtype, is unequal before the base
            // comparison runs.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The strings are compared with object.Equals, so two null names count as equal. The
            // linked service goes through ReferenceStructureEquals.
            return ReferenceStructureEquals(LinkedService, node.LinkedService)
                && Equals(SecretName, node.SecretName)
                && Equals(SecretVersion, node.SecretVersion);
        }
    }
}
