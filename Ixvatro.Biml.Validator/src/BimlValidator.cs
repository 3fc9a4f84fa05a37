using System.Collections.Generic;
using System.Linq;
using Ixvatro.Biml.Validator.Validators.Annotation;
using Ixvatro.Biml.Validator.Validators.Connection;
using Ixvatro.Biml.Validator.Validators.Cube;
using Ixvatro.Biml.Validator.Validators.Dimension;
using Ixvatro.Biml.Validator.Validators.LogEvent;
using Ixvatro.Biml.Validator.Validators.Metadata;
using Ixvatro.Biml.Validator.Validators.PackageProject;
using Ixvatro.Biml.Validator.Validators.ScriptProject;
using Ixvatro.Biml.Validator.Validators.Table;
using Ixvatro.Biml.Validator.Validators.Task;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Cube;
using Ixvatro.Languages.Biml.Dimension;
using Ixvatro.Languages.Biml.Fact;
using Ixvatro.Languages.Biml.Metadata;
using Ixvatro.Languages.Biml.Principal;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;

namespace Ixvatro.Biml.Validator
{
    /// <summary>
    /// Runs the node validators over a Biml tree: every node defined under the root checks itself
    /// and is handed to the validators of its type, and the checks that span the whole tree (annotations, the cubes'
    /// database name) run once. As the program's IAstValidator it validates the tree of its
    /// AstEngine, adds the references its file manager could not bind and each file's BimlScript
    /// errors, and keeps the items found for the engine to merge.
    /// </summary>
    public class BimlValidator : IAstValidator
    {
        public BimlValidator()
        {
            ValidationItems = new ObservableHashSet<ValidationItem>();
            AllValidationItems = new HashSet<ValidationItem>();
            ValidationReporter = new ValidationReporter();
        }

        public AstEngine AstEngine { get; set; }

        public bool IsRunning { get; private set; }

        public bool IsSuspended { get; set; }

        public ObservableHashSet<ValidationItem> ValidationItems { get; private set; }

        public HashSet<ValidationItem> AllValidationItems { get; private set; }

        public ValidationReporter ValidationReporter { get; private set; }

        /// <summary>
        /// Validates the engine's tree and the references left unbound into a fresh reporter, so
        /// items fixed since the last pass are gone. An engine without a Biml root gives an empty
        /// reporter.
        /// </summary>
        public void ValidateAst()
        {
            var validationReporter = new ValidationReporter();
            var rootNode = AstEngine == null ? null : AstEngine.RootItem as AstRootNode;
            if (rootNode != null)
            {
                Validate(validationReporter, rootNode);
                if (AstEngine.BimlFileManager != null)
                {
                    UnboundReferencesValidator.Validate(validationReporter, AstEngine.BimlFileManager.UnboundReferences);
                }
            }

            ValidationReporter = validationReporter;
        }

        /// <summary>
        /// Validates the tree, adds each file's BimlScript errors and publishes the items.
        /// AllValidationItems is replaced under its own lock, which the engine holds while it
        /// merges the items.
        /// </summary>
        public void ValidateAll()
        {
            IsRunning = true;
            try
            {
                ValidateAst();
                if (AstEngine != null && AstEngine.BimlFileManager != null)
                {
                    foreach (var bimlFile in AstEngine.BimlFileManager.BimlFiles.ToList())
                    {
                        ValidationReporter.Report(bimlFile.TemplateExpansionValidationReporter);
                    }
                }

                lock (AllValidationItems)
                {
                    AllValidationItems.Clear();
                    AllValidationItems.UnionWith(ValidationReporter.ValidationItems);
                }

                ValidationItems.Clear();
                foreach (ValidationItem validationItem in ValidationReporter.ValidationItems)
                {
                    ValidationItems.Add(validationItem);
                }
            }
            finally
            {
                IsRunning = false;
            }
        }

        public void Cleanup()
        {
            lock (AllValidationItems)
            {
                AllValidationItems.Clear();
            }

            ValidationItems.Clear();
            ValidationReporter = new ValidationReporter();
        }

        /// <summary>
        /// Reports every problem found in the tree: each node's own checks (its Validate) and those
        /// of the node validators for its type.
        /// </summary>
        public static void Validate(ValidationReporter validationReporter, AstRootNode rootNode)
        {
            AstAnnotationNodeValidator.Validate(validationReporter, rootNode.SymbolTable);
            AstCubeNodeValidator.Validate(validationReporter, rootNode.Cubes);

            var nodes = new GraphEnumerable<IFrameworkItem, IFrameworkItem>(rootNode, GraphSearchAlgorithm.BreadthFirst, item => item.DefinedAstNodes(), true);
            foreach (IFrameworkItem node in nodes)
            {
                node.Validate(validationReporter);
                ValidateNode(validationReporter, node, rootNode);
            }
        }

        /// <summary>
        /// Hands the node to the validators of its type. The tests are independent, because some
        /// types are kinds of others (a package is a task, a dimension is a table).
        /// </summary>
        private static void ValidateNode(ValidationReporter validationReporter, IFrameworkItem node, AstRootNode rootNode)
        {
            var table = node as AstTableNode;
            if (table != null)
            {
                AstTableColumnBaseNodeValidator.Validate(validationReporter, table);
                AstTableKeyBaseNodeValidator.Validate(validationReporter, table);
                AstTableIndexNodeValidator.Validate(validationReporter, table);
            }

            var schema = node as AstSchemaNode;
            if (schema != null)
            {
                AstSchemaNodeValidator.Validate(validationReporter, schema, rootNode.SymbolTable);
            }

            var dimensionMetadata = node as AstDimensionMetadataNode;
            if (dimensionMetadata != null)
            {
                AstDimensionNodeValidator.Validate(validationReporter, dimensionMetadata);
            }

            var measureGroupMetadata = node as AstMeasureGroupMetadataNode;
            if (measureGroupMetadata != null)
            {
                AstFactNodeValidator.Validate(validationReporter, measureGroupMetadata);
            }

            var cube = node as AstCubeNode;
            if (cube != null)
            {
                AstCubeNodeValidator.Validate(validationReporter, cube);
            }

            var dbConnection = node as AstDbConnectionNode;
            if (dbConnection != null)
            {
                AstConnectionNodeValidator.Validate(validationReporter, dbConnection);
            }

            var task = node as AstTaskNode;
            if (task != null)
            {
                AstTaskNodeValidator.Validate(validationReporter, task);
            }

            var package = node as AstPackageNode;
            if (package != null)
            {
                AstTaskNodeValidator.ValidateScriptAssemblyNames(validationReporter, package);
            }

            var variable = node as AstVariableNode;
            if (variable != null)
            {
                AstContainerNodeValidator.ValidateVariableReference(validationReporter, variable);
            }

            var taskflowOutputPath = node as AstTaskflowOutputPathNode;
            if (taskflowOutputPath != null)
            {
                AstContainerNodeValidator.ValidateTaskflowOutputPathReference(validationReporter, taskflowOutputPath);
            }

            var dataflowOutputPath = node as AstDataflowOutputPathNode;
            if (dataflowOutputPath != null)
            {
                AstContainerNodeValidator.ValidateDataflowOutputPathReference(validationReporter, dataflowOutputPath);
            }

            var transformation = node as AstTransformationNode;
            if (transformation != null)
            {
                AstTransformNodeValidator.Validate(validationReporter, transformation);
            }

            var scriptProject = node as AstScriptProjectNode;
            if (scriptProject != null)
            {
                AstScriptProjectNodeValidator.Validate(validationReporter, scriptProject);
            }

            var dataflowColumn = node as AstDataflowColumnNode;
            if (dataflowColumn != null)
            {
                AstDataflowColumnNodeValidator.Validate(validationReporter, dataflowColumn);
            }

            var metadataModel = node as AstMetadataModelNode;
            if (metadataModel != null)
            {
                AstMetadataModelNodeValidator.Validate(validationReporter, metadataModel);
            }

            var tabularModel = node as AstTabularModelNode;
            if (tabularModel != null)
            {
                AstTabularModelNodeValidator.Validate(validationReporter, tabularModel);
            }

            var metadataInstance = node as AstMetadataInstanceNode;
            if (metadataInstance != null)
            {
                // No precompiled package is loaded here, so the model's own code is compiled.
                AstMetadataInstanceNodeValidator.Validate(validationReporter, metadataInstance, null);
            }

            var packageProject = node as AstPackageProjectNode;
            if (packageProject != null)
            {
                AstPackageProjectNodeValidator.Validate(validationReporter, packageProject);
            }

            var principal = node as AstPrincipalNode;
            if (principal != null)
            {
                AstPrincipalNodeValidator.Validate(validationReporter, principal, rootNode);
            }
        }
    }
}
