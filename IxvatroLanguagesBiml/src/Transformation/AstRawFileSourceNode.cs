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
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Languages.Biml.Dimension;
using Ixvatro.Languages.Biml.Fact;
using Ixvatro.Languages.Biml.FileFormat;
using Ixvatro.Languages.Biml.Metadata;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Transformation
{
    public partial class AstRawFileSourceNode : AstSourceTransformationNode
    {
        private AstDataflowOutputPathNode _outputPath;
        private int _outputPathSetCount;
        private AstFlatFileFormatNode _rawFileFormat;
        private int _rawFileFormatSetCount;
        private string _source;
        private int _sourceSetCount;

        public AstRawFileSourceNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            OutputPath = new AstDataflowOutputPathNode(this) { Name = "Output" };
        }

        [AstXNameBinding("OutputPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode OutputPath
        {
            get { return _outputPath; }
            set { SetChild(ref _outputPath, value, "OutputPath", ref _outputPathSetCount); }
        }

        [AstXNameBinding("RawFileFormatName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstFlatFileFormatNode RawFileFormat
        {
            get { return _rawFileFormat; }
            set
            {
                SetReference(ref _rawFileFormat, value, "RawFileFormat", ref _rawFileFormatSetCount);
                OnRawFileFormatChanged();
            }
        }

        partial void OnRawFileFormatChanged();

        [AstXNameBinding("Source", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Source
        {
            get { return _source; }
            set { SetValue(ref _source, value, "Source", ref _sourceSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstRawFileSourceNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "RawFileSource";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "RawFileFormatName")
            {
                AddUnboundReference("RawFileFormat", attribute, context);
                return;
            }

            if (attribute.Name == "Source")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    Source = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Source");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            list.Add(OutputPath);
            return list;
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "RawFileFormat")
            {
                AstFlatFileFormatNode referenceValue = LookupReference<AstFlatFileFormatNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    RawFileFormat = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "RawFileFormat")
            {
                RawFileFormat = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "RawFileFormatName", RawFileFormat);
            EmitAttribute(builder, "Source", Source, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstRawFileSourceNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ChildStructureEquals(OutputPath, node.OutputPath)
                && ReferenceStructureEquals(RawFileFormat, node.RawFileFormat)
                && Equals(Source, node.Source);
        }
    }
}
