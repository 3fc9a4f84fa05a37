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
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Transformation
{
    public partial class AstDataflowInputPathNode : AstNode
    {
        private AstDataflowOutputPathNode _outputPath;
        private int _outputPathSetCount;

        public AstDataflowInputPathNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("OutputPathName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstDataflowOutputPathNode OutputPath
        {
            get { return _outputPath; }
            set
            {
                SetReference(ref _outputPath, value, "OutputPath", ref _outputPathSetCount);
                OnOutputPathChanged();
            }
        }

        partial void OnOutputPathChanged();

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstDataflowInputPathNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "InputPath";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "OutputPathName")
            {
                AddUnboundReference("OutputPath", attribute, context);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "OutputPath")
            {
                AstDataflowOutputPathNode referenceValue = LookupReference<AstDataflowOutputPathNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    OutputPath = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "OutputPath")
            {
                OutputPath = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "OutputPathName", OutputPath);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            if (OutputPath == null)
            {
                ReportRequired(validationReporter, "OutputPath");
            }
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstDataflowInputPathNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ReferenceStructureEquals(OutputPath, node.OutputPath);
        }
    }
}
