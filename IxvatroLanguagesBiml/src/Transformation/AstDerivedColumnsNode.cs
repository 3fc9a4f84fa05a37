/*
 * Models a Derived Column data-flow transformation as a node that holds a collection of derived
 * column definitions and an Output and an Error path, both created by the constructor. Parsing
 * reads a Columns element into that collection, and Biml emission writes it back after the base
 * class's children. DefinedAstNodes, StructureEquals and MergeFrom each walk the same three parts:
 * the columns and the two paths. Each override either runs the base version first and then adds
 * this node's parts, or handles this node's own element and falls back to the base.
 */
using System.ComponentModel;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;

namespace Ixvatro.Languages.Biml.Transformation
{
    /// <summary>
    /// The Derived Column component: each column is computed from an expression over the input
    /// row, either as a new output column or replacing an input column.
    /// </summary>
    public partial class AstDerivedColumnsNode : AstSingleInTransformationNode
    {
        /// <summary>
        /// _outputPath and _errorPath are only assigned through their property setters, each of
        /// which passes its own counter by ref to SetChild along with the field.
        /// </summary>
        private AstDataflowOutputPathNode _outputPath;
        private int _outputPathSetCount;
        private AstDataflowOutputPathNode _errorPath;
        private int _errorPathSetCount;
        private VulcanCollection<AstDerivedColumnNode> _columns;

        public AstDerivedColumnsNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Columns has no setter, so this collection instance is the one that parsing, emission
            // and merging fill and read for the node's whole lifetime.
            _columns = CreateCollection<AstDerivedColumnNode>("Columns");
            // Both paths exist from construction with the fixed names Output and Error, and
            // MergeFrom merges into these instances.
            OutputPath = new AstDataflowOutputPathNode(this) { Name = "Output" };
            ErrorPath = new AstDataflowOutputPathNode(this) { Name = "Error" };
        }

        [AstXNameBinding("OutputPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode OutputPath
        {
            get { return _outputPath; }
            set { SetChild(ref _outputPath, value, "OutputPath", ref _outputPathSetCount); }
        }

        [AstXNameBinding("ErrorPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode ErrorPath
        {
            get { return _errorPath; }
            set { SetChild(ref _errorPath, value, "ErrorPath", ref _errorPathSetCount); }
        }

        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstDerivedColumnNode> Columns
        {
            get { return _columns; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstDerivedColumnsNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "DerivedColumns";
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Columns", context))
            {
                // Only a Column element inside Columns gets an AstDerivedColumnNode parented to
                // this node; for any other element name the factory returns null, and
                // ParseCollection decides what follows.
                ParseCollection<AstDerivedColumnNode>(child, Columns, context, elementName => elementName == "Column" ? new AstDerivedColumnNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection is on the left of || so that it always runs; with hasChildren first,
            // a true result from the base would skip emitting the columns.
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Returns true as soon as one column exists, without asking the base.
            return Columns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // The result lists the base nodes first, then every column in collection order, then
            // the Output path, then the Error path.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_columns != null)
            {
                foreach (AstDerivedColumnNode item in _columns)
                {
                    list.Add(item);
                }
            }
            if (_outputPath != null)
            {
                list.Add(_outputPath);
            }
            if (_errorPath != null)
            {
                list.Add(_errorPath);
            }
            return list;
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstDerivedColumnsNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Stops at the first differing part, checked in this order: output path, error path,
            // columns.
            return ChildStructureEquals(OutputPath, node.OutputPath)
                && ChildStructureEquals(ErrorPath, node.ErrorPath)
                && CollectionStructureEquals(Columns, node.Columns);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so a frameworkItem of another type throws
            // InvalidCastException after the base merge has already run.
            var node = (AstDerivedColumnsNode)frameworkItem;
            // MergeChild's result is assigned back through the setter, so the path instance may be
            // replaced by it.
            OutputPath = MergeChild(OutputPath, node.OutputPath, unboundReferences, mergeBoundXObjects);
            ErrorPath = MergeChild(ErrorPath, node.ErrorPath, unboundReferences, mergeBoundXObjects);
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
        }
    }
}
