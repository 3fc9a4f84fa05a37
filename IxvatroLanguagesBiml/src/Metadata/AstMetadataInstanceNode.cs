/*
 * Represents a metadata instance in the AST: a named node that points at one metadata model and
 * owns a list of entity items. XML comes in through ParseAttribute and ParseChild. The model is
 * first held by name as an unbound reference, and BindReference resolves it against a symbol
 * table. The same two members, MetadataModel and Entities, are then handled in turn by validation,
 * duplication, merging, structural comparison and output as Biml, XML or JSON, each override
 * calling the base first and then adding these two.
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
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Principal;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Metadata
{
    public partial class AstMetadataInstanceNode : AstNamedNode
    {
        /// <summary>
        /// Resolved model node; stays null until a reference is bound or the property is set
        /// directly.
        /// </summary>
        private AstMetadataModelNode _metadataModel;
        /// <summary>
        /// Counter that SetReference updates by ref each time MetadataModel is assigned through the
        /// setter.
        /// </summary>
        private int _metadataModelSetCount;
        /// <summary>
        /// Owned entity items, created once in the constructor and exposed read-only, so callers
        /// change its contents but never replace it.
        /// </summary>
        private VulcanCollection<AstMetadataItemEntityNode> _entities;

        public AstMetadataInstanceNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The collection name passed here is the same name used for the Entities wrapper
            // element and the JSON and property lookups below.
            _entities = CreateCollection<AstMetadataItemEntityNode>("Entities");
        }

        [AstXNameBinding("MetadataModelName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstMetadataModelNode MetadataModel
        {
            get { return _metadataModel; }
            set
            {
                // Goes through SetReference instead of assigning the field directly, so the set
                // counter is updated together with the reference.
                SetReference(ref _metadataModel, value, "MetadataModel", ref _metadataModelSetCount);
                // Runs after the field is stored, so a handler sees the new value.
                OnMetadataModelChanged();
            }
        }

        /// <summary>
        /// If no part of this partial class gives it a body, the call in the setter does nothing
        /// and the setter only stores the reference.
        /// </summary>
        partial void OnMetadataModelChanged();

        [AstXNameBinding("Entity", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstMetadataItemEntityNode> Entities
        {
            get { return _entities; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstMetadataInstanceNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "MetadataInstance";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // MetadataModelName holds only a name at parse time; it is recorded as an unbound
            // reference under the property name MetadataModel, which is the key BindReference
            // matches on.
            if (attribute.Name == "MetadataModelName")
            {
                AddUnboundReference("MetadataModel", attribute, context);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Entities", context))
            {
                // Only child elements named Entity produce an AstMetadataItemEntityNode; for any
                // other name the factory returns null and ParseCollection decides what happens.
                ParseCollection<AstMetadataItemEntityNode>(child, Entities, context, elementName => elementName == "Entity" ? new AstMetadataItemEntityNode(this) : null);
                return;
            }

            // Any child other than the Entities wrapper is left to the base parser.
            base.ParseChild(child, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "MetadataModel")
            {
                // A name that finds no AstMetadataModelNode in the symbol table skips the
                // assignment and falls through to the base, so true is returned here only when the
                // model was found and assigned.
                AstMetadataModelNode referenceValue = LookupReference<AstMetadataModelNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    MetadataModel = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "MetadataModel")
            {
                MetadataModel = null;
            }

            // Base ForceNull runs for every property name, including MetadataModel after it has
            // been cleared here.
            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Base attributes are written first, so MetadataModelName follows them on the element.
            EmitReferenceAttribute(builder, "MetadataModelName", MetadataModel);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection is placed before the || so it always runs; with the operands swapped,
            // a true result from the base would skip writing the entities.
            hasChildren = EmitCollection(builder, indentCount, "Entities", Entities) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            return Entities.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            // Entities are appended after the base's nodes, keeping the base's order in the
            // combined list.
            if (_entities != null)
            {
                foreach (AstMetadataItemEntityNode item in _entities)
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
            // A model name that never bound leaves MetadataModel null, and validation reports it
            // as required.
            if (MetadataModel == null)
            {
                ReportRequired(validationReporter, "MetadataModel");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstMetadataInstanceNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The type check runs after base.DuplicateInto, so the base part of the target has
            // already been copied when the exception is thrown.
            var result = targetItem as AstMetadataInstanceNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The reference goes through DuplicateReference with the same duplicateMapping the
            // collection copy uses, rather than being assigned directly.
            result.MetadataModel = DuplicateReference(MetadataModel, duplicateMapping);
            DuplicateCollection(Entities, result.Entities, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a frameworkItem of another type throws InvalidCastException
            // instead of being skipped.
            var node = (AstMetadataInstanceNode)frameworkItem;
            // The source's reference replaces this one outright, even when it is null.
            MetadataModel = node.MetadataModel;
            MergeCollection(Entities, node.Entities, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Passes propertyName on together with this property's name and attribute name,
            // leaving it to EmitReferenceXml to act only when they match.
            EmitReferenceXml(propertyName, "MetadataModel", "MetadataModelName", MetadataModel);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "MetadataModel":
                    return MetadataModel;
                case "Entities":
                    return Entities;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // includeLeadingComma is passed by ref through each call, so a comma is written before
            // a member only when something was already written ahead of it.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "MetadataModel", MetadataModel);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Entities", Entities);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstMetadataInstanceNode;
            // A value of another type, or one whose base members differ, is unequal before either
            // own member is compared.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Compares the referenced model and then the entity collection; both must match.
            return ReferenceStructureEquals(MetadataModel, node.MetadataModel)
                && CollectionStructureEquals(Entities, node.Entities);
        }
    }
}
