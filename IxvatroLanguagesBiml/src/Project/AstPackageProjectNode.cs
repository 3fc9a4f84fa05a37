/*
 * Models a package project in the Biml tree: a named project with a protection level, an optional
 * project file name and three owned child collections of package entries, connection references
 * and parameters. The constructor creates the three collections once. Every other override lets
 * AstProjectBaseNode handle its own part and then walks the collections in the same order:
 * packages, connections, parameters. ProjectFileName behaves in two ways. The property returns the
 * project name plus ".dtproj" when nothing was set, while Biml, XML and JSON output read the raw
 * field so that an unset name is written as unset. Copying, merging, property lookup and
 * structural comparison go through the property and so see the derived name.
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
    public partial class AstPackageProjectNode : AstProjectBaseNode
    {
        /// <summary>
        /// Starts at EncryptSensitiveWithUserKey; GetBimlAttributeFragment and GetJson pass the
        /// same value as their default, so this initializer and those calls must change together.
        /// </summary>
        private ProtectionLevel _protectionLevel = ProtectionLevel.EncryptSensitiveWithUserKey;
        private int _protectionLevelSetCount;
        /// <summary>
        /// Null means no file name was given. The ProjectFileName getter then derives one from
        /// Name, and the output code reads this field directly to tell the two cases apart.
        /// </summary>
        private string _projectFileName;
        private int _projectFileNameSetCount;
        /// <summary>
        /// The three collections are created in the constructor and never reassigned in this class.
        /// </summary>
        private VulcanCollection<AstPackageProjectPackageNode> _packages;
        private VulcanCollection<AstConnectionReferenceNode> _connections;
        private VulcanCollection<AstParameterNode> _parameters;

        public AstPackageProjectNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Each collection is registered under its property name, the same strings
            // GetPropertyValue switches on.
            _packages = CreateCollection<AstPackageProjectPackageNode>("Packages");
            _connections = CreateCollection<AstConnectionReferenceNode>("Connections");
            _parameters = CreateCollection<AstParameterNode>("Parameters");
        }

        [AstXNameBinding("ProtectionLevel", PropertyRole.Definition, SchemaType.Attribute, false)]
        public ProtectionLevel ProtectionLevel
        {
            get { return _protectionLevel; }
            set { SetValue(ref _protectionLevel, value, "ProtectionLevel", ref _protectionLevelSetCount); }
        }

        [AstXNameBinding("ProjectFileName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ProjectFileName
        {
            // Example: with Name "Sales" and nothing set, this returns "Sales.dtproj", and the
            // value follows Name until a file name is assigned; an empty string is returned as is,
            // because only null falls back.
            get { return _projectFileName ?? Name + ".dtproj"; }
            set { SetValue(ref _projectFileName, value, "ProjectFileName", ref _projectFileNameSetCount); }
        }

        [AstXNameBinding("Package", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstPackageProjectPackageNode> Packages
        {
            get { return _packages; }
        }

        [AstXNameBinding("Connection", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstConnectionReferenceNode> Connections
        {
            get { return _connections; }
        }

        [AstXNameBinding("Parameter", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstParameterNode> Parameters
        {
            get { return _parameters; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstPackageProjectNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "PackageProject";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ProtectionLevel")
            {
                // ParseAttributeValue converts the attribute text to the enum and hands the result
                // to the setter through the lambda.
                ParseAttributeValue<ProtectionLevel>(attribute, "ProtectionLevel", value => ProtectionLevel = value);
                return;
            }

            if (attribute.Name == "ProjectFileName")
            {
                ParseAttributeValue<string>(attribute, "ProjectFileName", value => ProjectFileName = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Children arrive wrapped in Packages, Connections and Parameters elements. The
            // factory given to ParseCollection creates a node parented to this project only for
            // the matching item element name, and returns null for any other name.
            if (IsElement(child, "Packages", context))
            {
                ParseCollection<AstPackageProjectPackageNode>(child, Packages, context, elementName => elementName == "Package" ? new AstPackageProjectPackageNode(this) : null);
                return;
            }

            if (IsElement(child, "Connections", context))
            {
                ParseCollection<AstConnectionReferenceNode>(child, Connections, context, elementName => elementName == "Connection" ? new AstConnectionReferenceNode(this) : null);
                return;
            }

            if (IsElement(child, "Parameters", context))
            {
                ParseCollection<AstParameterNode>(child, Parameters, context, elementName => elementName == "Parameter" ? new AstParameterNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // The field initializer's value is passed as the default to compare against.
            EmitAttribute(builder, "ProtectionLevel", ProtectionLevel, ProtectionLevel.EncryptSensitiveWithUserKey);
            // Uses the field rather than the property, so a derived file name is not written out
            // as if it had been set in the markup.
            EmitAttribute(builder, "ProjectFileName", _projectFileName, null);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection sits to the left of || so it runs for every collection; with
            // hasChildren first, short-circuiting would skip emitting the later collections once
            // an earlier one had produced children.
            hasChildren = EmitCollection(builder, indentCount, "Packages", Packages) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Connections", Connections) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Parameters", Parameters) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Checks the counts of its own collections before asking the base.
            return Packages.Count > 0 || Connections.Count > 0 || Parameters.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Appends this node's children after the base's entries, in the order packages,
            // connections, parameters.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_packages != null)
            {
                foreach (AstPackageProjectPackageNode item in _packages)
                {
                    list.Add(item);
                }
            }
            if (_connections != null)
            {
                foreach (AstConnectionReferenceNode item in _connections)
                {
                    list.Add(item);
                }
            }
            if (_parameters != null)
            {
                foreach (AstParameterNode item in _parameters)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Empty node of this type that keeps only the XML mapping names; DuplicateInto
            // supplies the values and children.
            return new AstPackageProjectNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstPackageProjectNode;
            if (result == null)
            {
                // Thrown only after the base has copied its part, so a target of the wrong type
                // may already hold base values.
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.ProtectionLevel = ProtectionLevel;
            // Reads through the getter, so an unset file name reaches the copy's setter as an
            // explicit value, for example "Sales.dtproj".
            result.ProjectFileName = ProjectFileName;
            // Child collections are duplicated with the same duplicateMapping the base received.
            DuplicateCollection(Packages, result.Packages, duplicateMapping);
            DuplicateCollection(Connections, result.Connections, duplicateMapping);
            DuplicateCollection(Parameters, result.Parameters, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a frameworkItem of another type throws InvalidCastException.
            var node = (AstPackageProjectNode)frameworkItem;
            ProtectionLevel = node.ProtectionLevel;
            // As in DuplicateInto, the derived name from the getter is taken over when the source
            // had none set.
            ProjectFileName = node.ProjectFileName;
            MergeCollection(Packages, node.Packages, unboundReferences, mergeBoundXObjects);
            MergeCollection(Connections, node.Connections, unboundReferences, mergeBoundXObjects);
            MergeCollection(Parameters, node.Parameters, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "ProtectionLevel", ProtectionLevel);
            // Emits from the field for the same reason as GetBimlAttributeFragment: an unset name
            // stays unset.
            EmitAttributeXml(propertyName, "ProjectFileName", _projectFileName);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "ProtectionLevel":
                    return ProtectionLevel;
                case "ProjectFileName":
                    // Returns the getter's value, so callers see the derived name rather than
                    // null.
                    return ProjectFileName;
                case "Packages":
                    return Packages;
                case "Connections":
                    return Connections;
                case "Parameters":
                    return Parameters;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ProtectionLevel", ProtectionLevel, ProtectionLevel.EncryptSensitiveWithUserKey);
            // Reads the raw field with null as the default, matching the Biml attribute output.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ProjectFileName", _projectFileName, null);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Packages", Packages);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Connections", Connections);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Parameters", Parameters);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstPackageProjectNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // ProjectFileName is compared through the getter, so a node with no file name and Name
            // "Sales" equals one whose file name was set to "Sales.dtproj".
            return Equals(ProtectionLevel, node.ProtectionLevel)
                && Equals(ProjectFileName, node.ProjectFileName)
                && CollectionStructureEquals(Packages, node.Packages)
                && CollectionStructureEquals(Connections, node.Connections)
                && CollectionStructureEquals(Parameters, node.Parameters);
        }
    }
}
