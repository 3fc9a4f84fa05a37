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
using Ixvatro.Languages.Biml.Layout;
using Ixvatro.Languages.Biml.LogProvider;
using Ixvatro.Languages.Biml.Metadata;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Principal;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Script
{
    public partial class AstComponentScriptProjectNode : AstScriptProjectNode
    {
        private VulcanCollection<AstComponentScriptProjectOutputBufferNode> _outputBuffers;
        private ScriptProjectLanguage _scriptLanguage;
        private int _scriptLanguageSetCount;
        private int _targetFrameworkVersion;
        private int _targetFrameworkVersionSetCount;

        public AstComponentScriptProjectNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _outputBuffers = CreateCollection<AstComponentScriptProjectOutputBufferNode>("OutputBuffers");
        }

        [AstXNameBinding("ComponentScriptProjectOutputBuffer", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstComponentScriptProjectOutputBufferNode> OutputBuffers
        {
            get { return _outputBuffers; }
        }

        [AstXNameBinding("ScriptLanguage", PropertyRole.Definition, SchemaType.Attribute, false)]
        public ScriptProjectLanguage ScriptLanguage
        {
            get { return _scriptLanguage; }
            set { SetValue(ref _scriptLanguage, value, "ScriptLanguage", ref _scriptLanguageSetCount); }
        }

        [AstXNameBinding("TargetFrameworkVersion", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int TargetFrameworkVersion
        {
            get { return _targetFrameworkVersion; }
            set { SetValue(ref _targetFrameworkVersion, value, "TargetFrameworkVersion", ref _targetFrameworkVersionSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstComponentScriptProjectNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "ScriptComponentProject";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ScriptLanguage")
            {
                ParseAttributeValue<ScriptProjectLanguage>(attribute, "ScriptLanguage", value => ScriptLanguage = value);
                return;
            }

            if (attribute.Name == "TargetFrameworkVersion")
            {
                ParseAttributeValue<int>(attribute, "TargetFrameworkVersion", value => TargetFrameworkVersion = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "OutputBuffers", context))
            {
                ParseCollection<AstComponentScriptProjectOutputBufferNode>(child, OutputBuffers, context, elementName => elementName == "ComponentScriptProjectOutputBuffer" ? new AstComponentScriptProjectOutputBufferNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "ScriptLanguage", ScriptLanguage, default(ScriptProjectLanguage));
            EmitAttribute(builder, "TargetFrameworkVersion", TargetFrameworkVersion, default(int));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitCollection(builder, indentCount, "OutputBuffers", OutputBuffers) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            return OutputBuffers.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_outputBuffers != null)
            {
                foreach (AstComponentScriptProjectOutputBufferNode item in _outputBuffers)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstComponentScriptProjectNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstComponentScriptProjectNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            DuplicateCollection(OutputBuffers, result.OutputBuffers, duplicateMapping);
            result.ScriptLanguage = ScriptLanguage;
            result.TargetFrameworkVersion = TargetFrameworkVersion;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "OutputBuffers":
                    return OutputBuffers;
                case "ScriptLanguage":
                    return ScriptLanguage;
                case "TargetFrameworkVersion":
                    return TargetFrameworkVersion;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "OutputBuffers", OutputBuffers);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ScriptLanguage", ScriptLanguage, default(ScriptProjectLanguage));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TargetFrameworkVersion", TargetFrameworkVersion, default(int));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstComponentScriptProjectNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return CollectionStructureEquals(OutputBuffers, node.OutputBuffers)
                && Equals(ScriptLanguage, node.ScriptLanguage)
                && Equals(TargetFrameworkVersion, node.TargetFrameworkVersion);
        }
    }
}
