/*
 * Models a named node that refers to a partition function by name, carries a SingleFilegroup flag
 * and holds an ordered collection of file group child nodes, emitted as a PartitionScheme element.
 * The reference is resolved in two steps. ParseAttribute only records the PartitionFunctionName
 * attribute as an unbound reference, and BindReference later looks that name up in a symbol table
 * and assigns the found AstPartitionFunctionNode. Every write to PartitionFunction shown here goes
 * through its setter, including binding, ForceNull, duplication and merging, and so reaches
 * SetReference and the OnPartitionFunctionChanged hook. Validate reports the reference as required
 * whenever it is still null.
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
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Table
{
    public partial class AstPartitionSchemeNode : AstNamedNode
    {
        /// <summary>
        /// Holds the bound function node itself, not its name. It stays null until BindReference
        /// finds the name or a caller assigns a node.
        /// </summary>
        private AstPartitionFunctionNode _partitionFunction;
        private int _partitionFunctionSetCount;
        /// <summary>
        /// Starts false, which is also the default both output methods receive for SingleFilegroup.
        /// </summary>
        private bool _singleFilegroup;
        private int _singleFilegroupSetCount;
        /// <summary>
        /// Created once in the constructor and exposed without a setter, so file groups are changed
        /// through the collection and the collection itself is never swapped.
        /// </summary>
        private VulcanCollection<AstPartitionSchemeFileGroupNode> _filegroups;

        public AstPartitionSchemeNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The collection name "Filegroups" has a lower-case g. It matches the wrapper element
            // in ParseChild, the EmitCollection call and the GetPropertyValue key, while each
            // child element is "FileGroup".
            _filegroups = CreateCollection<AstPartitionSchemeFileGroupNode>("Filegroups");
        }

        /// <summary>
        /// The XML attribute "PartitionFunctionName" carries a name, whereas this property holds
        /// the resolved node. That is why parsing and binding are separate steps.
        /// </summary>
        [AstXNameBinding("PartitionFunctionName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstPartitionFunctionNode PartitionFunction
        {
            get { return _partitionFunction; }
            set
            {
                // The hook is called after SetReference on every assignment, including assignments
                // of null from ForceNull.
                SetReference(ref _partitionFunction, value, "PartitionFunction", ref _partitionFunctionSetCount);
                OnPartitionFunctionChanged();
            }
        }

        /// <summary>
        /// A partial method: its call does anything only if another part of this partial class
        /// supplies a body. It returns void, so it cannot reject a value.
        /// </summary>
        partial void OnPartitionFunctionChanged();

        [AstXNameBinding("SingleFilegroup", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool SingleFilegroup
        {
            get { return _singleFilegroup; }
            set { SetValue(ref _singleFilegroup, value, "SingleFilegroup", ref _singleFilegroupSetCount); }
        }

        [AstXNameBinding("FileGroup", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstPartitionSchemeFileGroupNode> Filegroups
        {
            get { return _filegroups; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstPartitionSchemeNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "PartitionScheme";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "PartitionFunctionName")
            {
                // No lookup happens here. The attribute is only recorded under the property name
                // "PartitionFunction", which is the name BindReference tests for when binding
                // runs.
                AddUnboundReference("PartitionFunction", attribute, context);
                return;
            }

            if (attribute.Name == "SingleFilegroup")
            {
                ParseAttributeValue<bool>(attribute, "SingleFilegroup", value => SingleFilegroup = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Filegroups", context))
            {
                ParseCollection<AstPartitionSchemeFileGroupNode>(child, Filegroups, context, elementName => elementName == "FileGroup" ? new AstPartitionSchemeFileGroupNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "PartitionFunction")
            {
                // If the name is not in the symbol table, referenceValue is null and control falls
                // through to base.BindReference. The base call then decides the result instead of
                // this method returning false.
                AstPartitionFunctionNode referenceValue = LookupReference<AstPartitionFunctionNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    PartitionFunction = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "PartitionFunction")
            {
                // Clearing goes through the setter so the hook runs. The base ForceNull is still
                // called afterwards for this same name.
                PartitionFunction = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Writes the reference under the same attribute name that ParseAttribute reads, so
            // emitted output parses back into an unbound reference.
            EmitReferenceAttribute(builder, "PartitionFunctionName", PartitionFunction);
            EmitAttribute(builder, "SingleFilegroup", SingleFilegroup, default(bool));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection is evaluated before the ||, so the file groups are emitted whether or
            // not the base wrote children.
            hasChildren = EmitCollection(builder, indentCount, "Filegroups", Filegroups) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            return Filegroups.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Returns the base list followed by each file group in order. The partition function
            // is not added, because this node only references it.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_filegroups != null)
            {
                foreach (AstPartitionSchemeFileGroupNode item in _filegroups)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // A scheme with no PartitionFunctionName attribute never records a reference, so the
            // property stays null and this report is raised.
            if (PartitionFunction == null)
            {
                ReportRequired(validationReporter, "PartitionFunction");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the XmlMapping names are copied. The reference, the flag and the file groups
            // are filled in by DuplicateInto.
            return new AstPartitionSchemeNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstPartitionSchemeNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The reference is passed through DuplicateReference with the duplicateMapping, while
            // SingleFilegroup is copied as is. The file groups are duplicated with the same
            // mapping.
            result.PartitionFunction = DuplicateReference(PartitionFunction, duplicateMapping);
            result.SingleFilegroup = SingleFilegroup;
            DuplicateCollection(Filegroups, result.Filegroups, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a hard cast, so a source of another type throws InvalidCastException.
            var node = (AstPartitionSchemeNode)frameworkItem;
            // Afterwards this node points at the same function instance as the source, and the
            // setter's hook runs.
            PartitionFunction = node.PartitionFunction;
            SingleFilegroup = node.SingleFilegroup;
            MergeCollection(Filegroups, node.Filegroups, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Both the property name and the attribute name are supplied, because the two differ
            // for this reference.
            EmitReferenceXml(propertyName, "PartitionFunction", "PartitionFunctionName", PartitionFunction);
            EmitAttributeXml(propertyName, "SingleFilegroup", SingleFilegroup);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "PartitionFunction":
                    return PartitionFunction;
                case "SingleFilegroup":
                    return SingleFilegroup;
                case "Filegroups":
                    return Filegroups;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The reference append receives includeNullValues but no default value or
            // includeDefaultValues, unlike the SingleFilegroup append below it.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "PartitionFunction", PartitionFunction);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SingleFilegroup", SingleFilegroup, default(bool));
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Filegroups", Filegroups);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstPartitionSchemeNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The function is compared with ReferenceStructureEquals rather than Equals. The chain
            // stops at the first mismatch, before the file groups are compared.
            return ReferenceStructureEquals(PartitionFunction, node.PartitionFunction)
                && Equals(SingleFilegroup, node.SingleFilegroup)
                && CollectionStructureEquals(Filegroups, node.Filegroups);
        }
    }
}
