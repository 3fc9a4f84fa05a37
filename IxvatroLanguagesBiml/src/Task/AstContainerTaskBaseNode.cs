using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.FileFormat;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Task
{
    public abstract partial class AstContainerTaskBaseNode : AstTaskNode
    {
        private VulcanCollection<AstTaskNode> _tasks;

        protected AstContainerTaskBaseNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _tasks = CreateCollection<AstTaskNode>("Tasks");
        }

        [AstXNameBinding("Package", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPackageNode))]
        [AstXNameBinding("Container", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstContainerTaskNode))]
        [AstXNameBinding("ExecuteSQL", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstExecuteSqlTaskNode))]
        [AstXNameBinding("Dataflow", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDataflowTaskNode))]
        public VulcanCollection<AstTaskNode> Tasks
        {
            get { return _tasks; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstContainerTaskBaseNode"; }
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Tasks", context))
            {
                ParseCollection(child, Tasks, context, CreateAstTaskNodeItem);
                return;
            }

            base.ParseChild(child, context);
        }

        private AstTaskNode CreateAstTaskNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "Package":
                    return new AstPackageNode(this);
                case "Container":
                    return new AstContainerTaskNode(this);
                case "ExecuteSQL":
                    return new AstExecuteSqlTaskNode(this);
                case "Dataflow":
                    return new AstDataflowTaskNode(this);
                default:
                    return null;
            }
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitCollection(builder, indentCount, "Tasks", Tasks) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            return Tasks.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            foreach (AstTaskNode item in Tasks)
            {
                list.Add(item);
            }
            return list;
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstContainerTaskBaseNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return CollectionStructureEquals(Tasks, node.Tasks);
        }
    }
}
