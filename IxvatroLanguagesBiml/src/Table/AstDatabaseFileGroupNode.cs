/*
 * Models a named file group with an IsDefault flag and a collection of database file nodes. The
 * collection is created once in the constructor and exposed without a setter, so parsing,
 * duplication and merging all fill that same instance. Parsing reads IsDefault as an attribute and
 * reads the files from a Files wrapper element, whose File children become AstDatabaseFileNode
 * items parented to this group. Duplication, merging, JSON output and comparison run the base
 * class first and then handle the flag before the collection. DefinedAstNodes appends the files to
 * the base list.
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
    public partial class AstDatabaseFileGroupNode : AstNamedNode
    {
        /// <summary>
        /// False until set, matching the default(bool) passed to the Biml and JSON writers.
        /// </summary>
        private bool _isDefault;
        private int _isDefaultSetCount;
        /// <summary>
        /// Assigned once in the constructor and never replaced, because the property has no setter.
        /// </summary>
        private VulcanCollection<AstDatabaseFileNode> _files;

        public AstDatabaseFileGroupNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The collection is created with the name "Files", the same name used for it in
            // parsing, emission and lookup below.
            _files = CreateCollection<AstDatabaseFileNode>("Files");
        }

        [AstXNameBinding("IsDefault", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsDefault
        {
            get { return _isDefault; }
            set { SetValue(ref _isDefault, value, "IsDefault", ref _isDefaultSetCount); }
        }

        /// <summary>
        /// Each item appears as a File child element; ParseChild expects these inside a Files
        /// wrapper element.
        /// </summary>
        [AstXNameBinding("File", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstDatabaseFileNode> Files
        {
            get { return _files; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstDatabaseFileGroupNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "FileGroup";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "IsDefault")
            {
                ParseAttributeValue<bool>(attribute, "IsDefault", value => IsDefault = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Only a child named "Files" is handled here. Each File element inside it becomes a new
        /// AstDatabaseFileNode parented to this group, while the factory returns null for any other
        /// element name. Any other child goes to the base class.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Files", context))
            {
                ParseCollection<AstDatabaseFileNode>(child, Files, context, elementName => elementName == "File" ? new AstDatabaseFileNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "IsDefault", IsDefault, default(bool));
        }

        /// <summary>
        /// EmitCollection sits before the || so it runs even when the base has already reported
        /// children; with hasChildren first, short-circuiting would skip writing the files. For
        /// example, if the base returns true and two files exist, both are still emitted and the
        /// result is true.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitCollection(builder, indentCount, "Files", Files) || hasChildren;
            return hasChildren;
        }

        /// <summary>
        /// One or more files is enough to return true without asking the base class.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return Files.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Appends each file, in collection order, after the nodes the base class returns. The null
        /// check guards the field even though the constructor always sets it.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_files != null)
            {
                foreach (AstDatabaseFileNode item in _files)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Copies only the XmlMapping names, so the new node starts with IsDefault false and an
        /// empty Files collection.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstDatabaseFileGroupNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        /// <summary>
        /// The base copy happens before the type check. The flag is assigned directly, while the
        /// files are passed to DuplicateCollection together with duplicateMapping.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstDatabaseFileGroupNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.IsDefault = IsDefault;
            DuplicateCollection(Files, result.Files, duplicateMapping);
        }

        /// <summary>
        /// Uses a direct cast, so another node type raises InvalidCastException. The flag is
        /// overwritten, and the files go through MergeCollection along with unboundReferences and
        /// mergeBoundXObjects.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstDatabaseFileGroupNode)frameworkItem;
            IsDefault = node.IsDefault;
            MergeCollection(Files, node.Files, unboundReferences, mergeBoundXObjects);
        }

        /// <summary>
        /// Only IsDefault is emitted here; this override does not handle Files.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "IsDefault", IsDefault);
        }

        /// <summary>
        /// Returns the live Files collection itself, not a separate list.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "IsDefault":
                    return IsDefault;
                case "Files":
                    return Files;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// The flag uses false as its default, and the files go through AppendJsonCollection, which
        /// also receives includeEmptyCollections.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsDefault", IsDefault, default(bool));
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Files", Files);
        }

        /// <summary>
        /// Requires a matching base state and flag, then compares the files through
        /// CollectionStructureEquals.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstDatabaseFileGroupNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(IsDefault, node.IsDefault)
                && CollectionStructureEquals(Files, node.Files);
        }
    }
}
