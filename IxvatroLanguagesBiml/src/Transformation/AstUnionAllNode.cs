/*
 * Represents a union-all dataflow step as a tree node that owns one output path and a collection
 * of input paths, and carries those children through markup parsing and writing, copying, merging,
 * property lookup, JSON output and structural comparison. Every override handles the base data
 * first and then this node's children. Copying happens in two steps: DuplicateHusk makes an empty
 * node with the same XML mapping names, then DuplicateInto fills it.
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
    public partial class AstUnionAllNode : AstTransformationNode
    {
        /// <summary>
        /// The constructor sets this to a path named Output. _outputPathSetCount is passed by
        /// reference to SetChild on every assignment through the OutputPath property.
        /// </summary>
        private AstDataflowOutputPathNode _outputPath;
        private int _outputPathSetCount;
        /// <summary>
        /// Created once in the constructor. InputPaths has no setter, so callers change the
        /// collection's items but never replace the collection itself.
        /// </summary>
        private VulcanCollection<AstDataflowInputPathNode> _inputPaths;

        public AstUnionAllNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _inputPaths = CreateCollection<AstDataflowInputPathNode>("InputPaths");
            // Assigned through the property rather than the field, so this default path goes
            // through SetChild like any later assignment.
            OutputPath = new AstDataflowOutputPathNode(this) { Name = "Output" };
        }

        [AstXNameBinding("OutputPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode OutputPath
        {
            get { return _outputPath; }
            set { SetChild(ref _outputPath, value, "OutputPath", ref _outputPathSetCount); }
        }

        [AstXNameBinding("InputPath", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstDataflowInputPathNode> InputPaths
        {
            get { return _inputPaths; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstUnionAllNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "UnionAll";
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "InputPaths", context))
            {
                // Inside the wrapper, elements named InputPath become new input paths owned by
                // this node, and any other element name gets null from the factory.
                ParseCollection<AstDataflowInputPathNode>(child, InputPaths, context, elementName => elementName == "InputPath" ? new AstDataflowInputPathNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection sits before the || so it always runs. If the operands were reversed,
            // a base that had already written children would short-circuit and the input paths
            // would be skipped.
            hasChildren = EmitCollection(builder, indentCount, "InputPaths", InputPaths) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // A single input path is enough to return true without asking the base.
            return InputPaths.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // The list starts with the base nodes, then each input path in collection order, then
            // the output path, skipping whichever is null.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_inputPaths != null)
            {
                foreach (AstDataflowInputPathNode item in _inputPaths)
                {
                    list.Add(item);
                }
            }
            if (_outputPath != null)
            {
                list.Add(_outputPath);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Copies only the XML mapping names. The new node still gets its own empty collection
            // and default Output path, which DuplicateInto then fills.
            return new AstUnionAllNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a target of the wrong type has already
            // received the base data when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstUnionAllNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Replaces the husk's default Output path with a copy of this node's path. The same
            // duplicateMapping is passed to every child copy.
            result.OutputPath = DuplicateChild(OutputPath, duplicateMapping);
            DuplicateCollection(InputPaths, result.InputPaths, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a hard cast, so a source of another type throws InvalidCastException after
            // the base merge has already run.
            var node = (AstUnionAllNode)frameworkItem;
            OutputPath = MergeChild(OutputPath, node.OutputPath, unboundReferences, mergeBoundXObjects);
            MergeCollection(InputPaths, node.InputPaths, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "OutputPath":
                    return OutputPath;
                case "InputPaths":
                    return InputPaths;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // InputPaths is appended after all base properties, with the include flags forwarded
            // unchanged.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "InputPaths", InputPaths);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstUnionAllNode;
            // Null, or an object of another type, compares unequal before the base comparison is
            // ever called.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ChildStructureEquals(OutputPath, node.OutputPath)
                && CollectionStructureEquals(InputPaths, node.InputPaths);
        }
    }
}
