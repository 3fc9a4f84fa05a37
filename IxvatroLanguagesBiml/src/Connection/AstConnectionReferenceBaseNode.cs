/*
 * Models a reference from another node to a connection definition, plus a Guid Id and a collection
 * of property expressions. The connection is bound in two phases: ParseAttribute stores the
 * ConnectionName text as an unbound reference, and BindReference later resolves it through the
 * symbol table and assigns Connection. Validate reports the connection as required while it is
 * still null. The serialization, duplication, merge and comparison overrides each call their base
 * first and then handle Connection, Id and Expressions in that order, and every Connection write
 * goes through SetReference followed by the OnConnectionChanged hook.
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
    public abstract partial class AstConnectionReferenceBaseNode : AstNode
    {
        /// <summary>
        /// Holds the resolved node, not its name; the name appears only when the reference is
        /// written back out as ConnectionName.
        /// </summary>
        private AstConnectionBaseNode _connection;
        private int _connectionSetCount;
        private Guid _id;
        private int _idSetCount;
        private VulcanCollection<AstPropertyExpressionNode> _expressions;

        protected AstConnectionReferenceBaseNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _expressions = CreateCollection<AstPropertyExpressionNode>("Expressions");
        }

        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstConnectionBaseNode Connection
        {
            get { return _connection; }
            set
            {
                // The reference is stored before the hook runs, so an implementation of
                // OnConnectionChanged already sees the new value; this includes the null written
                // by ForceNull.
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                OnConnectionChanged();
            }
        }

        /// <summary>
        /// A partial method with no body in this part; unless another part of the class supplies
        /// one, the language removes the call and the setter does nothing more.
        /// </summary>
        partial void OnConnectionChanged();

        [AstXNameBinding("Id", PropertyRole.Definition, SchemaType.Attribute, false)]
        public Guid Id
        {
            get { return _id; }
            set { SetValue(ref _id, value, "Id", ref _idSetCount); }
        }

        [AstXNameBinding("Expression", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstPropertyExpressionNode> Expressions
        {
            get { return _expressions; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstConnectionReferenceBaseNode"; }
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ConnectionName")
            {
                // The name text is not looked up here; it is recorded under the property name
                // "Connection", which is the key BindReference matches later.
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "Id")
            {
                ParseAttributeValue<Guid>(attribute, "Id", value => Id = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Expressions", context))
            {
                ParseCollection<AstPropertyExpressionNode>(child, Expressions, context, elementName => elementName == "Expression" ? new AstPropertyExpressionNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Connection")
            {
                // If the lookup finds no connection, Connection is left unchanged and the request
                // falls through to the base, which also receives every other property name.
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    Connection = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Clearing through the setter also fires OnConnectionChanged; the base is then called
            // for every property name, including "Connection".
            if (propertyName == "Connection")
            {
                Connection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // The attribute is written from the bound node under the name ConnectionName, and Id
            // is passed with default(Guid) as its default.
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            EmitAttribute(builder, "Id", Id, default(Guid));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection stands left of the || so the expressions are written even when the
            // base already reported children.
            hasChildren = EmitCollection(builder, indentCount, "Expressions", Expressions) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            return Expressions.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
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
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            if (Connection == null)
            {
                // A ConnectionName that never bound leaves Connection null, so it surfaces here as
                // a missing required value.
                ReportRequired(validationReporter, "Connection");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstConnectionReferenceBaseNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The reference goes through DuplicateReference with the shared mapping instead of
            // being assigned directly, while Id is copied as a plain value.
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.Id = Id;
            DuplicateCollection(Expressions, result.Expressions, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // Hard cast: a source of another type throws InvalidCastException once the base merge
            // is done; the connection taken over is the source's node itself, not a copy.
            var node = (AstConnectionReferenceBaseNode)frameworkItem;
            Connection = node.Connection;
            Id = node.Id;
            MergeCollection(Expressions, node.Expressions, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Maps the property name "Connection" to the attribute name "ConnectionName", matching
            // what ParseAttribute reads.
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "Id", Id);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Connection":
                    return Connection;
                case "Id":
                    return Id;
                case "Expressions":
                    return Expressions;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The reference writer receives includeNullValues but no default value, unlike the Id
            // writer after it.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Id", Id, default(Guid));
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Expressions", Expressions);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstConnectionReferenceBaseNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Connections are compared with ReferenceStructureEquals rather than Equals, and the
            // Id by value; evaluation stops at the first mismatch.
            return ReferenceStructureEquals(Connection, node.Connection)
                && Equals(Id, node.Id)
                && CollectionStructureEquals(Expressions, node.Expressions);
        }
    }
}
