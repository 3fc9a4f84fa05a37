/*
 * Models one package entry inside a package project: a reference to a package by name, plus a flag
 * that marks it as the startup object. The PackageName attribute is recorded as an unbound
 * reference while parsing. BindReference later resolves it through the symbol table, after which
 * the Package setter stores it and raises the partial change hook. Each override handles only
 * Package and IsStartupObject and defers everything else to AstNode. The literals "Package" and
 * "IsStartupObject" must match across parsing, binding, nulling, XML emission and property lookup.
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
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Project
{
    public partial class AstPackageProjectPackageNode : AstNode
    {
        /// <summary>
        /// Null until the PackageName reference binds or a value is assigned; Validate reports it
        /// as required while it is null.
        /// </summary>
        private AstPackageNode _package;
        private int _packageSetCount;
        /// <summary>
        /// Starts as false, which is also the default passed for Biml and JSON output.
        /// </summary>
        private bool _isStartupObject;
        private int _isStartupObjectSetCount;

        public AstPackageProjectPackageNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("PackageName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstPackageNode Package
        {
            get { return _package; }
            set
            {
                // Stores the value through SetReference under the name "Package" and then calls
                // OnPackageChanged. The hook therefore runs for every assignment, including those
                // from BindReference, ForceNull, DuplicateInto and MergeFrom.
                SetReference(ref _package, value, "Package", ref _packageSetCount);
                OnPackageChanged();
            }
        }

        /// <summary>
        /// Has no body in this part; without one elsewhere in the partial class, the call in the
        /// setter does nothing.
        /// </summary>
        partial void OnPackageChanged();

        [AstXNameBinding("IsStartupObject", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsStartupObject
        {
            get { return _isStartupObject; }
            set { SetValue(ref _isStartupObject, value, "IsStartupObject", ref _isStartupObjectSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstPackageProjectPackageNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // Returns Package, the same item element name that AstPackageProjectNode's collection
            // parser matches when it creates this node.
            return "Package";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "PackageName")
            {
                // Only the name is known at parse time, so it is queued for BindReference; the
                // early return keeps the base from seeing the attribute.
                AddUnboundReference("Package", attribute, context);
                return;
            }

            if (attribute.Name == "IsStartupObject")
            {
                // ParseAttributeValue converts the text to a bool and applies it through the
                // setter.
                ParseAttributeValue<bool>(attribute, "IsStartupObject", value => IsStartupObject = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Package")
            {
                // A null lookup falls through to the base call below, leaving Package null for
                // Validate to report.
                AstPackageNode referenceValue = LookupReference<AstPackageNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    Package = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "Package")
            {
                // Clears the reference, then lets the base handle the same property name as well.
                Package = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Written as PackageName, the attribute ParseAttribute reads back.
            EmitReferenceAttribute(builder, "PackageName", Package);
            // default(bool) is false, the same as the field's initial value.
            EmitAttribute(builder, "IsStartupObject", IsStartupObject, default(bool));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            if (Package == null)
            {
                ReportRequired(validationReporter, "Package");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Empty node of this type that keeps only the XML mapping names; DuplicateInto fills
            // it.
            return new AstPackageProjectPackageNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstPackageProjectPackageNode;
            if (result == null)
            {
                // Raised only after the base has already copied its part into the target.
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The package reference is resolved through duplicateMapping, while the flag is copied
            // as a plain value.
            result.Package = DuplicateReference(Package, duplicateMapping);
            result.IsStartupObject = IsStartupObject;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a frameworkItem of another type throws InvalidCastException; both
            // properties are then taken over as they are.
            var node = (AstPackageProjectPackageNode)frameworkItem;
            Package = node.Package;
            IsStartupObject = node.IsStartupObject;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitReferenceXml(propertyName, "Package", "PackageName", Package);
            EmitAttributeXml(propertyName, "IsStartupObject", IsStartupObject);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Package":
                    return Package;
                case "IsStartupObject":
                    return IsStartupObject;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Package", Package);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsStartupObject", IsStartupObject, default(bool));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstPackageProjectPackageNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Reached only after the type and base checks pass; packages are compared with
            // ReferenceStructureEquals and the flag by value.
            return ReferenceStructureEquals(Package, node.Package)
                && Equals(IsStartupObject, node.IsStartupObject);
        }
    }
}
