/*
 * Represents one entity item inside a metadata instance: a named node whose only own member is a
 * reference, by name, to an entity defined in a metadata model. AstMetadataInstanceNode creates it
 * for each Entity child element. The name read from the EntityName attribute is stored as an
 * unbound reference and later resolved by BindReference through the symbol table. Every other
 * override, from validation and duplication to merging, equality and output as Biml, XML or JSON,
 * calls the base first and then handles this one reference.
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
    public partial class AstMetadataItemEntityNode : AstNamedNode
    {
        /// <summary>
        /// Resolved model entity; null until a name binds or the property is set.
        /// </summary>
        private AstMetadataModelEntityNode _entity;
        /// <summary>
        /// Counter that SetReference updates by ref on each assignment through the Entity setter.
        /// </summary>
        private int _entitySetCount;

        public AstMetadataItemEntityNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("EntityName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstMetadataModelEntityNode Entity
        {
            get { return _entity; }
            set
            {
                // Assigned through SetReference so the counter and the field change together, then
                // the change hook runs with the new value in place.
                SetReference(ref _entity, value, "Entity", ref _entitySetCount);
                OnEntityChanged();
            }
        }

        /// <summary>
        /// If no part of this partial class gives it a body, the setter only stores the reference.
        /// </summary>
        partial void OnEntityChanged();

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstMetadataItemEntityNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // Matches the element name that AstMetadataInstanceNode's parser accepts for its
            // entity items.
            return "Entity";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "EntityName")
            {
                // Stores the attribute under the property name Entity, the key that BindReference
                // and ForceNull match on.
                AddUnboundReference("Entity", attribute, context);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Entity")
            {
                // The lookup only accepts an AstMetadataModelEntityNode; if none is found, nothing
                // is assigned and the base gets its chance, so this branch returns true only when
                // the entity was assigned.
                AstMetadataModelEntityNode referenceValue = LookupReference<AstMetadataModelEntityNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    Entity = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "Entity")
            {
                Entity = null;
            }

            // The base always runs, including after Entity has been cleared.
            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // EntityName follows the base attributes in the emitted element.
            EmitReferenceAttribute(builder, "EntityName", Entity);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // An EntityName that never resolved leaves Entity null and is reported as a required
            // value.
            if (Entity == null)
            {
                ReportRequired(validationReporter, "Entity");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstMetadataItemEntityNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The check comes after base.DuplicateInto, so the base state of the target is already
            // written when a wrong type throws.
            var result = targetItem as AstMetadataItemEntityNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The copied reference passes through DuplicateReference with the duplicateMapping
            // shared by the whole copy.
            result.Entity = DuplicateReference(Entity, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast: a frameworkItem of any other type throws InvalidCastException.
            var node = (AstMetadataItemEntityNode)frameworkItem;
            // Overwrites this node's reference with the source's, null included.
            Entity = node.Entity;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // EmitReferenceXml receives the requested property name with this property's names and
            // decides whether to write.
            EmitReferenceXml(propertyName, "Entity", "EntityName", Entity);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Entity":
                    return Entity;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The ref comma flag carries across calls, so the reference gets a leading comma only
            // when the base already wrote a member.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Entity", Entity);
        }

        public override bool StructureEquals(object value)
        {
            // Unequal at once if the value is another type or its base members differ.
            var node = value as AstMetadataItemEntityNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // With base members equal, the two nodes are equal exactly when their entity
            // references compare equal.
            return ReferenceStructureEquals(Entity, node.Entity);
        }
    }
}
