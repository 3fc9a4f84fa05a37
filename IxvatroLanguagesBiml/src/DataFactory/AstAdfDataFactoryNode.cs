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
using Ixvatro.Languages.Biml.AstExtensions;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Cube;
using Ixvatro.Languages.Biml.Dimension;
using Ixvatro.Languages.Biml.Fact;
using Ixvatro.Languages.Biml.FileFormat;
using Ixvatro.Languages.Biml.Layout;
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

namespace Ixvatro.Languages.Biml.DataFactory
{
    public partial class AstAdfDataFactoryNode : AstNamedNode
    {
        private VulcanCollection<AstAdfLinkedServiceBaseNode> _linkedServices;
        private VulcanCollection<AstAdfDatasetBaseNode> _datasets;
        private VulcanCollection<AstAdfMappingDataflowNode> _dataflows;
        private VulcanCollection<AstAdfPipelineNode> _pipelines;

        public AstAdfDataFactoryNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _linkedServices = CreateCollection<AstAdfLinkedServiceBaseNode>("LinkedServices");
            _datasets = CreateCollection<AstAdfDatasetBaseNode>("Datasets");
            _dataflows = CreateCollection<AstAdfMappingDataflowNode>("Dataflows");
            _pipelines = CreateCollection<AstAdfPipelineNode>("Pipelines");
        }

        [AstXNameBinding("SnowflakeLegacy", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdfSnowflakeLegacyLinkedServiceNode))]
        [AstXNameBinding("Magneto", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdfMagnetoLinkedServiceNode))]
        public VulcanCollection<AstAdfLinkedServiceBaseNode> LinkedServices
        {
            get { return _linkedServices; }
        }

        [AstXNameBinding("MagnetoDataset", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstAdfDatasetBaseNode> Datasets
        {
            get { return _datasets; }
        }

        [AstXNameBinding("MappingDataflow", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstAdfMappingDataflowNode> Dataflows
        {
            get { return _dataflows; }
        }

        [AstXNameBinding("Pipeline", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstAdfPipelineNode> Pipelines
        {
            get { return _pipelines; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfDataFactoryNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "DataFactory";
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "LinkedServices", context))
            {
                ParseCollection<AstAdfLinkedServiceBaseNode>(child, LinkedServices, context, CreateAstAdfLinkedServiceBaseNodeItem);
                return;
            }

            if (IsElement(child, "Datasets", context))
            {
                ParseCollection<AstAdfDatasetBaseNode>(child, Datasets, context, elementName => elementName == "MagnetoDataset" ? new AstAdfMagnetoDatasetNode(this) : null);
                return;
            }

            if (IsElement(child, "Dataflows", context))
            {
                ParseCollection<AstAdfMappingDataflowNode>(child, Dataflows, context, elementName => elementName == "MappingDataflow" ? new AstAdfMappingDataflowNode(this) : null);
                return;
            }

            if (IsElement(child, "Pipelines", context))
            {
                ParseCollection<AstAdfPipelineNode>(child, Pipelines, context, elementName => elementName == "Pipeline" ? new AstAdfPipelineNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        private AstAdfLinkedServiceBaseNode CreateAstAdfLinkedServiceBaseNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "SnowflakeLegacy":
                    return new AstAdfSnowflakeLegacyLinkedServiceNode(this);
                case "Magneto":
                    return new AstAdfMagnetoLinkedServiceNode(this);
                default:
                    return null;
            }
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitCollection(builder, indentCount, "LinkedServices", LinkedServices) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Datasets", Datasets) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Dataflows", Dataflows) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Pipelines", Pipelines) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            return LinkedServices.Count > 0 || Datasets.Count > 0 || Dataflows.Count > 0 || Pipelines.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_linkedServices != null)
            {
                foreach (AstAdfLinkedServiceBaseNode item in _linkedServices)
                {
                    list.Add(item);
                }
            }
            if (_datasets != null)
            {
                foreach (AstAdfDatasetBaseNode item in _datasets)
                {
                    list.Add(item);
                }
            }
            if (_dataflows != null)
            {
                foreach (AstAdfMappingDataflowNode item in _dataflows)
                {
                    list.Add(item);
                }
            }
            if (_pipelines != null)
            {
                foreach (AstAdfPipelineNode item in _pipelines)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAdfDataFactoryNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return CollectionStructureEquals(LinkedServices, node.LinkedServices)
                && CollectionStructureEquals(Datasets, node.Datasets)
                && CollectionStructureEquals(Dataflows, node.Dataflows)
                && CollectionStructureEquals(Pipelines, node.Pipelines);
        }
    }
}
