/*
 * Describes one column of a script component output buffer. It extends the dataflow column node
 * with a script-facing name, a sort key position and a list of comparison flags. When no
 * ScriptColumnName has been set, the column's Name with all white space removed is used instead.
 * Every member here reads the name through that getter: Biml and JSON output, duplication, merge
 * and equality. The comparison flags live in a plain List owned by the node, and copies and merges
 * replace its contents rather than sharing the list. Scalar attributes are parsed in
 * ParseAttribute and the flags in ParseChild, and each passes anything it does not recognise to
 * the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Script
{
    public partial class AstComponentScriptProjectOutputBufferColumnNode : AstDataflowColumnNode
    {
        /// <summary>
        /// Holds the explicit value only; while it is null, the getter derives a name from Name.
        /// </summary>
        private string _scriptColumnName;
        private int _scriptColumnNameSetCount;
        /// <summary>
        /// Zero is both the field default and the default passed to EmitAttribute and
        /// AppendJsonValue.
        /// </summary>
        private int _sortKeyPosition;
        private int _sortKeyPositionSetCount;
        /// <summary>
        /// Created in the constructor and never reassigned; ComparisonFlags exposes this same
        /// instance, so callers edit it in place.
        /// </summary>
        private List<ComparisonFlags> _comparisonFlags;

        public AstComponentScriptProjectOutputBufferColumnNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _comparisonFlags = new List<ComparisonFlags>();
        }

        /// <summary>
        /// The name the generated code uses: the Name without its white space unless one is given.
        /// </summary>
        [AstXNameBinding("ScriptColumnName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ScriptColumnName
        {
            // Example: with no explicit value and Name "Order Total", the getter returns
            // "OrderTotal". Tabs and newlines are removed the same way, because char.IsWhiteSpace
            // covers them. With Name null it returns null. An explicit value is returned as set,
            // even if it contains spaces. The derived name is rebuilt on each read, so it follows
            // later changes to Name.
            get { return _scriptColumnName ?? (Name == null ? null : string.Concat(Name.Where(c => !char.IsWhiteSpace(c)))); }
            set { SetValue(ref _scriptColumnName, value, "ScriptColumnName", ref _scriptColumnNameSetCount); }
        }

        [AstXNameBinding("SortKeyPosition", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int SortKeyPosition
        {
            get { return _sortKeyPosition; }
            set { SetValue(ref _sortKeyPosition, value, "SortKeyPosition", ref _sortKeyPositionSetCount); }
        }

        [AstXNameBinding("ComparisonFlag", PropertyRole.Definition, SchemaType.Child, false)]
        public List<ComparisonFlags> ComparisonFlags
        {
            get { return _comparisonFlags; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstComponentScriptProjectOutputBufferColumnNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Column";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // XAttribute.Name is an XName, and the string converts to a name with no namespace, so
            // only an unqualified ScriptColumnName attribute matches.
            if (attribute.Name == "ScriptColumnName")
            {
                ParseAttributeValue<string>(attribute, "ScriptColumnName", value => ScriptColumnName = value);
                return;
            }

            if (attribute.Name == "SortKeyPosition")
            {
                // ParseAttributeValue converts the text to int, and the result is assigned through
                // the property setter like any other assignment.
                ParseAttributeValue<int>(attribute, "SortKeyPosition", value => SortKeyPosition = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "ComparisonFlags", context))
            {
                // Reads a "ComparisonFlags" wrapper element into the existing list. EmitValueList
                // writes the same wrapper with "ComparisonFlag" items, so the names used in the
                // two places must stay in step.
                ParseValueList(child, ComparisonFlags);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Passes the getter's value, so when Name is set and no explicit name was given, the
            // derived name is handed over instead of null; for Name "Order Total" that is
            // "OrderTotal".
            EmitAttribute(builder, "ScriptColumnName", ScriptColumnName, null);
            EmitAttribute(builder, "SortKeyPosition", SortKeyPosition, default(int));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // The emit call stays on the left of || so it runs even when the base has already
            // written children.
            hasChildren = EmitValueList(builder, indentCount, "ComparisonFlags", "ComparisonFlag", ComparisonFlags) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            return ComparisonFlags.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // This type adds no child nodes of its own here, so the base list is returned
            // unchanged.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstComponentScriptProjectOutputBufferColumnNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstComponentScriptProjectOutputBufferColumnNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Copies through the getter, so a name derived from the source's Name is handed to the
            // target's setter as an explicit value rather than left unset.
            result.ScriptColumnName = ScriptColumnName;
            result.SortKeyPosition = SortKeyPosition;
            // Clearing first leaves the target with exactly the source's flags in the same order,
            // not its old flags plus these, while the target keeps its own list instance.
            result.ComparisonFlags.Clear();
            result.ComparisonFlags.AddRange(ComparisonFlags);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast: a node of another type throws InvalidCastException after the base
            // merge has already run.
            var node = (AstComponentScriptProjectOutputBufferColumnNode)frameworkItem;
            ScriptColumnName = node.ScriptColumnName;
            SortKeyPosition = node.SortKeyPosition;
            // The flags are replaced, not combined, so flags present only on this node are
            // dropped.
            ComparisonFlags.Clear();
            ComparisonFlags.AddRange(node.ComparisonFlags);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "ScriptColumnName", ScriptColumnName);
            EmitAttributeXml(propertyName, "SortKeyPosition", SortKeyPosition);
            EmitValueListXml(propertyName, "ComparisonFlags", "ComparisonFlag", ComparisonFlags);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "ScriptColumnName":
                    return ScriptColumnName;
                case "SortKeyPosition":
                    return SortKeyPosition;
                case "ComparisonFlags":
                    return ComparisonFlags;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ScriptColumnName", ScriptColumnName, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SortKeyPosition", SortKeyPosition, default(int));
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "ComparisonFlags", ComparisonFlags);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstComponentScriptProjectOutputBufferColumnNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // SequenceEqual is order-sensitive, so the same flags listed in a different order make
            // two columns unequal. Both sides use the ScriptColumnName getter, so on this property
            // a column named "A B" with no explicit script name matches one whose script name was
            // set to "AB".
            return Equals(ScriptColumnName, node.ScriptColumnName)
                && Equals(SortKeyPosition, node.SortKeyPosition)
                && System.Linq.Enumerable.SequenceEqual(ComparisonFlags, node.ComparisonFlags);
        }
    }
}
