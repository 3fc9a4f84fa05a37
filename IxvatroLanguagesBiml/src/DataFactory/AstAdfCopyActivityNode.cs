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
    public partial class AstAdfCopyActivityNode : AstAdfActivityBaseNode
    {
        private AstAdfDatasetSourceBaseNode _source;
        private int _sourceSetCount;
        private AstAdfDatasetSinkBaseNode _sink;
        private int _sinkSetCount;

        public AstAdfCopyActivityNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("MagnetoSource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstAdfMagnetoSourceNode))]
        public AstAdfDatasetSourceBaseNode Source
        {
            get { return _source; }
            set { SetChild(ref _source, value, "Source", ref _sourceSetCount); }
        }

        public AstAdfDatasetSinkBaseNode Sink
        {
            get { return _sink; }
            set { SetChild(ref _sink, value, "Sink", ref _sinkSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfCopyActivityNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Copy";
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "MagnetoSource", context))
            {
                Source = ParseSingleton<AstAdfDatasetSourceBaseNode>(child, "Source", context, elementName => elementName == "MagnetoSource" ? new AstAdfMagnetoSourceNode(this) : null);
                return;
            }

            if (false)
            {
                Sink = ParseSingleton<AstAdfDatasetSinkBaseNode>(child, "Sink", context, elementName => null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitChild(builder, indentCount, Source) || hasChildren;
            hasChildren = EmitChild(builder, indentCount, Sink) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            return Source != null || Sink != null || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (Source != null)
            {
                list.Add(Source);
            }
            if (Sink != null)
            {
                list.Add(Sink);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            if (Source == null)
            {
                ReportRequired(validationReporter, "Source");
            }
            if (Sink == null)
            {
                ReportRequired(validationReporter, "Sink");
            }
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAdfCopyActivityNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ChildStructureEquals(Source, node.Source)
                && ChildStructureEquals(Sink, node.Sink);
        }
    }
}
