/*
 * Models a cube perspective as a named node that holds five lists of
 * AstCubePerspectiveReferenceNode children: actions, calculations, dimensions, KPIs and measure
 * groups. Parsing fills each list from a wrapper element of the same name that contains Reference
 * elements. Emitting, JSON output, duplication, merging, structural equality and the flat node
 * list then walk the same five lists in the same fixed order. Each of these operations runs the
 * base class's handling first and then adds the five lists, so behavior inherited from
 * AstNamedNode is kept. The lists are created once in the constructor and exposed only through
 * getters, so callers change their contents but never replace them.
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

namespace Ixvatro.Languages.Biml.Cube
{
    public partial class AstCubePerspectiveNode : AstNamedNode
    {
        /// <summary>
        /// One collection per reference category. All five hold the same reference type, so the
        /// category is known only by which list a reference sits in.
        /// </summary>
        private VulcanCollection<AstCubePerspectiveReferenceNode> _actions;
        private VulcanCollection<AstCubePerspectiveReferenceNode> _calculations;
        private VulcanCollection<AstCubePerspectiveReferenceNode> _dimensions;
        private VulcanCollection<AstCubePerspectiveReferenceNode> _kpis;
        private VulcanCollection<AstCubePerspectiveReferenceNode> _measureGroups;

        /// <summary>
        /// Creates all five collections up front, each under its property name, so parsing and the
        /// getters work on these same list objects for the node's lifetime.
        /// </summary>
        public AstCubePerspectiveNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _actions = CreateCollection<AstCubePerspectiveReferenceNode>("Actions");
            _calculations = CreateCollection<AstCubePerspectiveReferenceNode>("Calculations");
            _dimensions = CreateCollection<AstCubePerspectiveReferenceNode>("Dimensions");
            _kpis = CreateCollection<AstCubePerspectiveReferenceNode>("Kpis");
            _measureGroups = CreateCollection<AstCubePerspectiveReferenceNode>("MeasureGroups");
        }

        /// <summary>
        /// Binds the list as a Definition child of Reference elements. The reference node's Target,
        /// by contrast, uses the Reference role and points at nodes defined elsewhere.
        /// </summary>
        [AstXNameBinding("Reference", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstCubePerspectiveReferenceNode> Actions
        {
            get { return _actions; }
        }

        [AstXNameBinding("Reference", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstCubePerspectiveReferenceNode> Calculations
        {
            get { return _calculations; }
        }

        [AstXNameBinding("Reference", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstCubePerspectiveReferenceNode> Dimensions
        {
            get { return _dimensions; }
        }

        [AstXNameBinding("Reference", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstCubePerspectiveReferenceNode> Kpis
        {
            get { return _kpis; }
        }

        [AstXNameBinding("Reference", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstCubePerspectiveReferenceNode> MeasureGroups
        {
            get { return _measureGroups; }
        }

        /// <summary>
        /// Hides the base static with new and returns this class's own name.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstCubePerspectiveNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Perspective";
        }

        /// <summary>
        /// Dispatches a child element by its wrapper name. A matching wrapper such as Dimensions is
        /// parsed into its list and the method returns at once, so base.ParseChild never sees it;
        /// any other child falls through to the base. The factory handed to ParseCollection creates
        /// a reference node parented to this perspective for a "Reference" element and returns null
        /// for any other element name.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Actions", context))
            {
                ParseCollection<AstCubePerspectiveReferenceNode>(child, Actions, context, elementName => elementName == "Reference" ? new AstCubePerspectiveReferenceNode(this) : null);
                return;
            }

            if (IsElement(child, "Calculations", context))
            {
                ParseCollection<AstCubePerspectiveReferenceNode>(child, Calculations, context, elementName => elementName == "Reference" ? new AstCubePerspectiveReferenceNode(this) : null);
                return;
            }

            if (IsElement(child, "Dimensions", context))
            {
                ParseCollection<AstCubePerspectiveReferenceNode>(child, Dimensions, context, elementName => elementName == "Reference" ? new AstCubePerspectiveReferenceNode(this) : null);
                return;
            }

            if (IsElement(child, "Kpis", context))
            {
                ParseCollection<AstCubePerspectiveReferenceNode>(child, Kpis, context, elementName => elementName == "Reference" ? new AstCubePerspectiveReferenceNode(this) : null);
                return;
            }

            if (IsElement(child, "MeasureGroups", context))
            {
                ParseCollection<AstCubePerspectiveReferenceNode>(child, MeasureGroups, context, elementName => elementName == "Reference" ? new AstCubePerspectiveReferenceNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Emits the base children first, then the wrappers in the fixed order Actions,
        /// Calculations, Dimensions, Kpis, MeasureGroups. EmitCollection sits before the || so it
        /// is called every time. Written the other way round, short-circuiting would skip every
        /// later list once hasChildren became true. The result ORs the base result with each
        /// EmitCollection result.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitCollection(builder, indentCount, "Actions", Actions) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Calculations", Calculations) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Dimensions", Dimensions) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Kpis", Kpis) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "MeasureGroups", MeasureGroups) || hasChildren;
            return hasChildren;
        }

        /// <summary>
        /// Returns true as soon as any list has an item. The base check runs only when all five
        /// lists are empty, because || stops at the first true operand. Example: one Kpis reference
        /// and nothing else gives true without calling the base.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return Actions.Count > 0 || Calculations.Count > 0 || Dimensions.Count > 0 || Kpis.Count > 0 || MeasureGroups.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Returns the base list followed by every reference in the five lists, in list order. For
        /// example, two actions and one dimension add three nodes after the base entries. Only the
        /// direct items are added; references nested inside each item are not walked by these
        /// loops.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            // Each null check skips a list that is not set. The constructor sets all five, so on a
            // normally built node every list is walked.
            if (_actions != null)
            {
                foreach (AstCubePerspectiveReferenceNode item in _actions)
                {
                    list.Add(item);
                }
            }
            if (_calculations != null)
            {
                foreach (AstCubePerspectiveReferenceNode item in _calculations)
                {
                    list.Add(item);
                }
            }
            if (_dimensions != null)
            {
                foreach (AstCubePerspectiveReferenceNode item in _dimensions)
                {
                    list.Add(item);
                }
            }
            if (_kpis != null)
            {
                foreach (AstCubePerspectiveReferenceNode item in _kpis)
                {
                    list.Add(item);
                }
            }
            if (_measureGroups != null)
            {
                foreach (AstCubePerspectiveReferenceNode item in _measureGroups)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Builds an empty perspective under the new parent with only the two XmlMapping values
        /// copied. The lists start empty and are filled later by DuplicateInto.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstCubePerspectiveNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        /// <summary>
        /// Copies base state, then each of the five lists into the target's matching list, passing
        /// duplicateMapping to every DuplicateCollection call. A target that is not an
        /// AstCubePerspectiveNode, null included, raises ArgumentException.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstCubePerspectiveNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            DuplicateCollection(Actions, result.Actions, duplicateMapping);
            DuplicateCollection(Calculations, result.Calculations, duplicateMapping);
            DuplicateCollection(Dimensions, result.Dimensions, duplicateMapping);
            DuplicateCollection(Kpis, result.Kpis, duplicateMapping);
            DuplicateCollection(MeasureGroups, result.MeasureGroups, duplicateMapping);
        }

        /// <summary>
        /// Merges base state, then merges each list pairwise with the source's matching list. The
        /// cast is direct, so a source of another type throws InvalidCastException.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstCubePerspectiveNode)frameworkItem;
            MergeCollection(Actions, node.Actions, unboundReferences, mergeBoundXObjects);
            MergeCollection(Calculations, node.Calculations, unboundReferences, mergeBoundXObjects);
            MergeCollection(Dimensions, node.Dimensions, unboundReferences, mergeBoundXObjects);
            MergeCollection(Kpis, node.Kpis, unboundReferences, mergeBoundXObjects);
            MergeCollection(MeasureGroups, node.MeasureGroups, unboundReferences, mergeBoundXObjects);
        }

        /// <summary>
        /// Matches on the exact, case-sensitive property name. The five list names return the live
        /// collections held in the fields, and any other name, including a misspelled one, goes to
        /// the base.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Actions":
                    return Actions;
                case "Calculations":
                    return Calculations;
                case "Dimensions":
                    return Dimensions;
                case "Kpis":
                    return Kpis;
                case "MeasureGroups":
                    return MeasureGroups;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// Writes the base JSON members, then one member per list in the fixed order.
        /// includeLeadingComma is passed by ref through the base call and all five appends, so any
        /// change one call makes is seen by the next.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Actions", Actions);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Calculations", Calculations);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Dimensions", Dimensions);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Kpis", Kpis);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "MeasureGroups", MeasureGroups);
        }

        /// <summary>
        /// Two perspectives are structurally equal only if value is an AstCubePerspectiveNode, the
        /// base comparison holds, and all five lists compare equal pairwise. A null or another type
        /// returns false before the base is asked, and &amp;&amp; stops at the first list that
        /// differs.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstCubePerspectiveNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return CollectionStructureEquals(Actions, node.Actions)
                && CollectionStructureEquals(Calculations, node.Calculations)
                && CollectionStructureEquals(Dimensions, node.Dimensions)
                && CollectionStructureEquals(Kpis, node.Kpis)
                && CollectionStructureEquals(MeasureGroups, node.MeasureGroups);
        }
    }
}
