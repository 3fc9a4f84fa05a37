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
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Task
{
    public partial class AstXmlTaskNode : AstTaskNode
    {
        private string _destination;
        private int _destinationSetCount;
        private XmlTaskDiffAlgorithm _diffAlgorithm;
        private int _diffAlgorithmSetCount;
        private string _diffGramDestination;
        private int _diffGramDestinationSetCount;
        private bool _failOnDifference;
        private int _failOnDifferenceSetCount;
        private bool _failOnValidationFail;
        private int _failOnValidationFailSetCount;
        private string _mergeXPathSource;
        private int _mergeXPathSourceSetCount;
        private XmlTaskOperationType _operationType;
        private int _operationTypeSetCount;
        private bool _overwriteDestination;
        private int _overwriteDestinationSetCount;
        private bool _putResultInOneNode;
        private int _putResultInOneNodeSetCount;
        private bool _saveOperationResult;
        private int _saveOperationResultSetCount;
        private string _secondOperand;
        private int _secondOperandSetCount;
        private string _source;
        private int _sourceSetCount;
        private XmlTaskValidationType _validationType;
        private int _validationTypeSetCount;
        private XmlTaskXPathOperation _xPathOperation;
        private int _xPathOperationSetCount;

        public AstXmlTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("Destination", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Destination
        {
            get { return _destination; }
            set { SetValue(ref _destination, value, "Destination", ref _destinationSetCount); }
        }

        [AstXNameBinding("DiffAlgorithm", PropertyRole.Definition, SchemaType.Attribute, false)]
        public XmlTaskDiffAlgorithm DiffAlgorithm
        {
            get { return _diffAlgorithm; }
            set { SetValue(ref _diffAlgorithm, value, "DiffAlgorithm", ref _diffAlgorithmSetCount); }
        }

        [AstXNameBinding("DiffGramDestination", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string DiffGramDestination
        {
            get { return _diffGramDestination; }
            set { SetValue(ref _diffGramDestination, value, "DiffGramDestination", ref _diffGramDestinationSetCount); }
        }

        [AstXNameBinding("FailOnDifference", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool FailOnDifference
        {
            get { return _failOnDifference; }
            set { SetValue(ref _failOnDifference, value, "FailOnDifference", ref _failOnDifferenceSetCount); }
        }

        [AstXNameBinding("FailOnValidationFail", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool FailOnValidationFail
        {
            get { return _failOnValidationFail; }
            set { SetValue(ref _failOnValidationFail, value, "FailOnValidationFail", ref _failOnValidationFailSetCount); }
        }

        [AstXNameBinding("MergeXPathSource", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string MergeXPathSource
        {
            get { return _mergeXPathSource; }
            set { SetValue(ref _mergeXPathSource, value, "MergeXPathSource", ref _mergeXPathSourceSetCount); }
        }

        [AstXNameBinding("OperationType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public XmlTaskOperationType OperationType
        {
            get { return _operationType; }
            set { SetValue(ref _operationType, value, "OperationType", ref _operationTypeSetCount); }
        }

        [AstXNameBinding("OverwriteDestination", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool OverwriteDestination
        {
            get { return _overwriteDestination; }
            set { SetValue(ref _overwriteDestination, value, "OverwriteDestination", ref _overwriteDestinationSetCount); }
        }

        [AstXNameBinding("PutResultInOneNode", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool PutResultInOneNode
        {
            get { return _putResultInOneNode; }
            set { SetValue(ref _putResultInOneNode, value, "PutResultInOneNode", ref _putResultInOneNodeSetCount); }
        }

        [AstXNameBinding("SaveOperationResult", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool SaveOperationResult
        {
            get { return _saveOperationResult; }
            set { SetValue(ref _saveOperationResult, value, "SaveOperationResult", ref _saveOperationResultSetCount); }
        }

        [AstXNameBinding("SecondOperand", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string SecondOperand
        {
            get { return _secondOperand; }
            set { SetValue(ref _secondOperand, value, "SecondOperand", ref _secondOperandSetCount); }
        }

        [AstXNameBinding("Source", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Source
        {
            get { return _source; }
            set { SetValue(ref _source, value, "Source", ref _sourceSetCount); }
        }

        [AstXNameBinding("ValidationType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public XmlTaskValidationType ValidationType
        {
            get { return _validationType; }
            set { SetValue(ref _validationType, value, "ValidationType", ref _validationTypeSetCount); }
        }

        [AstXNameBinding("XPathOperation", PropertyRole.Definition, SchemaType.Attribute, false)]
        public XmlTaskXPathOperation XPathOperation
        {
            get { return _xPathOperation; }
            set { SetValue(ref _xPathOperation, value, "XPathOperation", ref _xPathOperationSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstXmlTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "XmlTask";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "Destination")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    Destination = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Destination");
                return;
            }

            if (attribute.Name == "DiffAlgorithm")
            {
                XmlTaskDiffAlgorithm value;
                if (TryParseValue(attribute, out value))
                {
                    DiffAlgorithm = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("DiffAlgorithm");
                return;
            }

            if (attribute.Name == "DiffGramDestination")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    DiffGramDestination = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("DiffGramDestination");
                return;
            }

            if (attribute.Name == "FailOnDifference")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    FailOnDifference = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("FailOnDifference");
                return;
            }

            if (attribute.Name == "FailOnValidationFail")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    FailOnValidationFail = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("FailOnValidationFail");
                return;
            }

            if (attribute.Name == "MergeXPathSource")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    MergeXPathSource = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("MergeXPathSource");
                return;
            }

            if (attribute.Name == "OperationType")
            {
                XmlTaskOperationType value;
                if (TryParseValue(attribute, out value))
                {
                    OperationType = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("OperationType");
                return;
            }

            if (attribute.Name == "OverwriteDestination")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    OverwriteDestination = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("OverwriteDestination");
                return;
            }

            if (attribute.Name == "PutResultInOneNode")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    PutResultInOneNode = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("PutResultInOneNode");
                return;
            }

            if (attribute.Name == "SaveOperationResult")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    SaveOperationResult = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("SaveOperationResult");
                return;
            }

            if (attribute.Name == "SecondOperand")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    SecondOperand = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("SecondOperand");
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

            if (attribute.Name == "ValidationType")
            {
                XmlTaskValidationType value;
                if (TryParseValue(attribute, out value))
                {
                    ValidationType = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("ValidationType");
                return;
            }

            if (attribute.Name == "XPathOperation")
            {
                XmlTaskXPathOperation value;
                if (TryParseValue(attribute, out value))
                {
                    XPathOperation = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("XPathOperation");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "Destination", Destination, null);
            EmitAttribute(builder, "DiffAlgorithm", DiffAlgorithm, default(XmlTaskDiffAlgorithm));
            EmitAttribute(builder, "DiffGramDestination", DiffGramDestination, null);
            EmitAttribute(builder, "FailOnDifference", FailOnDifference, default(bool));
            EmitAttribute(builder, "FailOnValidationFail", FailOnValidationFail, default(bool));
            EmitAttribute(builder, "MergeXPathSource", MergeXPathSource, null);
            EmitAttribute(builder, "OperationType", OperationType, default(XmlTaskOperationType));
            EmitAttribute(builder, "OverwriteDestination", OverwriteDestination, default(bool));
            EmitAttribute(builder, "PutResultInOneNode", PutResultInOneNode, default(bool));
            EmitAttribute(builder, "SaveOperationResult", SaveOperationResult, default(bool));
            EmitAttribute(builder, "SecondOperand", SecondOperand, null);
            EmitAttribute(builder, "Source", Source, null);
            EmitAttribute(builder, "ValidationType", ValidationType, default(XmlTaskValidationType));
            EmitAttribute(builder, "XPathOperation", XPathOperation, default(XmlTaskXPathOperation));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstXmlTaskNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(Destination, node.Destination)
                && Equals(DiffAlgorithm, node.DiffAlgorithm)
                && Equals(DiffGramDestination, node.DiffGramDestination)
                && Equals(FailOnDifference, node.FailOnDifference)
                && Equals(FailOnValidationFail, node.FailOnValidationFail)
                && Equals(MergeXPathSource, node.MergeXPathSource)
                && Equals(OperationType, node.OperationType)
                && Equals(OverwriteDestination, node.OverwriteDestination)
                && Equals(PutResultInOneNode, node.PutResultInOneNode)
                && Equals(SaveOperationResult, node.SaveOperationResult)
                && Equals(SecondOperand, node.SecondOperand)
                && Equals(Source, node.Source)
                && Equals(ValidationType, node.ValidationType)
                && Equals(XPathOperation, node.XPathOperation);
        }
    }
}
