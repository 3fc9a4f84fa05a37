/*
 * Models one level of a hierarchy that points at a single AstAttributeNode by reference instead of
 * owning it. The markup names the attribute in an AttributeName XML attribute. ParseAttribute only
 * records that text as an unbound reference for the property Attribute. BindReference later
 * resolves it through a SymbolTable and assigns the property, so Attribute stays null until
 * binding has run after parsing. The other members pass this one property through shared
 * base-class helpers for markup, validation, copying, merging, property lookup, JSON and
 * structural comparison, and each first calls the base class or falls back to it.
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

namespace Ixvatro.Languages.Biml.Dimension
{
    public partial class AstDimensionHierarchyLevelNode : AstNamedNode
    {
        /// <summary>
        /// Backing field for Attribute; the other members of this class read and write it only
        /// through the property.
        /// </summary>
        private AstAttributeNode _attribute;
        /// <summary>
        /// Passed by ref to SetReference together with the field; this class never reads it.
        /// </summary>
        private int _attributeSetCount;

        public AstDimensionHierarchyLevelNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("AttributeName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstAttributeNode Attribute
        {
            get { return _attribute; }
            set
            {
                // The field and counter go by ref so SetReference updates them itself.
                // OnAttributeChanged runs afterwards, so an implementation of the hook sees the
                // new value.
                SetReference(ref _attribute, value, "Attribute", ref _attributeSetCount);
                OnAttributeChanged();
            }
        }

        /// <summary>
        /// Partial hook: if no other part of the class implements it, the compiler removes both the
        /// declaration and the call in the setter.
        /// </summary>
        partial void OnAttributeChanged();

        /// <summary>
        /// The new modifier hides the base static FriendlyTypeNameStatic, so the string returned
        /// depends on the static type through which it is reached.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstDimensionHierarchyLevelNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // This is the element name the hierarchy's Levels parsing checks for before it creates
            // a node of this type.
            return "Level";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // The markup carries the attribute's name as text, so parsing only queues an unbound
            // reference for Attribute; the node itself is found in BindReference once a symbol
            // table exists. Any other XML attribute goes to the base parser.
            if (attribute.Name == "AttributeName")
            {
                AddUnboundReference("Attribute", attribute, context);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Attribute")
            {
                // If no AstAttributeNode matches value, control falls through to the base class,
                // and its result is returned instead of true.
                AstAttributeNode referenceValue = LookupReference<AstAttributeNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    Attribute = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "Attribute")
            {
                // Clearing goes through the setter, so SetReference and OnAttributeChanged run as
                // for any assignment. The base call below still runs for every property name.
                Attribute = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Base attributes are written first, then AttributeName; the helper receives the
            // referenced node itself, not a name string.
            EmitReferenceAttribute(builder, "AttributeName", Attribute);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // A level whose reference was never bound, for example because BindReference found no
            // match, is reported as missing the required Attribute.
            if (Attribute == null)
            {
                ReportRequired(validationReporter, "Attribute");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Copies only the XmlMapping property and element names; Attribute stays null until
            // DuplicateInto fills it.
            return new AstDimensionHierarchyLevelNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The base copy has already run before this type check, so a wrong target reaches the
            // base before the ArgumentException is thrown.
            var result = targetItem as AstDimensionHierarchyLevelNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // DuplicateReference receives the mapping from original items to their duplicates,
            // along with the original reference.
            result.Attribute = DuplicateReference(Attribute, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a frameworkItem of another type throws InvalidCastException. The
            // reference is then assigned as the same node object.
            var node = (AstDimensionHierarchyLevelNode)frameworkItem;
            Attribute = node.Attribute;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // The helper gets both the property name Attribute and the markup name AttributeName,
            // because the two differ.
            EmitReferenceXml(propertyName, "Attribute", "AttributeName", Attribute);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Maps a property name string to its value; names not handled here are answered by the
            // base class.
            switch (propertyName)
            {
                case "Attribute":
                    return Attribute;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Appended after the base members, so Attribute is the last entry this call writes.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Attribute", Attribute);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstDimensionHierarchyLevelNode;
            // A value of another type also gives null through as. The base comparison must pass
            // before the two references are compared.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ReferenceStructureEquals(Attribute, node.Attribute);
        }
    }
}
