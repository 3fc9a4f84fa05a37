/*
 * Represents a named "TabularModel" element that owns two collections: perspective nodes defined
 * in the model, and table reference nodes that each point to an AstTableNode by name. Every
 * operation that handles both collections treats Perspectives before Tables. That order therefore
 * fixes the sequence of emitted Biml, JSON output, the defined-nodes list, duplication and
 * merging. ParseChild recognises the "Perspectives" and "Tables" wrapper elements and builds
 * children parented to this model; any other element goes to the base parser. Both collections are
 * created in the constructor and exposed only through getters, so callers edit their contents
 * rather than replacing them.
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
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Tabular
{
    public partial class AstTabularModelNode : AstNamedNode
    {
        /// <summary>
        /// Perspective children, created in the constructor under the property name "Perspectives".
        /// </summary>
        private VulcanCollection<AstTabularPerspectiveNode> _perspectives;
        /// <summary>
        /// Table reference children. Each entry's TabularTable is resolved later by name during
        /// binding, not while the model is parsed.
        /// </summary>
        private VulcanCollection<AstTabularMetadataReferenceNode> _tables;

        public AstTabularModelNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _perspectives = CreateCollection<AstTabularPerspectiveNode>("Perspectives");
            _tables = CreateCollection<AstTabularMetadataReferenceNode>("Tables");
        }

        /// <summary>
        /// Each item is a "TabularPerspective" element inside the "Perspectives" wrapper that
        /// ParseChild looks for.
        /// </summary>
        [AstXNameBinding("TabularPerspective", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstTabularPerspectiveNode> Perspectives
        {
            get { return _perspectives; }
        }

        /// <summary>
        /// Uses the Definition role because the reference nodes themselves are owned by the model,
        /// while the table each one points to is not.
        /// </summary>
        [AstXNameBinding("Table", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstTabularMetadataReferenceNode> Tables
        {
            get { return _tables; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTabularModelNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // The Biml element name "TabularModel" differs from the class name given by
            // FriendlyTypeNameStatic.
            return "TabularModel";
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Each wrapper branch returns after parsing, so a child element is handled by at most
            // one branch and never also by base.ParseChild.
            if (IsElement(child, "Perspectives", context))
            {
                // The factory builds nodes only for "TabularPerspective"; for any other element
                // name inside this wrapper it returns null.
                ParseCollection<AstTabularPerspectiveNode>(child, Perspectives, context, elementName => elementName == "TabularPerspective" ? new AstTabularPerspectiveNode(this) : null);
                return;
            }

            if (IsElement(child, "Tables", context))
            {
                // For example, a Tables wrapper holding two Table elements yields two reference
                // nodes in document order, each holding an unbound name until binding.
                ParseCollection<AstTabularMetadataReferenceNode>(child, Tables, context, elementName => elementName == "Table" ? new AstTabularMetadataReferenceNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // The base children are written first, then Perspectives, then Tables.
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // Each EmitCollection call sits on the left of ||, so both collections are always
            // emitted. For example, if the base and Perspectives report false and Tables reports
            // true, the result is true.
            hasChildren = EmitCollection(builder, indentCount, "Perspectives", Perspectives) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Tables", Tables) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Evaluated left to right with short-circuiting, and nothing is emitted. A model with
            // only tables returns true without consulting the base.
            return Perspectives.Count > 0 || Tables.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // The result is ordered base nodes, then perspectives, then table reference nodes. The
            // tables those references point to are not added. The null checks are defensive, since
            // the constructor assigns both fields.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_perspectives != null)
            {
                foreach (AstTabularPerspectiveNode item in _perspectives)
                {
                    list.Add(item);
                }
            }
            if (_tables != null)
            {
                foreach (AstTabularMetadataReferenceNode item in _tables)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty model under the new parent with only the XML mapping names; both
            // collections are copied later by DuplicateInto.
            return new AstTabularModelNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Base state is copied before the type check, so a target of the wrong type has
            // already been partly written when the exception is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstTabularModelNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Both collections share one duplicateMapping, so entries recorded while copying
            // perspectives are present when the tables are copied.
            DuplicateCollection(Perspectives, result.Perspectives, duplicateMapping);
            DuplicateCollection(Tables, result.Tables, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a source of another type throws InvalidCastException after
            // base.MergeFrom has already run.
            var node = (AstTabularModelNode)frameworkItem;
            MergeCollection(Perspectives, node.Perspectives, unboundReferences, mergeBoundXObjects);
            MergeCollection(Tables, node.Tables, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Both collections are returned as the live objects, not copies; any other name is
            // delegated to the base.
            switch (propertyName)
            {
                case "Perspectives":
                    return Perspectives;
                case "Tables":
                    return Tables;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Perspectives is appended before Tables. includeLeadingComma is passed by ref through
            // both calls so that the separators follow whatever has been written so far.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Perspectives", Perspectives);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Tables", Tables);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstTabularModelNode;
            // A value that is null or of another type returns false before the base is called.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // && short-circuits, so Tables is compared only when the perspectives already match.
            return CollectionStructureEquals(Perspectives, node.Perspectives)
                && CollectionStructureEquals(Tables, node.Tables);
        }
    }
}
