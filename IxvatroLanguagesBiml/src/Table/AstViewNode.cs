/*
 * Holds one view definition in the Biml tree: its SELECT text, its view type and four boolean
 * switches, each backed by a field and a paired counter. Markup comes in through ParseAttribute
 * and ParseChild, which send each known attribute or the SelectSql element to the matching
 * property setter. It goes out through GetBimlAttributeFragment and GetBimlChildFragment, and
 * EmitXmlForProperty, GetJson and GetPropertyValue expose the same six properties in other forms.
 * DuplicateHusk and DuplicateInto copy a node, MergeFrom overwrites this node from another, and
 * StructureEquals compares the six values. Every override calls its base version first.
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
    public partial class AstViewNode : AstNamedNode
    {
        /// <summary>
        /// Backing field for SelectSql, null until set. While it is null it adds nothing to
        /// HasAnyBimlChildNodes, and null is the default given to GetJson.
        /// </summary>
        private string _selectSql;
        /// <summary>
        /// Each property pairs its field with an int counter like this one, passed by reference to
        /// SetValue or SetReference with the property's name. The counters are not compared in
        /// StructureEquals and not copied by DuplicateInto or MergeFrom.
        /// </summary>
        private int _selectSqlSetCount;
        /// <summary>
        /// Starts as Regular, the same value passed as the default to EmitAttribute and
        /// AppendJsonValue, so a fresh node and the emitters agree on the default.
        /// </summary>
        private ViewType _viewType = ViewType.Regular;
        private int _viewTypeSetCount;
        /// <summary>
        /// The four Enable flags start false, matching the default(bool) handed to EmitAttribute
        /// and AppendJsonValue.
        /// </summary>
        private bool _enableCheckOption;
        private int _enableCheckOptionSetCount;
        private bool _enableEncryption;
        private int _enableEncryptionSetCount;
        private bool _enableSchemaBinding;
        private int _enableSchemaBindingSetCount;
        private bool _enableViewMetadata;
        private int _enableViewMetadataSetCount;

        public AstViewNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// Bound as a child element rather than an attribute, which is why ParseChild, not
        /// ParseAttribute, reads it and GetBimlChildFragment writes it.
        /// </summary>
        [AstXNameBinding("SelectSql", PropertyRole.Definition, SchemaType.Child, false)]
        public string SelectSql
        {
            get { return _selectSql; }
            set { SetValue(ref _selectSql, value, "SelectSql", ref _selectSqlSetCount); }
        }

        /// <summary>
        /// The attribute name matches the property name, so one string serves ParseAttribute,
        /// EmitAttribute, GetPropertyValue and GetJson.
        /// </summary>
        [AstXNameBinding("ViewType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public ViewType ViewType
        {
            get { return _viewType; }
            set { SetValue(ref _viewType, value, "ViewType", ref _viewTypeSetCount); }
        }

        [AstXNameBinding("EnableCheckOption", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool EnableCheckOption
        {
            get { return _enableCheckOption; }
            set { SetValue(ref _enableCheckOption, value, "EnableCheckOption", ref _enableCheckOptionSetCount); }
        }

        [AstXNameBinding("EnableEncryption", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool EnableEncryption
        {
            get { return _enableEncryption; }
            set { SetValue(ref _enableEncryption, value, "EnableEncryption", ref _enableEncryptionSetCount); }
        }

        [AstXNameBinding("EnableSchemaBinding", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool EnableSchemaBinding
        {
            get { return _enableSchemaBinding; }
            set { SetValue(ref _enableSchemaBinding, value, "EnableSchemaBinding", ref _enableSchemaBindingSetCount); }
        }

        [AstXNameBinding("EnableViewMetadata", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool EnableViewMetadata
        {
            get { return _enableViewMetadata; }
            set { SetValue(ref _enableViewMetadata, value, "EnableViewMetadata", ref _enableViewMetadataSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstViewNode"; }
        }

        /// <summary>
        /// Element name this node is read and written as; it differs from both the class name and
        /// FriendlyTypeNameStatic.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "View";
        }

        /// <summary>
        /// Compares the attribute's XName with each known name and hands the raw value to
        /// ParseAttributeValue with a setter lambda. Conversion to ViewType or bool happens there,
        /// and the result goes through the normal property setter. Each match returns at once.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ViewType")
            {
                ParseAttributeValue<ViewType>(attribute, "ViewType", value => ViewType = value);
                return;
            }

            if (attribute.Name == "EnableCheckOption")
            {
                ParseAttributeValue<bool>(attribute, "EnableCheckOption", value => EnableCheckOption = value);
                return;
            }

            if (attribute.Name == "EnableEncryption")
            {
                ParseAttributeValue<bool>(attribute, "EnableEncryption", value => EnableEncryption = value);
                return;
            }

            if (attribute.Name == "EnableSchemaBinding")
            {
                ParseAttributeValue<bool>(attribute, "EnableSchemaBinding", value => EnableSchemaBinding = value);
                return;
            }

            if (attribute.Name == "EnableViewMetadata")
            {
                ParseAttributeValue<bool>(attribute, "EnableViewMetadata", value => EnableViewMetadata = value);
                return;
            }

            // Attributes not matched above fall through to the base class.
            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Reads the SelectSql element's text into the property and annotates the XElement with
        /// this node and the property name, linking that markup back to the node and property it
        /// fed. Other children go to the base class.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "SelectSql", context))
            {
                SelectSql = GetElementText(child);
                child.AddAnnotation(this);
                child.AddAnnotation("SelectSql");
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Base attributes are written first, then the view's five attributes in a fixed order.
        /// Each call gets the property's default value alongside its current one.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "ViewType", ViewType, ViewType.Regular);
            EmitAttribute(builder, "EnableCheckOption", EnableCheckOption, default(bool));
            EmitAttribute(builder, "EnableEncryption", EnableEncryption, default(bool));
            EmitAttribute(builder, "EnableSchemaBinding", EnableSchemaBinding, default(bool));
            EmitAttribute(builder, "EnableViewMetadata", EnableViewMetadata, default(bool));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // The emit call sits on the left of || so it always runs. Written the other way, a
            // true result from the base would short-circuit and SelectSql would never be written.
            // The result is true if either the base or SelectSql produced a child.
            hasChildren = EmitTextElement(builder, indentCount, "SelectSql", SelectSql) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Any non-null SelectSql counts as a child node and skips the base check.
            return SelectSql != null || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Returns the base list unchanged, because the view's own properties are scalar values,
        /// not child nodes.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Builds an empty AstViewNode under parentItem that carries only this node's
            // XmlMapping property and element names. The six view properties keep their initial
            // values until DuplicateInto fills them.
            return new AstViewNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Base state is copied before the type check. So when the target is not an
            // AstViewNode, base values are already written when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstViewNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The six values are copied directly without duplicateMapping, since none of them is a
            // reference to another node.
            result.SelectSql = SelectSql;
            result.ViewType = ViewType;
            result.EnableCheckOption = EnableCheckOption;
            result.EnableEncryption = EnableEncryption;
            result.EnableSchemaBinding = EnableSchemaBinding;
            result.EnableViewMetadata = EnableViewMetadata;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // The direct cast throws InvalidCastException for any other type. Every view property
            // is then overwritten with the other node's value, including a null SelectSql.
            var node = (AstViewNode)frameworkItem;
            SelectSql = node.SelectSql;
            ViewType = node.ViewType;
            EnableCheckOption = node.EnableCheckOption;
            EnableEncryption = node.EnableEncryption;
            EnableSchemaBinding = node.EnableSchemaBinding;
            EnableViewMetadata = node.EnableViewMetadata;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // After the base has its turn, the requested propertyName is offered to each emitter
            // with that emitter's own property name. SelectSql is sent as a text element and the
            // rest as attributes.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "ViewType", ViewType);
            EmitAttributeXml(propertyName, "EnableCheckOption", EnableCheckOption);
            EmitAttributeXml(propertyName, "EnableEncryption", EnableEncryption);
            EmitAttributeXml(propertyName, "EnableSchemaBinding", EnableSchemaBinding);
            EmitAttributeXml(propertyName, "EnableViewMetadata", EnableViewMetadata);
            EmitTextElementXml(propertyName, "SelectSql", SelectSql);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Matches the exact, case-sensitive property name. Enum and bool values come back
            // boxed, and names not listed fall through to the base.
            switch (propertyName)
            {
                case "SelectSql":
                    return SelectSql;
                case "ViewType":
                    return ViewType;
                case "EnableCheckOption":
                    return EnableCheckOption;
                case "EnableEncryption":
                    return EnableEncryption;
                case "EnableSchemaBinding":
                    return EnableSchemaBinding;
                case "EnableViewMetadata":
                    return EnableViewMetadata;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Members are appended after the base's JSON, with includeLeadingComma threaded by
            // reference so comma state carries from one call to the next. Each value is given its
            // default (null, Regular or false) alongside includeDefaultValues and
            // includeNullValues.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SelectSql", SelectSql, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ViewType", ViewType, ViewType.Regular);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EnableCheckOption", EnableCheckOption, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EnableEncryption", EnableEncryption, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EnableSchemaBinding", EnableSchemaBinding, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EnableViewMetadata", EnableViewMetadata, default(bool));
        }

        public override bool StructureEquals(object value)
        {
            // Null, a non-AstViewNode or a base mismatch gives false before the six values are
            // compared.
            var node = value as AstViewNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Static Equals accepts a null SelectSql on either side and compares strings
            // ordinally, so SELECT text that differs only in letter case makes the nodes unequal.
            return Equals(SelectSql, node.SelectSql)
                && Equals(ViewType, node.ViewType)
                && Equals(EnableCheckOption, node.EnableCheckOption)
                && Equals(EnableEncryption, node.EnableEncryption)
                && Equals(EnableSchemaBinding, node.EnableSchemaBinding)
                && Equals(EnableViewMetadata, node.EnableViewMetadata);
        }
    }
}
