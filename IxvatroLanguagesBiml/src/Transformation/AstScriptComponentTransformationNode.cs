/*
 * Models a script component transformation in the Biml AST. It is a single-input dataflow step
 * that points at a materialized script project, carries a project core name, and lists read-only
 * and read-write variables. Parsing, reference binding, output, duplication, merging, validation
 * and comparison follow the same layout as the script component source, on top of
 * AstSingleInTransformationNode. The project reference drives two derived values through the
 * OutputPaths partial. Every assignment calls OnMaterializedScriptProjectChanged, which calls
 * NameDefaultInputPath and rebuilds OutputPaths from the project's output buffers.
 * ImplicitInputName returns the project's input buffer name when there is one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Languages.Biml;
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
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Transformation
{
    public partial class AstScriptComponentTransformationNode : AstSingleInTransformationNode
    {
        /// <summary>
        /// Null until BindReference finds the project in the symbol table or a caller sets it.
        /// While null, ImplicitInputName falls back to the base name.
        /// </summary>
        private AstComponentScriptProjectNode _materializedScriptProject;
        private int _materializedScriptProjectSetCount;
        /// <summary>
        /// Per-instance default from a fresh Guid in "N" form, giving "SC_" plus 32 hex digits.
        /// Parsed, merged or duplicated values replace it.
        /// </summary>
        private string _projectCoreName = "SC_" + Guid.NewGuid().ToString("N");
        private int _projectCoreNameSetCount;
        private VulcanCollection<AstVariableResourceNode> _readOnlyVariables;
        private VulcanCollection<AstVariableResourceNode> _readWriteVariables;

        /// <summary>
        /// The variable lists are built here and never reassigned, so the code below reads them
        /// without null checks except in DefinedAstNodes.
        /// </summary>
        public AstScriptComponentTransformationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _readOnlyVariables = CreateCollection<AstVariableResourceNode>("ReadOnlyVariables");
            _readWriteVariables = CreateCollection<AstVariableResourceNode>("ReadWriteVariables");
        }

        [AstXNameBinding("MaterializedScriptProjectName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstComponentScriptProjectNode MaterializedScriptProject
        {
            get { return _materializedScriptProject; }
            set
            {
                // The reference is stored before the hook runs, because NameDefaultInputPath and
                // the output-path rebuild both read MaterializedScriptProject.
                SetReference(ref _materializedScriptProject, value, "MaterializedScriptProject", ref _materializedScriptProjectSetCount);
                // Called on every set, even with an unchanged or null project. OutputPaths is
                // cleared and refilled with new nodes, and NameDefaultInputPath runs again.
                OnMaterializedScriptProjectChanged();
            }
        }

        /// <summary>
        /// The body lives in the OutputPaths partial; without one, the language drops the calls.
        /// </summary>
        partial void OnMaterializedScriptProjectChanged();

        [AstXNameBinding("ProjectCoreName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ProjectCoreName
        {
            get { return _projectCoreName; }
            set { SetValue(ref _projectCoreName, value, "ProjectCoreName", ref _projectCoreNameSetCount); }
        }

        [AstXNameBinding("VariableInput", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstVariableResourceNode> ReadOnlyVariables
        {
            get { return _readOnlyVariables; }
        }

        /// <summary>
        /// Shares the VariableInput element name with ReadOnlyVariables. The enclosing element
        /// matched in ParseChild decides which list a variable joins.
        /// </summary>
        [AstXNameBinding("VariableInput", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstVariableResourceNode> ReadWriteVariables
        {
            get { return _readWriteVariables; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstScriptComponentTransformationNode"; }
        }

        /// <summary>
        /// Element name used for this node in Biml, distinct from FriendlyTypeNameStatic.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "ScriptComponentTransformation";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "MaterializedScriptProjectName")
            {
                // Stores the name for deferred binding. The project, and with it the output paths
                // and the project-based implicit input name, stays unset until BindReference
                // succeeds.
                AddUnboundReference("MaterializedScriptProject", attribute, context);
                return;
            }

            if (attribute.Name == "ProjectCoreName")
            {
                ParseAttributeValue<string>(attribute, "ProjectCoreName", value => ProjectCoreName = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "ReadOnlyVariables", context))
            {
                // Elements other than VariableInput get null from the factory; ParseCollection
                // handles that case.
                ParseCollection<AstVariableResourceNode>(child, ReadOnlyVariables, context, elementName => elementName == "VariableInput" ? new AstVariableResourceNode(this) : null);
                return;
            }

            if (IsElement(child, "ReadWriteVariables", context))
            {
                ParseCollection<AstVariableResourceNode>(child, ReadWriteVariables, context, elementName => elementName == "VariableInput" ? new AstVariableResourceNode(this) : null);
                return;
            }

            // Other children, including InputPath, go to the base classes.
            base.ParseChild(child, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "MaterializedScriptProject")
            {
                // When the name isn't found, the method doesn't return false. It passes the
                // request on to the base class.
                AstComponentScriptProjectNode referenceValue = LookupReference<AstComponentScriptProjectNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    MaterializedScriptProject = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "MaterializedScriptProject")
            {
                // Clearing through the setter empties OutputPaths and reruns NameDefaultInputPath.
                // The base class still gets the call afterwards.
                MaterializedScriptProject = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Written after the base attributes, with the reference under its markup name
            // MaterializedScriptProjectName.
            EmitReferenceAttribute(builder, "MaterializedScriptProjectName", MaterializedScriptProject);
            EmitAttribute(builder, "ProjectCoreName", ProjectCoreName, null);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection sits on the left of || so it always runs. hasChildren only records
            // whether anything was written, including the InputPath emitted by the base.
            hasChildren = EmitCollection(builder, indentCount, "ReadOnlyVariables", ReadOnlyVariables) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "ReadWriteVariables", ReadWriteVariables) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // True when either variable list has entries or the base reports children, such as an
            // explicitly set InputPath.
            return ReadOnlyVariables.Count > 0 || ReadWriteVariables.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Base nodes come first; for this class they include InputPath, even an implicit one.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_readOnlyVariables != null)
            {
                foreach (AstVariableResourceNode item in _readOnlyVariables)
                {
                    list.Add(item);
                }
            }
            if (_readWriteVariables != null)
            {
                foreach (AstVariableResourceNode item in _readWriteVariables)
                {
                    list.Add(item);
                }
            }
            // Field access avoids creating the lazy OutputPaths collection just to enumerate it.
            if (_outputPaths != null)
            {
                foreach (AstDataflowOutputPathNode item in _outputPaths)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // A missing project is reported as required; the variables and ProjectCoreName have no
            // checks here.
            if (MaterializedScriptProject == null)
            {
                ReportRequired(validationReporter, "MaterializedScriptProject");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the XML mapping names carry over; DuplicateInto copies everything else.
            return new AstScriptComponentTransformationNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstScriptComponentTransformationNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Assigning the mapped project fires the hook on the copy, so its output paths and
            // default input name are rebuilt, not copied.
            result.MaterializedScriptProject = DuplicateReference(MaterializedScriptProject, duplicateMapping);
            // The copy gets this node's core name, replacing the Guid-based default it was created
            // with.
            result.ProjectCoreName = ProjectCoreName;
            DuplicateCollection(ReadOnlyVariables, result.ReadOnlyVariables, duplicateMapping);
            DuplicateCollection(ReadWriteVariables, result.ReadWriteVariables, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // Cast without a check, so a different node type throws InvalidCastException.
            var node = (AstScriptComponentTransformationNode)frameworkItem;
            // Triggers the same hook as any other assignment, so the output paths follow the
            // merged project.
            MaterializedScriptProject = node.MaterializedScriptProject;
            ProjectCoreName = node.ProjectCoreName;
            MergeCollection(ReadOnlyVariables, node.ReadOnlyVariables, unboundReferences, mergeBoundXObjects);
            MergeCollection(ReadWriteVariables, node.ReadWriteVariables, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Only MaterializedScriptProject and ProjectCoreName are handled here; the variable
            // lists have no XML helper in this method.
            EmitReferenceXml(propertyName, "MaterializedScriptProject", "MaterializedScriptProjectName", MaterializedScriptProject);
            EmitAttributeXml(propertyName, "ProjectCoreName", ProjectCoreName);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                // Neither OutputPaths nor InputPath has a case here; AstSingleInTransformationNode
                // answers InputPath.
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
            // The reference and value come first, then the two variable lists. All of them follow
            // what the base classes wrote, including InputPath.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "MaterializedScriptProject", MaterializedScriptProject);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ProjectCoreName", ProjectCoreName, null);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "ReadOnlyVariables", ReadOnlyVariables);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "ReadWriteVariables", ReadWriteVariables);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstScriptComponentTransformationNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // ProjectCoreName is compared by value, so nodes with separately generated defaults
            // differ. OutputPaths is left out of the comparison.
            return ReferenceStructureEquals(MaterializedScriptProject, node.MaterializedScriptProject)
                && Equals(ProjectCoreName, node.ProjectCoreName)
                && CollectionStructureEquals(ReadOnlyVariables, node.ReadOnlyVariables)
                && CollectionStructureEquals(ReadWriteVariables, node.ReadWriteVariables);
        }
    }
}
