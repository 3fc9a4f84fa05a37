/*
 * Models a for-each loop over a node list. It holds two enumeration settings stored as enum
 * attributes and three resource children, InnerXPathSource, OuterXPathSource and Source, each
 * bound to the same eighteen resource subtypes. Parsing turns the attributes into enums and the
 * resource elements into typed nodes through one shared factory. Writing puts each resource inside
 * a wrapper element named after its property, which is how ParseChild tells the three apart.
 * Duplication, merging, JSON, per-property XML and structural comparison each call the inherited
 * version first, then handle the five members in a fixed order: enumeration type, inner element
 * type, inner, outer, source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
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
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Task
{
    public partial class AstForEachNodeListLoopNode : AstForEachLoopNode
    {
        /// <summary>
        /// Each value field is paired with a counter that its property setter passes by reference
        /// to SetValue or SetChild. No other member of this class reads the counters.
        /// </summary>
        private ForEachNodeListLoopEnumerationType _enumerationType;
        private int _enumerationTypeSetCount;
        private ForEachNodeListLoopInnerElementType _innerElementType;
        private int _innerElementTypeSetCount;
        private AstTaskResourceNode _innerXPathSource;
        private int _innerXPathSourceSetCount;
        private AstTaskResourceNode _outerXPathSource;
        private int _outerXPathSourceSetCount;
        private AstTaskResourceNode _source;
        private int _sourceSetCount;

        /// <summary>
        /// Nothing is initialised here. The enums therefore start at their default values, and the
        /// three resource children start as null until they are set or parsed.
        /// </summary>
        public AstForEachNodeListLoopNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// Bound to an XML attribute of the same name. The setter goes through SetValue instead of
        /// assigning the field, so the paired counter travels with every assignment, parsing and
        /// merging included.
        /// </summary>
        [AstXNameBinding("EnumerationType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public ForEachNodeListLoopEnumerationType EnumerationType
        {
            get { return _enumerationType; }
            set { SetValue(ref _enumerationType, value, "EnumerationType", ref _enumerationTypeSetCount); }
        }

        /// <summary>
        /// Same pattern as EnumerationType: an attribute-bound enum whose writes all go through
        /// SetValue with its own counter.
        /// </summary>
        [AstXNameBinding("InnerElementType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public ForEachNodeListLoopInnerElementType InnerElementType
        {
            get { return _innerElementType; }
            set { SetValue(ref _innerElementType, value, "InnerElementType", ref _innerElementTypeSetCount); }
        }

        /// <summary>
        /// Eighteen element names are bound here, each fixing the concrete resource subtype to
        /// create. The same list is repeated on OuterXPathSource and Source and must stay in step
        /// with CreateAstTaskResourceNodeItem, which maps these names to the same types. Some
        /// element names, such as DirectInput, FileInput and VariableInput, do not follow their
        /// type names.
        /// </summary>
        [AstXNameBinding("TableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableResourceNode))]
        [AstXNameBinding("DirectInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDirectResourceNode))]
        [AstXNameBinding("EnvironmentVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstEnvironmentVariableResourceNode))]
        [AstXNameBinding("ExternalFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstExternalFileResourceNode))]
        [AstXNameBinding("FileNameFromVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileNameFromVariableResourceNode))]
        [AstXNameBinding("FileInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileResourceNode))]
        [AstXNameBinding("FlatFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFlatFileResourceNode))]
        [AstXNameBinding("HadoopScriptResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstHadoopScriptResourceNode))]
        [AstXNameBinding("IndirectFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstIndirectFileResourceNode))]
        [AstXNameBinding("IndirectSqlServerResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstIndirectSqlServerResourceNode))]
        [AstXNameBinding("MaintenanceCleanupFolderTaskResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstMaintenanceCleanupFolderTaskResourceNode))]
        [AstXNameBinding("PackageResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPackageResourceNode))]
        [AstXNameBinding("PersistFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPersistFileResourceNode))]
        [AstXNameBinding("StringVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstStringVariableResourceNode))]
        [AstXNameBinding("TableFromVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableFromVariableResourceNode))]
        [AstXNameBinding("UnmanagedTableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnmanagedTableResourceNode))]
        [AstXNameBinding("VariableInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstVariableResourceNode))]
        [AstXNameBinding("VariablesResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstVariablesResourceNode))]
        public AstTaskResourceNode InnerXPathSource
        {
            get { return _innerXPathSource; }
            // SetChild is used here instead of SetValue because the value is a child node, not a
            // plain value.
            set { SetChild(ref _innerXPathSource, value, "InnerXPathSource", ref _innerXPathSourceSetCount); }
        }

        /// <summary>
        /// Shares all eighteen element names with InnerXPathSource, so a bare resource element
        /// cannot show on its own which of the two properties it belongs to.
        /// </summary>
        [AstXNameBinding("TableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableResourceNode))]
        [AstXNameBinding("DirectInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDirectResourceNode))]
        [AstXNameBinding("EnvironmentVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstEnvironmentVariableResourceNode))]
        [AstXNameBinding("ExternalFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstExternalFileResourceNode))]
        [AstXNameBinding("FileNameFromVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileNameFromVariableResourceNode))]
        [AstXNameBinding("FileInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileResourceNode))]
        [AstXNameBinding("FlatFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFlatFileResourceNode))]
        [AstXNameBinding("HadoopScriptResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstHadoopScriptResourceNode))]
        [AstXNameBinding("IndirectFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstIndirectFileResourceNode))]
        [AstXNameBinding("IndirectSqlServerResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstIndirectSqlServerResourceNode))]
        [AstXNameBinding("MaintenanceCleanupFolderTaskResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstMaintenanceCleanupFolderTaskResourceNode))]
        [AstXNameBinding("PackageResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPackageResourceNode))]
        [AstXNameBinding("PersistFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPersistFileResourceNode))]
        [AstXNameBinding("StringVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstStringVariableResourceNode))]
        [AstXNameBinding("TableFromVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableFromVariableResourceNode))]
        [AstXNameBinding("UnmanagedTableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnmanagedTableResourceNode))]
        [AstXNameBinding("VariableInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstVariableResourceNode))]
        [AstXNameBinding("VariablesResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstVariablesResourceNode))]
        public AstTaskResourceNode OuterXPathSource
        {
            get { return _outerXPathSource; }
            set { SetChild(ref _outerXPathSource, value, "OuterXPathSource", ref _outerXPathSourceSetCount); }
        }

        /// <summary>
        /// Uses the same eighteen bindings as the two XPath source properties and the same SetChild
        /// setter pattern.
        /// </summary>
        [AstXNameBinding("TableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableResourceNode))]
        [AstXNameBinding("DirectInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDirectResourceNode))]
        [AstXNameBinding("EnvironmentVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstEnvironmentVariableResourceNode))]
        [AstXNameBinding("ExternalFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstExternalFileResourceNode))]
        [AstXNameBinding("FileNameFromVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileNameFromVariableResourceNode))]
        [AstXNameBinding("FileInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileResourceNode))]
        [AstXNameBinding("FlatFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFlatFileResourceNode))]
        [AstXNameBinding("HadoopScriptResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstHadoopScriptResourceNode))]
        [AstXNameBinding("IndirectFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstIndirectFileResourceNode))]
        [AstXNameBinding("IndirectSqlServerResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstIndirectSqlServerResourceNode))]
        [AstXNameBinding("MaintenanceCleanupFolderTaskResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstMaintenanceCleanupFolderTaskResourceNode))]
        [AstXNameBinding("PackageResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPackageResourceNode))]
        [AstXNameBinding("PersistFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPersistFileResourceNode))]
        [AstXNameBinding("StringVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstStringVariableResourceNode))]
        [AstXNameBinding("TableFromVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableFromVariableResourceNode))]
        [AstXNameBinding("UnmanagedTableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnmanagedTableResourceNode))]
        [AstXNameBinding("VariableInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstVariableResourceNode))]
        [AstXNameBinding("VariablesResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstVariablesResourceNode))]
        public AstTaskResourceNode Source
        {
            get { return _source; }
            set { SetChild(ref _source, value, "Source", ref _sourceSetCount); }
        }

        /// <summary>
        /// Hides the inherited static property of the same name, so this string is returned only
        /// when the property is accessed through this type.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstForEachNodeListLoopNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // The markup element name for this node, which differs from both the class name and
            // FriendlyTypeNameStatic.
            return "ForEachNodeListLoop";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "EnumerationType")
            {
                // The text is parsed as the enum and then assigned through the property setter, so
                // a parsed value passes through SetValue like any other assignment.
                ParseAttributeValue<ForEachNodeListLoopEnumerationType>(attribute, "EnumerationType", value => EnumerationType = value);
                return;
            }

            if (attribute.Name == "InnerElementType")
            {
                ParseAttributeValue<ForEachNodeListLoopInnerElementType>(attribute, "InnerElementType", value => InnerElementType = value);
                return;
            }

            // Attributes not named above go to the base class parser.
            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // These properties share their element names, so each is also read from a wrapper element
            // named after the property.
            if (IsElement(child, "InnerXPathSource", context))
            {
                // Only the first element inside the wrapper is parsed, and any later siblings are
                // not read by this branch. An empty wrapper makes First throw
                // InvalidOperationException. The factory picks the subtype from that inner
                // element's name.
                InnerXPathSource = ParseSingleton<AstTaskResourceNode>(child.Elements().First(), "InnerXPathSource", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "OuterXPathSource", context))
            {
                // Same wrapper handling as InnerXPathSource, with only the first inner element
                // read.
                OuterXPathSource = ParseSingleton<AstTaskResourceNode>(child.Elements().First(), "OuterXPathSource", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "Source", context))
            {
                Source = ParseSingleton<AstTaskResourceNode>(child.Elements().First(), "Source", context, CreateAstTaskResourceNodeItem);
                return;
            }

            // A resource element written without a wrapper matches this test. It is assigned to
            // InnerXPathSource before any later test runs, so markup reaches OuterXPathSource and
            // Source only through their wrapper elements.
            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                // Here the matched element itself is parsed, not a child of it as in the wrapper
                // branches.
                InnerXPathSource = ParseSingleton<AstTaskResourceNode>(child, "InnerXPathSource", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                OuterXPathSource = ParseSingleton<AstTaskResourceNode>(child, "OuterXPathSource", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                Source = ParseSingleton<AstTaskResourceNode>(child, "Source", context, CreateAstTaskResourceNodeItem);
                return;
            }

            // Elements that match none of the names above go to the base parser, which also
            // handles the VariableMappings wrapper.
            base.ParseChild(child, context);
        }

        /// <summary>
        /// Factory passed to ParseSingleton for all three resource properties. It maps an element
        /// name to a new node of the bound subtype, parented to this loop node. An unknown name
        /// yields null instead of an exception, leaving the caller to deal with it.
        /// </summary>
        private AstTaskResourceNode CreateAstTaskResourceNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "TableResource":
                    return new AstTableResourceNode(this);
                case "DirectInput":
                    return new AstDirectResourceNode(this);
                case "EnvironmentVariableResource":
                    return new AstEnvironmentVariableResourceNode(this);
                case "ExternalFileResource":
                    return new AstExternalFileResourceNode(this);
                case "FileNameFromVariableResource":
                    return new AstFileNameFromVariableResourceNode(this);
                case "FileInput":
                    return new AstFileResourceNode(this);
                case "FlatFileResource":
                    return new AstFlatFileResourceNode(this);
                case "HadoopScriptResource":
                    return new AstHadoopScriptResourceNode(this);
                case "IndirectFileResource":
                    return new AstIndirectFileResourceNode(this);
                case "IndirectSqlServerResource":
                    return new AstIndirectSqlServerResourceNode(this);
                case "MaintenanceCleanupFolderTaskResource":
                    return new AstMaintenanceCleanupFolderTaskResourceNode(this);
                case "PackageResource":
                    return new AstPackageResourceNode(this);
                case "PersistFileResource":
                    return new AstPersistFileResourceNode(this);
                case "StringVariableResource":
                    return new AstStringVariableResourceNode(this);
                case "TableFromVariableResource":
                    return new AstTableFromVariableResourceNode(this);
                case "UnmanagedTableResource":
                    return new AstUnmanagedTableResourceNode(this);
                case "VariableInput":
                    return new AstVariableResourceNode(this);
                case "VariablesResource":
                    return new AstVariablesResourceNode(this);
                default:
                    return null;
            }
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes are written first. Each enum is then handed to EmitAttribute
            // together with its type's default value.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "EnumerationType", EnumerationType, default(ForEachNodeListLoopEnumerationType));
            EmitAttribute(builder, "InnerElementType", InnerElementType, default(ForEachNodeListLoopInnerElementType));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // Each resource is written inside a wrapper named after its property, the form
            // ParseChild reads back into that same property. A bare element would be read into
            // InnerXPathSource whatever property it came from. Each emit call sits before the ||
            // so that it still runs once hasChildren is true.
            hasChildren = EmitWrappedChild(builder, indentCount, "InnerXPathSource", InnerXPathSource) || hasChildren;
            hasChildren = EmitWrappedChild(builder, indentCount, "OuterXPathSource", OuterXPathSource) || hasChildren;
            hasChildren = EmitWrappedChild(builder, indentCount, "Source", Source) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // One set resource is enough for the node to count as having children; otherwise the
            // base decides.
            return InnerXPathSource != null || OuterXPathSource != null || Source != null || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // The returned list holds the base nodes first, then InnerXPathSource,
            // OuterXPathSource and Source. Unset resources are skipped, so this override adds no
            // nulls.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (InnerXPathSource != null)
            {
                list.Add(InnerXPathSource);
            }
            if (OuterXPathSource != null)
            {
                list.Add(OuterXPathSource);
            }
            if (Source != null)
            {
                list.Add(Source);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node of this type under the new parent. The nested initializer sets
            // PropertyName and XmlElementName on the new node's existing XmlMapping object instead
            // of assigning a new one. Only those two mapping values are carried over here, and
            // none of the loop's members.
            return new AstForEachNodeListLoopNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // As in the base class, the base members are copied before the target's type is
            // checked.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstForEachNodeListLoopNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The enums are copied by value. The resource children go through DuplicateChild with
            // the same duplicateMapping that was handed to the base.
            result.EnumerationType = EnumerationType;
            result.InnerElementType = InnerElementType;
            result.InnerXPathSource = DuplicateChild(InnerXPathSource, duplicateMapping);
            result.OuterXPathSource = DuplicateChild(OuterXPathSource, duplicateMapping);
            result.Source = DuplicateChild(Source, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // Throws InvalidCastException if the source is a different node type.
            var node = (AstForEachNodeListLoopNode)frameworkItem;
            // The enums are overwritten with the source's values unconditionally, even when those
            // are defaults. The resource children are combined by MergeChild with the current
            // values.
            EnumerationType = node.EnumerationType;
            InnerElementType = node.InnerElementType;
            InnerXPathSource = MergeChild(InnerXPathSource, node.InnerXPathSource, unboundReferences, mergeBoundXObjects);
            OuterXPathSource = MergeChild(OuterXPathSource, node.OuterXPathSource, unboundReferences, mergeBoundXObjects);
            Source = MergeChild(Source, node.Source, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // After the base, each member's helper receives both the requested property name and
            // that member's own name.
            EmitAttributeXml(propertyName, "EnumerationType", EnumerationType);
            EmitAttributeXml(propertyName, "InnerElementType", InnerElementType);
            EmitWrappedChildXml(propertyName, "InnerXPathSource", InnerXPathSource);
            EmitWrappedChildXml(propertyName, "OuterXPathSource", OuterXPathSource);
            EmitWrappedChildXml(propertyName, "Source", Source);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                // The switch on strings is case-sensitive. Any name that does not match exactly,
                // including one that differs only in case, falls to the base.
                case "EnumerationType":
                    return EnumerationType;
                case "InnerElementType":
                    return InnerElementType;
                case "InnerXPathSource":
                    return InnerXPathSource;
                case "OuterXPathSource":
                    return OuterXPathSource;
                case "Source":
                    return Source;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Each enum is passed with its type's default alongside includeDefaultValues. The
            // children follow in the same order as the Biml output, and includeLeadingComma is
            // shared by reference across every append.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EnumerationType", EnumerationType, default(ForEachNodeListLoopEnumerationType));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "InnerElementType", InnerElementType, default(ForEachNodeListLoopInnerElementType));
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "InnerXPathSource", InnerXPathSource);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "OuterXPathSource", OuterXPathSource);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Source", Source);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstForEachNodeListLoopNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The enums are compared with object.Equals on boxed values, then each resource child
            // in turn, stopping at the first difference. A wrong type or a base mismatch has
            // already returned false before any of these run.
            return Equals(EnumerationType, node.EnumerationType)
                && Equals(InnerElementType, node.InnerElementType)
                && ChildStructureEquals(InnerXPathSource, node.InnerXPathSource)
                && ChildStructureEquals(OuterXPathSource, node.OuterXPathSource)
                && ChildStructureEquals(Source, node.Source);
        }
    }
}
