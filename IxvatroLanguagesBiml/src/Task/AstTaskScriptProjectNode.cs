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
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Task
{
    public partial class AstTaskScriptProjectNode : AstScriptProjectNode
    {
        private string _entryPoint;
        private int _entryPointSetCount;
        private VulcanCollection<AstScriptProjectFileBaseNode> _files;
        private ScriptProjectLanguage _scriptLanguage;
        private int _scriptLanguageSetCount;
        private int _targetFrameworkVersion;
        private int _targetFrameworkVersionSetCount;
        private int _vstaMajorVersion;
        private int _vstaMajorVersionSetCount;
        private int _vstaMinorVersion;
        private int _vstaMinorVersionSetCount;

        public AstTaskScriptProjectNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _files = CreateCollection<AstScriptProjectFileBaseNode>("Files");
        }

        [AstXNameBinding("EntryPoint", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string EntryPoint
        {
            get { return _entryPoint; }
            set { SetValue(ref _entryPoint, value, "EntryPoint", ref _entryPointSetCount); }
        }

        public VulcanCollection<AstScriptProjectFileBaseNode> Files
        {
            get { return _files; }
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

        [AstXNameBinding("VstaMajorVersion", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int VstaMajorVersion
        {
            get { return _vstaMajorVersion; }
            set { SetValue(ref _vstaMajorVersion, value, "VstaMajorVersion", ref _vstaMajorVersionSetCount); }
        }

        [AstXNameBinding("VstaMinorVersion", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int VstaMinorVersion
        {
            get { return _vstaMinorVersion; }
            set { SetValue(ref _vstaMinorVersion, value, "VstaMinorVersion", ref _vstaMinorVersionSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTaskScriptProjectNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "ScriptTaskProject";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "EntryPoint")
            {
                ParseAttributeValue<string>(attribute, "EntryPoint", value => EntryPoint = value);
                return;
            }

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

            if (attribute.Name == "VstaMajorVersion")
            {
                ParseAttributeValue<int>(attribute, "VstaMajorVersion", value => VstaMajorVersion = value);
                return;
            }

            if (attribute.Name == "VstaMinorVersion")
            {
                ParseAttributeValue<int>(attribute, "VstaMinorVersion", value => VstaMinorVersion = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Files", context))
            {
                ParseCollection<AstScriptProjectFileBaseNode>(child, Files, context, elementName => null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "EntryPoint", EntryPoint, null);
            EmitAttribute(builder, "ScriptLanguage", ScriptLanguage, default(ScriptProjectLanguage));
            EmitAttribute(builder, "TargetFrameworkVersion", TargetFrameworkVersion, default(int));
            EmitAttribute(builder, "VstaMajorVersion", VstaMajorVersion, default(int));
            EmitAttribute(builder, "VstaMinorVersion", VstaMinorVersion, default(int));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitCollection(builder, indentCount, "Files", Files) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            return Files.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_files != null)
            {
                foreach (AstScriptProjectFileBaseNode item in _files)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstTaskScriptProjectNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstTaskScriptProjectNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.EntryPoint = EntryPoint;
            DuplicateCollection(Files, result.Files, duplicateMapping);
            result.ScriptLanguage = ScriptLanguage;
            result.TargetFrameworkVersion = TargetFrameworkVersion;
            result.VstaMajorVersion = VstaMajorVersion;
            result.VstaMinorVersion = VstaMinorVersion;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "EntryPoint":
                    return EntryPoint;
                case "Files":
                    return Files;
                case "ScriptLanguage":
                    return ScriptLanguage;
                case "TargetFrameworkVersion":
                    return TargetFrameworkVersion;
                case "VstaMajorVersion":
                    return VstaMajorVersion;
                case "VstaMinorVersion":
                    return VstaMinorVersion;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EntryPoint", EntryPoint, null);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Files", Files);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ScriptLanguage", ScriptLanguage, default(ScriptProjectLanguage));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TargetFrameworkVersion", TargetFrameworkVersion, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "VstaMajorVersion", VstaMajorVersion, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "VstaMinorVersion", VstaMinorVersion, default(int));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstTaskScriptProjectNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(EntryPoint, node.EntryPoint)
                && CollectionStructureEquals(Files, node.Files)
                && Equals(ScriptLanguage, node.ScriptLanguage)
                && Equals(TargetFrameworkVersion, node.TargetFrameworkVersion)
                && Equals(VstaMajorVersion, node.VstaMajorVersion)
                && Equals(VstaMinorVersion, node.VstaMinorVersion);
        }
    }
}
