/*
 * Represents a conditional split as a transformation node with one collection of conditional
 * output paths plus two single output paths, a default path and an error path. The constructor
 * fills both single paths, so a new node already has outputs named "Default" and "Error". Parsing
 * and Biml child output here handle only the conditional-path collection and pass everything else
 * to the base class. DefinedAstNodes, StructureEquals and MergeFrom each cover all three members.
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
    /// The Conditional Split component: each row goes to the first output whose condition holds,
    /// or to the default output when none does.
    /// </summary>
    public partial class AstConditionalSplitNode : AstSingleInTransformationNode
    {
        /// <summary>
        /// Each of the two single paths has a set-count field that is handed to SetChild, the same
        /// pairing that scalar settings use with SetValue.
        /// </summary>
        private AstDataflowOutputPathNode _defaultOutputPath;
        private int _defaultOutputPathSetCount;
        private AstDataflowOutputPathNode _errorPath;
        private int _errorPathSetCount;
        private VulcanCollection<AstConditionalSplitOutputPathNode> _outputPaths;

        public AstConditionalSplitNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _outputPaths = CreateCollection<AstConditionalSplitOutputPathNode>("OutputPaths");
            // Both single paths are assigned through their setters and parented to this node, so
            // every new split starts with outputs named "Default" and "Error" instead of null.
            DefaultOutputPath = new AstDataflowOutputPathNode(this) { Name = "Default" };
            ErrorPath = new AstDataflowOutputPathNode(this) { Name = "Error" };
        }

        [AstXNameBinding("DefaultOutputPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode DefaultOutputPath
        {
            get { return _defaultOutputPath; }
            set { SetChild(ref _defaultOutputPath, value, "DefaultOutputPath", ref _defaultOutputPathSetCount); }
        }

        [AstXNameBinding("ErrorPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode ErrorPath
        {
            get { return _errorPath; }
            set { SetChild(ref _errorPath, value, "ErrorPath", ref _errorPathSetCount); }
        }

        [AstXNameBinding("OutputPath", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstConditionalSplitOutputPathNode> OutputPaths
        {
            get { return _outputPaths; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstConditionalSplitNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "ConditionalSplit";
        }

        /// <summary>
        /// Only the OutputPaths container is handled here, and its inner OutputPath elements become
        /// AstConditionalSplitOutputPathNode children of this node. Any other child element goes to
        /// the base parser.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "OutputPaths", context))
            {
                ParseCollection<AstConditionalSplitOutputPathNode>(child, OutputPaths, context, elementName => elementName == "OutputPath" ? new AstConditionalSplitOutputPathNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection stays on the left of || so the collection is always written, even
            // when the base has already reported children.
            hasChildren = EmitCollection(builder, indentCount, "OutputPaths", OutputPaths) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            return OutputPaths.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_outputPaths != null)
            {
                foreach (AstConditionalSplitOutputPathNode item in _outputPaths)
                {
                    list.Add(item);
                }
            }
            // The single paths are null-checked because their public setters can replace them
            // after construction. The result lists the conditional paths first, then the default
            // path, then the error path.
            if (_defaultOutputPath != null)
            {
                list.Add(_defaultOutputPath);
            }
            if (_errorPath != null)
            {
                list.Add(_errorPath);
            }
            return list;
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstConditionalSplitNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Each single path is compared with ChildStructureEquals and the collection with
            // CollectionStructureEquals, and evaluation stops at the first mismatch.
            return ChildStructureEquals(DefaultOutputPath, node.DefaultOutputPath)
                && ChildStructureEquals(ErrorPath, node.ErrorPath)
                && CollectionStructureEquals(OutputPaths, node.OutputPaths);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstConditionalSplitNode)frameworkItem;
            // MergeChild's result is assigned back through the setter, so the merged child
            // replaces the current one through SetChild, just as an ordinary assignment would.
            DefaultOutputPath = MergeChild(DefaultOutputPath, node.DefaultOutputPath, unboundReferences, mergeBoundXObjects);
            ErrorPath = MergeChild(ErrorPath, node.ErrorPath, unboundReferences, mergeBoundXObjects);
            MergeCollection(OutputPaths, node.OutputPaths, unboundReferences, mergeBoundXObjects);
        }
    }
}
