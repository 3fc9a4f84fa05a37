/*
 * Models a component input as an input-path node that adds error and truncation settings, a
 * side-effects flag, an identifier and three child collections: input columns, custom properties
 * and external columns. It follows the same pattern as AstComponentInputColumnNode. Attributes are
 * parsed by name, container elements are parsed into collections whose items get this node as
 * parent, and each property name is repeated as a string key in emission, copying, merging,
 * lookup, JSON and comparison. The class has no reference properties, so it overrides neither
 * BindReference nor ForceNull.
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
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Transformation
{
    public partial class AstComponentInputPathNode : AstDataflowInputPathNode
    {
        /// <summary>
        /// Each scalar field is paired with a SetCount counter that the setter passes to SetValue
        /// with it. The three collections have no counter and are created once in the constructor.
        /// </summary>
        private string _errorOrTruncationOperation;
        private int _errorOrTruncationOperationSetCount;
        private ErrorRowDisposition _errorRowDisposition;
        private int _errorRowDispositionSetCount;
        /// <summary>
        /// Starts false, and the emitters pass default(bool) as its default, so the two agree.
        /// </summary>
        private bool _hasSideEffects;
        private int _hasSideEffectsSetCount;
        private string _identifier;
        private int _identifierSetCount;
        /// <summary>
        /// Holds AstComponentInputColumnNode items that ParseChild builds with this path as parent.
        /// Each item can name an external column through its own reference attribute.
        /// </summary>
        private VulcanCollection<AstComponentInputColumnNode> _inputColumns;
        private TruncationRowDisposition _truncationRowDisposition;
        private int _truncationRowDispositionSetCount;
        private VulcanCollection<AstDataflowPropertyNode> _customProperties;
        private VulcanCollection<AstDataflowExternalColumnNode> _externalColumns;

        /// <summary>
        /// All three collections exist from construction, and the collection properties return
        /// these same instances.
        /// </summary>
        public AstComponentInputPathNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _inputColumns = CreateCollection<AstComponentInputColumnNode>("InputColumns");
            _customProperties = CreateCollection<AstDataflowPropertyNode>("CustomProperties");
            _externalColumns = CreateCollection<AstDataflowExternalColumnNode>("ExternalColumns");
        }

        [AstXNameBinding("ErrorOrTruncationOperation", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ErrorOrTruncationOperation
        {
            get { return _errorOrTruncationOperation; }
            set { SetValue(ref _errorOrTruncationOperation, value, "ErrorOrTruncationOperation", ref _errorOrTruncationOperationSetCount); }
        }

        [AstXNameBinding("ErrorRowDisposition", PropertyRole.Definition, SchemaType.Attribute, false)]
        public ErrorRowDisposition ErrorRowDisposition
        {
            get { return _errorRowDisposition; }
            set { SetValue(ref _errorRowDisposition, value, "ErrorRowDisposition", ref _errorRowDispositionSetCount); }
        }

        [AstXNameBinding("HasSideEffects", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool HasSideEffects
        {
            get { return _hasSideEffects; }
            set { SetValue(ref _hasSideEffects, value, "HasSideEffects", ref _hasSideEffectsSetCount); }
        }

        [AstXNameBinding("Identifier", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Identifier
        {
            get { return _identifier; }
            set { SetValue(ref _identifier, value, "Identifier", ref _identifierSetCount); }
        }

        /// <summary>
        /// The binding names the item element, ComponentInputColumn, which is the value that
        /// class's GetSchemaLocalName returns. The container element ParseChild reads is
        /// InputColumns.
        /// </summary>
        [AstXNameBinding("ComponentInputColumn", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstComponentInputColumnNode> InputColumns
        {
            get { return _inputColumns; }
        }

        [AstXNameBinding("TruncationRowDisposition", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TruncationRowDisposition TruncationRowDisposition
        {
            get { return _truncationRowDisposition; }
            set { SetValue(ref _truncationRowDisposition, value, "TruncationRowDisposition", ref _truncationRowDispositionSetCount); }
        }

        [AstXNameBinding("DataflowProperty", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstDataflowPropertyNode> CustomProperties
        {
            get { return _customProperties; }
        }

        /// <summary>
        /// Holds AstDataflowExternalColumnNode items, the same type an input column's
        /// ExternalMetadataColumn property refers to.
        /// </summary>
        [AstXNameBinding("DataflowExternalColumn", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstDataflowExternalColumnNode> ExternalColumns
        {
            get { return _externalColumns; }
        }

        /// <summary>
        /// Hides the base type's static member of the same name, as in the column class.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstComponentInputPathNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // The markup element name is InputPath, which differs from the class name.
            return "InputPath";
        }

        /// <summary>
        /// Handles the five scalar attributes by name, returning after each setter runs. Everything
        /// else, including the input-path base type's attributes, goes to base.ParseAttribute.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ErrorOrTruncationOperation")
            {
                ParseAttributeValue<string>(attribute, "ErrorOrTruncationOperation", value => ErrorOrTruncationOperation = value);
                return;
            }

            if (attribute.Name == "ErrorRowDisposition")
            {
                ParseAttributeValue<ErrorRowDisposition>(attribute, "ErrorRowDisposition", value => ErrorRowDisposition = value);
                return;
            }

            if (attribute.Name == "HasSideEffects")
            {
                // ParseAttributeValue<bool> converts the text. If the attribute is absent, the
                // field stays false.
                ParseAttributeValue<bool>(attribute, "HasSideEffects", value => HasSideEffects = value);
                return;
            }

            if (attribute.Name == "Identifier")
            {
                ParseAttributeValue<string>(attribute, "Identifier", value => Identifier = value);
                return;
            }

            if (attribute.Name == "TruncationRowDisposition")
            {
                ParseAttributeValue<TruncationRowDisposition>(attribute, "TruncationRowDisposition", value => TruncationRowDisposition = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Checks the container elements in turn: InputColumns, then CustomProperties, then
        /// ExternalColumns. Each factory accepts one item element name and returns null for others.
        /// For example, an InputColumns element holding two ComponentInputColumn children yields
        /// two column nodes whose parent is this path. Unmatched elements go to the base.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "InputColumns", context))
            {
                ParseCollection<AstComponentInputColumnNode>(child, InputColumns, context, elementName => elementName == "ComponentInputColumn" ? new AstComponentInputColumnNode(this) : null);
                return;
            }

            if (IsElement(child, "CustomProperties", context))
            {
                ParseCollection<AstDataflowPropertyNode>(child, CustomProperties, context, elementName => elementName == "DataflowProperty" ? new AstDataflowPropertyNode(this) : null);
                return;
            }

            if (IsElement(child, "ExternalColumns", context))
            {
                ParseCollection<AstDataflowExternalColumnNode>(child, ExternalColumns, context, elementName => elementName == "DataflowExternalColumn" ? new AstDataflowExternalColumnNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Writes only attributes; GetBimlChildFragment writes the collections. The defaults passed
        /// are null for strings and the zero values for the bool and the enums, matching the
        /// fields' initial state.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "ErrorOrTruncationOperation", ErrorOrTruncationOperation, null);
            EmitAttribute(builder, "ErrorRowDisposition", ErrorRowDisposition, default(ErrorRowDisposition));
            EmitAttribute(builder, "HasSideEffects", HasSideEffects, default(bool));
            EmitAttribute(builder, "Identifier", Identifier, null);
            EmitAttribute(builder, "TruncationRowDisposition", TruncationRowDisposition, default(TruncationRowDisposition));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // Each EmitCollection call sits on the left of ||, so all three collections are
            // written even after hasChildren becomes true. The result is true if the base or any
            // collection produced output.
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitCollection(builder, indentCount, "InputColumns", InputColumns) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "CustomProperties", CustomProperties) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "ExternalColumns", ExternalColumns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Gives true when any of the three collections has an item or the base has child
            // nodes, and stops at the first true test.
            return InputColumns.Count > 0 || CustomProperties.Count > 0 || ExternalColumns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // The returned order is base nodes, then input columns, custom properties and external
            // columns, each in collection order.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_inputColumns != null)
            {
                foreach (AstComponentInputColumnNode item in _inputColumns)
                {
                    list.Add(item);
                }
            }
            if (_customProperties != null)
            {
                foreach (AstDataflowPropertyNode item in _customProperties)
                {
                    list.Add(item);
                }
            }
            if (_externalColumns != null)
            {
                foreach (AstDataflowExternalColumnNode item in _externalColumns)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty path under the given parent, keeping only the XML mapping names;
            // DuplicateInto copies the contents afterwards.
            return new AstComponentInputPathNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base members are copied first, then the target's type is checked, with an
            // ArgumentException for a mismatch. Assignments follow declaration order. Each
            // collection is duplicated into the target's own instance, with duplicateMapping
            // passed along.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstComponentInputPathNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.ErrorOrTruncationOperation = ErrorOrTruncationOperation;
            result.ErrorRowDisposition = ErrorRowDisposition;
            result.HasSideEffects = HasSideEffects;
            result.Identifier = Identifier;
            DuplicateCollection(InputColumns, result.InputColumns, duplicateMapping);
            result.TruncationRowDisposition = TruncationRowDisposition;
            DuplicateCollection(CustomProperties, result.CustomProperties, duplicateMapping);
            DuplicateCollection(ExternalColumns, result.ExternalColumns, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // The cast throws InvalidCastException for any other node type, after the base merge
            // has run. Scalars are overwritten from the source without condition. MergeCollection
            // combines each collection, receiving the same unboundReferences and
            // mergeBoundXObjects values passed to this method.
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstComponentInputPathNode)frameworkItem;
            ErrorOrTruncationOperation = node.ErrorOrTruncationOperation;
            ErrorRowDisposition = node.ErrorRowDisposition;
            HasSideEffects = node.HasSideEffects;
            Identifier = node.Identifier;
            MergeCollection(InputColumns, node.InputColumns, unboundReferences, mergeBoundXObjects);
            TruncationRowDisposition = node.TruncationRowDisposition;
            MergeCollection(CustomProperties, node.CustomProperties, unboundReferences, mergeBoundXObjects);
            MergeCollection(ExternalColumns, node.ExternalColumns, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Offers only the five scalar attributes to EmitAttributeXml, each paired with the
            // requested property name.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "ErrorOrTruncationOperation", ErrorOrTruncationOperation);
            EmitAttributeXml(propertyName, "ErrorRowDisposition", ErrorRowDisposition);
            EmitAttributeXml(propertyName, "HasSideEffects", HasSideEffects);
            EmitAttributeXml(propertyName, "Identifier", Identifier);
            EmitAttributeXml(propertyName, "TruncationRowDisposition", TruncationRowDisposition);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Collection cases return the live collection objects held in the fields, so changes a
            // caller makes show up on this node.
            switch (propertyName)
            {
                case "ErrorOrTruncationOperation":
                    return ErrorOrTruncationOperation;
                case "ErrorRowDisposition":
                    return ErrorRowDisposition;
                case "HasSideEffects":
                    return HasSideEffects;
                case "Identifier":
                    return Identifier;
                case "InputColumns":
                    return InputColumns;
                case "TruncationRowDisposition":
                    return TruncationRowDisposition;
                case "CustomProperties":
                    return CustomProperties;
                case "ExternalColumns":
                    return ExternalColumns;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // Members are appended in declaration order, so collections come between scalars.
            // AppendJsonCollection receives every formatting flag passed to this method.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ErrorOrTruncationOperation", ErrorOrTruncationOperation, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ErrorRowDisposition", ErrorRowDisposition, default(ErrorRowDisposition));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "HasSideEffects", HasSideEffects, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Identifier", Identifier, null);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "InputColumns", InputColumns);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TruncationRowDisposition", TruncationRowDisposition, default(TruncationRowDisposition));
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "CustomProperties", CustomProperties);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "ExternalColumns", ExternalColumns);
        }

        public override bool StructureEquals(object value)
        {
            // Returns false on null, on another type or on a base mismatch. Scalars are compared
            // by value, and the collections by structure rather than identity.
            var node = value as AstComponentInputPathNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(ErrorOrTruncationOperation, node.ErrorOrTruncationOperation)
                && Equals(ErrorRowDisposition, node.ErrorRowDisposition)
                && Equals(HasSideEffects, node.HasSideEffects)
                && Equals(Identifier, node.Identifier)
                && CollectionStructureEquals(InputColumns, node.InputColumns)
                && Equals(TruncationRowDisposition, node.TruncationRowDisposition)
                && CollectionStructureEquals(CustomProperties, node.CustomProperties)
                && CollectionStructureEquals(ExternalColumns, node.ExternalColumns);
        }
    }
}
