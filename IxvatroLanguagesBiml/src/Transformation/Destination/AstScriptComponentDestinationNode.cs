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
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;

namespace Ixvatro.Languages.Biml.Transformation.Destination
{
    public partial class AstScriptComponentDestinationNode : AstSingleInTransformationNode
    {
        private string _materializedScriptProject;
        private int _materializedScriptProjectSetCount;
        private string _projectCoreName;
        private int _projectCoreNameSetCount;
        private bool _readOnlyVariables;
        private int _readOnlyVariablesSetCount;
        private bool _readWriteVariables;
        private int _readWriteVariablesSetCount;

        public AstScriptComponentDestinationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("MaterializedScriptProject", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string MaterializedScriptProject
        {
            get { return _materializedScriptProject; }
            set { SetValue(ref _materializedScriptProject, value, "MaterializedScriptProject", ref _materializedScriptProjectSetCount); }
        }

        [AstXNameBinding("ProjectCoreName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ProjectCoreName
        {
            get { return _projectCoreName; }
            set { SetValue(ref _projectCoreName, value, "ProjectCoreName", ref _projectCoreNameSetCount); }
        }

        [AstXNameBinding("ReadOnlyVariables", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool ReadOnlyVariables
        {
            get { return _readOnlyVariables; }
            set { SetValue(ref _readOnlyVariables, value, "ReadOnlyVariables", ref _readOnlyVariablesSetCount); }
        }

        [AstXNameBinding("ReadWriteVariables", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool ReadWriteVariables
        {
            get { return _readWriteVariables; }
            set { SetValue(ref _readWriteVariables, value, "ReadWriteVariables", ref _readWriteVariablesSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstScriptComponentDestinationNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "ScriptComponentDestination";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "MaterializedScriptProject")
            {
                ParseAttributeValue<string>(attribute, "MaterializedScriptProject", value => MaterializedScriptProject = value);
                return;
            }

            if (attribute.Name == "ProjectCoreName")
            {
                ParseAttributeValue<string>(attribute, "ProjectCoreName", value => ProjectCoreName = value);
                return;
            }

            if (attribute.Name == "ReadOnlyVariables")
            {
                ParseAttributeValue<bool>(attribute, "ReadOnlyVariables", value => ReadOnlyVariables = value);
                return;
            }

            if (attribute.Name == "ReadWriteVariables")
            {
                ParseAttributeValue<bool>(attribute, "ReadWriteVariables", value => ReadWriteVariables = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "MaterializedScriptProject", MaterializedScriptProject, null);
            EmitAttribute(builder, "ProjectCoreName", ProjectCoreName, null);
            EmitAttribute(builder, "ReadOnlyVariables", ReadOnlyVariables, default(bool));
            EmitAttribute(builder, "ReadWriteVariables", ReadWriteVariables, default(bool));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstScriptComponentDestinationNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstScriptComponentDestinationNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.MaterializedScriptProject = MaterializedScriptProject;
            result.ProjectCoreName = ProjectCoreName;
            result.ReadOnlyVariables = ReadOnlyVariables;
            result.ReadWriteVariables = ReadWriteVariables;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "MaterializedScriptProject":
                    return MaterializedScriptProject;
                case "ProjectCoreName":
                    return ProjectCoreName;
                case "ReadOnlyVariables":
                    return ReadOnlyVariables;
                case "ReadWriteVariables":
                    return ReadWriteVariables;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "MaterializedScriptProject", MaterializedScriptProject, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ProjectCoreName", ProjectCoreName, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ReadOnlyVariables", ReadOnlyVariables, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ReadWriteVariables", ReadWriteVariables, default(bool));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstScriptComponentDestinationNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(MaterializedScriptProject, node.MaterializedScriptProject)
                && Equals(ProjectCoreName, node.ProjectCoreName)
                && Equals(ReadOnlyVariables, node.ReadOnlyVariables)
                && Equals(ReadWriteVariables, node.ReadWriteVariables);
        }
    }
}
