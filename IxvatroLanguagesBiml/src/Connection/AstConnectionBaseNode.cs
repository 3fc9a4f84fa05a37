/*
 * Models a named connection definition with three scalar settings and a child collection of
 * property expressions, and carries each of them through the node's lifecycle. ParseAttribute and
 * ParseChild read Biml XML into the fields; the GetBiml fragment methods and GetJson write them
 * back out; DuplicateInto and MergeFrom copy them between nodes; StructureEquals compares them.
 * Every override calls its base version first, so inherited members are handled before this
 * class's own. The setters route writes through SetValue with a per-field counter passed by
 * reference, and CreateInProject also decides whether RefId in the other part of this class begins
 * with "Project" or "Package".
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
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Connection
{
    public abstract partial class AstConnectionBaseNode : AstNamedNode
    {
        /// <summary>
        /// Each backing field is paired with a set-count field that its property setter hands to
        /// SetValue by reference; the counters are read or written nowhere else in this class.
        /// </summary>
        private string _connectionString;
        private int _connectionStringSetCount;
        private bool _createInProject;
        private int _createInProjectSetCount;
        private bool _delayValidation;
        private int _delayValidationSetCount;
        /// <summary>
        /// Assigned once in the constructor and never replaced here, so Expressions is non-null
        /// after construction.
        /// </summary>
        private VulcanCollection<AstPropertyExpressionNode> _expressions;

        protected AstConnectionBaseNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The collection exists before any parsing, so ParseChild, DuplicateCollection and
            // MergeCollection can fill it directly.
            _expressions = CreateCollection<AstPropertyExpressionNode>("Expressions");
        }

        [AstXNameBinding("ConnectionString", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ConnectionString
        {
            get { return _connectionString; }
            // Writes go through SetValue rather than assigning the field, so assignments made by
            // parsing, DuplicateInto and MergeFrom all take the same path.
            set { SetValue(ref _connectionString, value, "ConnectionString", ref _connectionStringSetCount); }
        }

        [AstXNameBinding("CreateInProject", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CreateInProject
        {
            get { return _createInProject; }
            // Besides being written as an attribute, this flag selects the RefId prefix: true
            // gives "Project.ConnectionManagers[Name]" and false gives
            // "Package.ConnectionManagers[Name]".
            set { SetValue(ref _createInProject, value, "CreateInProject", ref _createInProjectSetCount); }
        }

        [AstXNameBinding("DelayValidation", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool DelayValidation
        {
            get { return _delayValidation; }
            set { SetValue(ref _delayValidation, value, "DelayValidation", ref _delayValidationSetCount); }
        }

        [AstXNameBinding("Expression", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstPropertyExpressionNode> Expressions
        {
            get { return _expressions; }
        }

        /// <summary>
        /// Declared with new because a static member cannot be overridden; calls written against a
        /// base type name get that type's string instead.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstConnectionBaseNode"; }
        }

        /// <summary>
        /// Each recognized attribute is parsed to its property type and the method returns at once,
        /// so the base class sees only attributes this class does not own; for example
        /// CreateInProject="true" is parsed as a bool and stored through the setter.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ConnectionString")
            {
                ParseAttributeValue<string>(attribute, "ConnectionString", value => ConnectionString = value);
                return;
            }

            if (attribute.Name == "CreateInProject")
            {
                ParseAttributeValue<bool>(attribute, "CreateInProject", value => CreateInProject = value);
                return;
            }

            if (attribute.Name == "DelayValidation")
            {
                ParseAttributeValue<bool>(attribute, "DelayValidation", value => DelayValidation = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Expressions", context))
            {
                // The factory builds a node owned by this connection for each Expression element
                // and returns null for any other element name.
                ParseCollection<AstPropertyExpressionNode>(child, Expressions, context, elementName => elementName == "Expression" ? new AstPropertyExpressionNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Base attributes are written first, then the three settings, each passed together with
        /// its type default: null for the string and false for the two flags.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "ConnectionString", ConnectionString, null);
            EmitAttribute(builder, "CreateInProject", CreateInProject, default(bool));
            EmitAttribute(builder, "DelayValidation", DelayValidation, default(bool));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection stands left of the || so it runs even when the base already reported
            // children; with the operands swapped, short-circuiting would skip writing the
            // expressions whenever hasChildren was already true.
            hasChildren = EmitCollection(builder, indentCount, "Expressions", Expressions) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // The count check runs first, so the base is asked only when there are no expressions.
            return Expressions.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // The list from the base is extended rather than replaced, so it holds the inherited
            // nodes followed by every expression in collection order.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_expressions != null)
            {
                foreach (AstPropertyExpressionNode item in _expressions)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The base copy runs before this type check, so on a wrong target the inherited state
            // has already been written when the ArgumentException is thrown.
            var result = targetItem as AstConnectionBaseNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Values go through the target's setters, and the expressions are copied by
            // DuplicateCollection with the shared mapping rather than by sharing the source
            // collection.
            result.ConnectionString = ConnectionString;
            result.CreateInProject = CreateInProject;
            result.DelayValidation = DelayValidation;
            DuplicateCollection(Expressions, result.Expressions, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A hard cast is used, so a source of another type throws InvalidCastException after
            // the base merge, where DuplicateInto throws ArgumentException; all three values are
            // then overwritten from the source unconditionally.
            var node = (AstConnectionBaseNode)frameworkItem;
            ConnectionString = node.ConnectionString;
            CreateInProject = node.CreateInProject;
            DelayValidation = node.DelayValidation;
            MergeCollection(Expressions, node.Expressions, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // All three emitters receive the requested property name; nothing here chooses among
            // them.
            EmitAttributeXml(propertyName, "ConnectionString", ConnectionString);
            EmitAttributeXml(propertyName, "CreateInProject", CreateInProject);
            EmitAttributeXml(propertyName, "DelayValidation", DelayValidation);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Names not listed, including any misspelling, go to the base; the bool values come
            // back boxed.
            switch (propertyName)
            {
                case "ConnectionString":
                    return ConnectionString;
                case "CreateInProject":
                    return CreateInProject;
                case "DelayValidation":
                    return DelayValidation;
                case "Expressions":
                    return Expressions;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by reference through every append, so each writer
            // sees, and can update, the separator state left by the one before it.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ConnectionString", ConnectionString, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CreateInProject", CreateInProject, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DelayValidation", DelayValidation, default(bool));
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Expressions", Expressions);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstConnectionBaseNode;
            // A type mismatch or a difference found by the base returns false before any local
            // field is compared.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The static object.Equals compares the strings by value and handles null on either
            // side, and compares the bools as boxed values; the expression collections are
            // compared last, only if every scalar matched.
            return Equals(ConnectionString, node.ConnectionString)
                && Equals(CreateInProject, node.CreateInProject)
                && Equals(DelayValidation, node.DelayValidation)
                && CollectionStructureEquals(Expressions, node.Expressions);
        }
    }
}
