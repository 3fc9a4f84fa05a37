/*
 * Checks a task node of a Biml model and reports naming, variable, event-handler,
 * property-expression, precedence-constraint and task-type-specific problems to a
 * ValidationReporter as Warning or Minor findings. Validate is the entry point. It checks the
 * names of the task and its log providers, then sends the task through ValidateTask for per-type
 * checks, then checks variables, event handlers, property expressions and duplicate precedence
 * constraints. Container and data-flow tasks are handed on to the container and transformation
 * validators. ValidateScriptAssemblyNames is a separate pass over a whole package that finds
 * script components sharing a ProjectCoreName. The only shared state is the two read-only regular
 * expressions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;
using System.IO;

using Microsoft.Data.Schema.ScriptDom;
using Microsoft.Data.Schema.ScriptDom.Sql;

using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Biml.Validator.Properties;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.LogProvider;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Biml.Validator.Validators.Task
{
  internal static class AstTaskNodeValidator
  {
    /// <summary>
    /// Matches any single one of the characters ] \ / : [ . = anywhere in a name. The leading ] is
    /// literal because it is the first character in the class. These are the same characters listed
    /// in the message in ValidateSsisName.
    /// </summary>
    private static readonly Regex regExTaskName = new Regex(@"[]\\/:[.=]");
    /// <summary>
    /// Anchored at both ends, so the whole variable name must be ASCII letters, digits or
    /// underscores. An empty name does not match and is reported; a null name is skipped by the
    /// caller.
    /// </summary>
    private static readonly Regex regExVariableName = new Regex(@"^[A-Za-z0-9_]+$");

    /// <summary>
    /// Runs every check for one task, and each check reports on its own without stopping the
    /// others. The findings are added to the reporter in this order: name, log-provider names,
    /// type-specific checks, variables, event handlers, property expressions, precedence
    /// constraints.
    /// </summary>
    public static void Validate(ValidationReporter validationReporter, AstTaskNode astTaskNode)
    {
      ValidateSsisName(astTaskNode, validationReporter);

      foreach (AstLogProviderBaseNode logProvider in astTaskNode.LogProviders)
      {
        ValidateSsisName(logProvider, validationReporter);
      }

      ValidateTask(validationReporter, astTaskNode);

      foreach (AstVariableNode variableNode in astTaskNode.Variables)
      {
        ValidateVariable(validationReporter, variableNode);
      }

      foreach (AstTaskEventHandlerNode eventHandlerNode in astTaskNode.Events)
      {
        ValidateEventHandler(validationReporter, eventHandlerNode);
      }

      foreach (AstPropertyExpressionNode propertyExpressionNode in astTaskNode.Expressions)
      {
        ValidatePropertyExpression(validationReporter, propertyExpressionNode, astTaskNode);
      }
      ValidatePrecendenceConstraints(astTaskNode, validationReporter);
    }

    /// <summary>
    /// The warning is attached to the task, not to the expression node, under the
    /// PropertyExpressions property.
    /// </summary>
    private static void ValidatePropertyExpression(ValidationReporter validationReporter, AstPropertyExpressionNode propertyExpressionNode, AstTaskNode taskNode)
    {
      // Only the case where both are missing is flagged. Because IsNullOrEmpty is used, an
      // ExternalProperty made only of whitespace counts as specified.
      if (propertyExpressionNode.Property == null && string.IsNullOrEmpty(propertyExpressionNode.ExternalProperty))
      {
        string errorMessage = string.Format(CultureInfo.CurrentCulture, "Task '{0}' has a property expression that doesn't specify a property.", taskNode.ScopedName);
        validationReporter.Report(taskNode, "PropertyExpressions", Severity.Warning, ValidationCode.General, errorMessage, "Specify either the Property or an ExternalProperty.");
      }
    }

    /// <summary>
    /// Finds two inputs that come from the same upstream task. For example, inputs from tasks A, B,
    /// A give one warning that names A when the third input is reached.
    /// </summary>
    private static void ValidatePrecendenceConstraints(AstTaskNode astTaskNode, ValidationReporter validationReporter)
    {
      if (astTaskNode.PrecedenceConstraints != null)
      {
        // Holds the upstream tasks seen so far. Inputs with no OutputPath, or whose output does
        // not belong to a task, are never added or compared.
        HashSet<AstTaskNode> inputTasks = new HashSet<AstTaskNode>();
        foreach (AstTaskflowInputPathNode inputPath in astTaskNode.PrecedenceConstraints.Inputs)
        {
          if (inputPath.OutputPath != null)
          {
            AstTaskNode inputTask = inputPath.OutputPath.ParentItem as AstTaskNode;
            if (inputTask != null)
            {
              if (inputTasks.Contains(inputTask))
              {
                string errorMessage = string.Format(CultureInfo.CurrentCulture, "Task '{0}' has multiple precedence constraints with Task '{1}'.", astTaskNode.ScopedName, inputTask.ScopedName);
                validationReporter.Report(astTaskNode, "PrecedenceConstraints", Severity.Warning, ValidationCode.General, errorMessage, "Specify at most one precedence constraint between any pair of tasks.");
                // Returning here means a task gets at most one such warning, even if several
                // upstream tasks are duplicated.
                return;
              }
              else inputTasks.Add(inputTask);
            }
          }
        }
      }
    }

    /// <summary>
    /// Each of the five checks is independent, so one event handler can get up to five Minor
    /// ObsoletedAttribute findings, one for each property set away from its default.
    /// </summary>
    private static void ValidateEventHandler(ValidationReporter validationReporter, AstTaskEventHandlerNode eventHandler)
    {
      if (eventHandler.Language != TaskScriptLanguageType.Default)
      {
        string recommendationMessage = string.Format(CultureInfo.CurrentCulture, "Setting the Language property will have no effect on the Event Handler {0}.", eventHandler.ScopedName);
        validationReporter.Report(eventHandler, "Language", Severity.Minor, ValidationCode.ObsoletedAttribute, recommendationMessage, "Do not set the property or reset it to the default value.");
      }

      if (eventHandler.DisableEventHandlers)
      {
        string recommendationMessage = string.Format(CultureInfo.CurrentCulture, "Setting the DisableEventHandlers property will have no effect on the Event Handler {0}.", eventHandler.ScopedName);
        validationReporter.Report(eventHandler, "DisableEventHandlers", Severity.Minor, ValidationCode.ObsoletedAttribute, recommendationMessage, "Do not set the property or reset it to the default value.");
      }

      if (eventHandler.LoggingMode != LoggingMode.UseParentSetting)
      {
        string recommendationMessage = string.Format(CultureInfo.CurrentCulture, "Setting the LoggingMode property will have no effect on the Event Handler {0}.", eventHandler.ScopedName);
        validationReporter.Report(eventHandler, "LoggingMode", Severity.Minor, ValidationCode.ObsoletedAttribute, recommendationMessage, "Do not set the property or reset it to the default value.");
      }

      if (eventHandler.LogEvents.Count > 0)
      {
        string recommendationMessage = string.Format(CultureInfo.CurrentCulture, "Adding LogEvents property will have no effect on the Event Handler {0}.", eventHandler.ScopedName);
        validationReporter.Report(eventHandler, "LogEvents", Severity.Minor, ValidationCode.ObsoletedAttribute, recommendationMessage, "Do not set the property or reset it to the default value.");
      }

      if (eventHandler.LogProviders.Count > 0)
      {
        string recommendationMessage = string.Format(CultureInfo.CurrentCulture, "Adding LogProviders property will have no effect on the Event Handler {0}.", eventHandler.ScopedName);
        validationReporter.Report(eventHandler, "LogProviders", Severity.Minor, ValidationCode.ObsoletedAttribute, recommendationMessage, "Do not set the property or reset it to the default value.");
      }
    }

    /// <summary>
    /// Public, so it can also be used outside Validate; here it runs on the task and on each of its
    /// log providers. The message names the node's runtime type and the package found by
    /// FirstThisOrParent, which is the node itself when it is a package.
    /// </summary>
    public static void ValidateSsisName(AstNamedNode astNode, ValidationReporter validationReporter)
    {
      // IsMatch finds a forbidden character anywhere in the name, so "Load.Orders" is reported and
      // "Load_Orders" is not. A null name is skipped.
      if (astNode.Name != null && regExTaskName.IsMatch(astNode.Name))
      {
        string errorMessage = string.Format(CultureInfo.CurrentCulture, "The name for {2} {0} in package {1} includes invalid characters (/\\:[].=) for SSIS. The invalid characters will be replaced with underscores (_) when the package is emitted for SSIS. This may cause duplicate names in SSIS if the invalid characters were making the name unique.", astNode.Name, astNode.FirstThisOrParent<AstPackageNode>().Name, astNode.GetType().Name);

        validationReporter.Report(astNode, "Name", Severity.Minor, ValidationCode.General, errorMessage, "Please use a name that does not include invalid characters for SSIS.");
      }
    }

    /// <summary>
    /// Runs two separate checks, the name pattern and whether the value converts to the declared
    /// type, so one variable can get both findings.
    /// </summary>
    private static void ValidateVariable(ValidationReporter validationReporter, AstVariableNode variableNode)
    {
      // Unlike the task-name check, this one is an allow-list: any character outside A-Z, a-z, 0-9
      // and _ fails, including spaces and non-ASCII letters.
      if (variableNode.Name != null && !regExVariableName.IsMatch(variableNode.Name))
      {
        string errorMessage = string.Format(CultureInfo.CurrentCulture, "The name for variable {0} in package {1} includes invalid characters for SSIS. The variable name can only include alphanumeric or underscore characters. Invalid characters will be replaced with underscores (_) when the package is emitted for SSIS. This may cause duplicate names in SSIS if the invalid characters were making the name unique.", variableNode.Name, variableNode.FirstParent<AstPackageNode>().Name);

        validationReporter.Report(variableNode, "Name", Severity.Minor, ValidationCode.General, errorMessage, "Please use a name that does not include invalid characters for SSIS.");
      }

      // The conversion result is thrown away. It is attempted only to see whether it throws, and
      // any exception counts as a type mismatch.
      bool hasConversionError = false;
      try
      {
        // Values that are evaluated as expressions are not literals, and DBNull has no value to
        // convert, so both are skipped. For example, DataType Int32 with Value "abc" throws during
        // conversion and leads to the warning below.
        if (!variableNode.EvaluateAsExpression && variableNode.DataType != TypeCode.DBNull)
        {
          // The invariant culture is used so that the result does not depend on the culture of the
          // machine running validation.
          Convert.ChangeType(variableNode.Value, variableNode.DataType, CultureInfo.InvariantCulture);
        }
      }
      catch (Exception)
      {
        hasConversionError = true;
      }

      if (hasConversionError)
      {
        // FirstParent<AstNamedNode> gives the nearest named ancestor, which is used as the
        // container name in the message.
        string errorMessage = string.Format(CultureInfo.CurrentCulture, "The specified value for variable {0} on container {1} in package {2} does not match the type of the variable.", variableNode.Name, variableNode.FirstParent<AstNamedNode>().Name, variableNode.FirstParent<AstPackageNode>().Name);
        validationReporter.Report(variableNode, "Value", Severity.Warning, ValidationCode.General, errorMessage, "Please specify a correct value for the type.");
      }
    }

    /// <summary>
    /// Runs the precedence-constraint mode check, then hands the task to each type-specific check
    /// whose type it matches. These are separate ifs rather than else-ifs, so a node matching more
    /// than one type gets every matching check.
    /// </summary>
    private static void ValidateTask(ValidationReporter validationReporter, AstTaskNode taskNode)
    {
      // Only tasks with at least one incoming precedence constraint can conflict with their
      // parent's constraint mode.
      if (taskNode.PrecedenceConstraints != null && taskNode.PrecedenceConstraints.Inputs != null && taskNode.PrecedenceConstraints.Inputs.Count > 0)
      {
        AstContainerTaskBaseNode containerTaskBaseNode = taskNode.ParentItem as AstContainerTaskBaseNode;
        if (containerTaskBaseNode != null)
        {
          // A task with incoming constraints inside a container whose mode is Parallel,
          // ParallelStrict or NotSpecified is warned; containers in any other mode are not
          // flagged.
          if (containerTaskBaseNode.ConstraintMode == ContainerConstraintMode.Parallel ||
            containerTaskBaseNode.ConstraintMode == ContainerConstraintMode.ParallelStrict ||
            containerTaskBaseNode.ConstraintMode == ContainerConstraintMode.NotSpecified)
          {
            validationReporter.Report(taskNode,
              "PrecedenceConstraints",
              Severity.Warning,
              ValidationCode.General,
              string.Format(CultureInfo.InvariantCulture, Resources.Task_PrecedenceConstraints_Linear_Error, taskNode.Name),
              Resources.Task_PrecedenceConstraints_Linear_Recommendation);
          }
        }
      }
      // Container tasks are validated by AstContainerNodeValidator, which is called with the same
      // reporter.
      if (taskNode is AstContainerTaskBaseNode)
      {
        AstContainerNodeValidator.ValidateContainer(validationReporter, taskNode as AstContainerTaskBaseNode);
      }

      if (taskNode is AstExecuteSqlTaskNode)
      {
        ValidateExecuteSql(validationReporter, taskNode as AstExecuteSqlTaskNode);
      }

      if (taskNode is AstForEachItemLoopNode)
      {
        ValidateForEachItemLoop(validationReporter, taskNode as AstForEachItemLoopNode);
      }

      if (taskNode is AstUpdateStatisticsTaskNode)
      {
        ValidateUpdateStatistics(validationReporter, taskNode as AstUpdateStatisticsTaskNode);
      }

      if (taskNode is AstDataflowTaskNode)
      {
        ValidateEtlNode(validationReporter, taskNode as AstDataflowTaskNode);
      }

      // Checks that each file connection's usage type, folder or file, suits the operation the
      // file system task performs.
      if (taskNode is AstFileSystemTaskNode)
      {
        var fileSystemTask = (taskNode as AstFileSystemTaskNode);

        var expectingDirectory = false;
        // Each listed operation either expects a directory or expects a file. For example,
        // CopyDirectory sets expectingDirectory to true, so a source whose FileUsageType is
        // ExistingFile will be warned.
        switch (fileSystemTask.Operation)
        {
          case FileSystemTaskOperation.CreateDirectory:
          case FileSystemTaskOperation.DeleteDirectory:
          case FileSystemTaskOperation.DeleteDirectoryContent:
          case FileSystemTaskOperation.CopyDirectory:
          case FileSystemTaskOperation.MoveDirectory:
            expectingDirectory = true;
            break;
          case FileSystemTaskOperation.CreateFile:
          case FileSystemTaskOperation.DeleteFile:
          case FileSystemTaskOperation.RenameFile:
            expectingDirectory = false;
            break;
          default:
            // Any other operation is not checked. This return also ends ValidateTask, so nothing
            // after the file-system block runs for such a task.
            return;
        }

        // Only file-resource source and destination values are checked. Any other kind of resource
        // becomes null here and is skipped by the helper's null check.
        var sourceConnection = fileSystemTask.Source as AstFileResourceNode;
        var destinationConnection = fileSystemTask.Destination as AstFileResourceNode;

        FileTaskValidateFileConnectionUsage(validationReporter, sourceConnection, expectingDirectory);
        FileTaskValidateFileConnectionUsage(validationReporter, destinationConnection, expectingDirectory);
      }

      if (taskNode is AstAnalysisServicesProcessingTaskNode)
      {
        ValidateAnalysisServicesProcessingTask(validationReporter, taskNode as AstAnalysisServicesProcessingTaskNode);
      }
    }

    /// <summary>
    /// Each kind of processing configuration needs either an object reference or an identifier. An
    /// empty or whitespace-only id together with a null reference gives a warning on that
    /// configuration's matching property.
    /// </summary>
    private static void ValidateAnalysisServicesProcessingTask(ValidationReporter validationReporter, AstAnalysisServicesProcessingTaskNode analysisServicesProcessingTaskNode)
    {
      foreach (AstProcessingConfigurationNode procConfig in analysisServicesProcessingTaskNode.ProcessingConfigurations)
      {
        var cubeConfig = procConfig as AstCubeProcessingConfigurationNode;
        if (cubeConfig != null)
        {
          if (string.IsNullOrWhiteSpace(cubeConfig.CubeId) && cubeConfig.Cube == null)
          {
            validationReporter.Report(cubeConfig, "Cube", Severity.Warning, ValidationCode.General, "A cube processing configuration must specify either a Cube by reference or a DatabaseId and CubeId by name.", "Please specify a Cube reference or a DatabaseId and CubeId.");
          }
        }
        var dimConfig = procConfig as AstDimensionProcessingConfigurationNode;
        if (dimConfig != null)
        {
          if (string.IsNullOrWhiteSpace(dimConfig.DimensionId) && dimConfig.Dimension == null)
          {
            validationReporter.Report(dimConfig, "Dimension", Severity.Warning, ValidationCode.General, "A dimension processing configuration must specify either a Dimension by reference or a DatabaseId and DimensionId by name.", "Please specify a Dimension reference or a DatabaseId and DimensionId.");
          }
        }
        var measConfig = procConfig as AstMeasureGroupProcessingConfigurationNode;
        if (measConfig != null)
        {
          if (string.IsNullOrWhiteSpace(measConfig.MeasureGroupId) && measConfig.MeasureGroup == null)
          {
            validationReporter.Report(measConfig, "MeasureGroup", Severity.Warning, ValidationCode.General, "A measure group processing configuration must specify either a MeasureGroup by reference or a DatabaseId, CubeId, and MeasureGroupId by name.", "Please specify a MeasureGroup reference or a DatabaseId, CubeId, and MeasureGroupId.");
          }
        }
        var partConfig = procConfig as AstPartitionProcessingConfigurationNode;
        if (partConfig != null)
        {
          if (string.IsNullOrWhiteSpace(partConfig.MeasureGroupId) && partConfig.Partition == null)
          {
            validationReporter.Report(partConfig, "Partition", Severity.Warning, ValidationCode.General, "A partition processing configuration must specify either a Partition by reference or a DatabaseId, CubeId, MeasureGroupId, and PartitionId by name.", "Please specify a Partition reference or a DatabaseId, CubeId, MeasureGroupId, and PartitionId.");
          }
        }
      }
    }

    /// <summary>
    /// Compares the connection's FileUsageType with what the operation expects. Folder usages are
    /// warned when a file is expected, and file usages are warned when a directory is expected. A
    /// null resource or connection is skipped.
    /// </summary>
    private static void FileTaskValidateFileConnectionUsage(ValidationReporter validationReporter, AstFileResourceNode fileConnection, bool isDirectory)
    {
      if (fileConnection != null && fileConnection.FileConnection != null)
      {
        // Usage types not named in either group fall to default and are never reported.
        switch (fileConnection.FileConnection.FileUsageType)
        {
          case FileUsageType.ExistingFolder:
          case FileUsageType.CreateFolder:
            if (!isDirectory)
            {
              string message = string.Format(CultureInfo.InvariantCulture, "FileUsageType of File Connection {0} is set to {1} but this task requires a file instead of a directory.", fileConnection.FileConnection.Name, fileConnection.FileConnection.FileUsageType);
              validationReporter.Report(fileConnection, "ConnectionName", Severity.Warning, ValidationCode.General, message, "Please specify a File FileUsageType");
            }
            break;
          case FileUsageType.CreateFile:
          case FileUsageType.ExistingFile:
            if (isDirectory)
            {
              string message = string.Format(CultureInfo.InvariantCulture, "FileUsageType of File Connection {0} is set to {1} but this task requires a directory instead of a file.", fileConnection.FileConnection.Name, fileConnection.FileConnection.FileUsageType);
              validationReporter.Report(fileConnection, "ConnectionName", Severity.Warning, ValidationCode.General, message, "Please specify a Directory FileUsageType");
            }
            break;
          default: break;
        }
      }
    }

    /// <summary>
    /// Validates the data-flow task's own EngineThreads setting, then passes each transformation to
    /// AstTransformNodeValidator.
    /// </summary>
    private static void ValidateEtlNode(ValidationReporter validationReporter, AstDataflowTaskNode node)
    {
      // Values of 0 or 1 are reported, and 2 or more pass.
      if (node.EngineThreads < 2)
      {
        validationReporter.Report(node, "EngineThreads", Severity.Warning, ValidationCode.InvalidPosition, string.Format(CultureInfo.CurrentCulture, "Etl node {0} has the EngineThreads property set to a value less than 2. EngineThreads must be equal to or greater than 2.", node.Name), Resources.TaskUpdateStatistics_SchemaErrorInSelectedTables_recommendation);
      }

      foreach (AstTransformationNode route in node.Transformations)
      {
        AstTransformNodeValidator.Validate(validationReporter, route);
      }
    }

    private static void ValidateUpdateStatistics(ValidationReporter validationReporter, AstUpdateStatisticsTaskNode updateStatisticsNode)
    {
      // An object name without a dot has no schema qualifier, so "Orders" is reported and
      // "dbo.Orders" is not. The loop variable holds the formatted message, not the object name.
      foreach (string tableOrView in updateStatisticsNode.Objects.Where(tableOrView => !tableOrView.Contains(@"."))
        .Select(tableOrView => string.Format(CultureInfo.CurrentCulture, Resources.TaskUpdateStatistics_SchemaErrorInSelectedTables_error, tableOrView)))
      {
        validationReporter.Report(updateStatisticsNode, "Tasks", Severity.Warning, ValidationCode.InvalidPosition, tableOrView, Resources.TaskUpdateStatistics_SchemaErrorInSelectedTables_recommendation);
      }
    }

    /// <summary>
    /// Finds the SQL text from whichever resource kind the command uses, counts the parameter
    /// markers in it, and reports when that count differs from the number of parameters declared on
    /// the task.
    /// </summary>
    private static void ValidateExecuteSql(ValidationReporter validationReporter, AstExecuteSqlTaskNode executeSqlNode)
    {
      bool haveStatement = false;

      if (executeSqlNode == null)
      {
        return;
      }

      // Both start empty. If no branch below sets them, the parameter check is skipped.
      string sqlCommand = string.Empty;
      string queryFilePath = string.Empty;

      // Direct and persisted-file bodies are inline text, so they leave haveStatement false.
      // Variable, file-connection and external-file sources set it to true, and the message below
      // uses it.
      var directResourceSqlCommand = executeSqlNode.SqlCommand as AstDirectResourceNode;
      if (directResourceSqlCommand != null)
      {
        sqlCommand = directResourceSqlCommand.Body;
      }

      // The variable's current value is used as the SQL text. It may differ from what the variable
      // holds at run time, which is why haveStatement selects the softer wording.
      var variableResourceSqlCommand = executeSqlNode.SqlCommand as AstVariableResourceNode;
      if (variableResourceSqlCommand != null)
      {
        haveStatement = true;
        var xmlObject = variableResourceSqlCommand.Variable;
        if (xmlObject != null)
        {
          sqlCommand = xmlObject.Value;
        }
      }

      var persistFileResourceSqlCommand = executeSqlNode.SqlCommand as AstPersistFileResourceNode;
      if (persistFileResourceSqlCommand != null)
      {
        sqlCommand = persistFileResourceSqlCommand.Body;
      }

      // File-based sources only give a path here; the text is read further down.
      var fileResourceSqlCommand = executeSqlNode.SqlCommand as AstFileResourceNode;
      if (fileResourceSqlCommand != null && fileResourceSqlCommand.FileConnection != null)
      {
        haveStatement = true;
        queryFilePath = fileResourceSqlCommand.FileConnection.FilePath;
      }

      var externalFileResourceSqlCommand = executeSqlNode.SqlCommand as AstExternalFileResourceNode;
      if (externalFileResourceSqlCommand != null)
      {
        haveStatement = true;
        queryFilePath = externalFileResourceSqlCommand.ExternalFilePath;
      }

      // The file is read only if it exists. If the read fails, the exception is swallowed and
      // sqlCommand keeps its earlier value, which for file sources is empty, so no parameter check
      // runs.
      if (!string.IsNullOrEmpty(queryFilePath) && File.Exists(queryFilePath))
      {
        try
        {
          sqlCommand = File.ReadAllText(queryFilePath);
        }
        catch (Exception)
        {
        }
      }

      int parameterCount;
      // When HasParameters finds no markers, nothing is reported, even if the task declares
      // parameters.
      if (!string.IsNullOrEmpty(sqlCommand) && HasParameters(sqlCommand, out parameterCount))
      {
        if (executeSqlNode.Parameters.Count != parameterCount)
        {
          // Worked case: a query that yields 2 marker errors, with 1 task parameter and a variable
          // source, gives the "pre-populated query has 2 parameters while the Execute SQL task has
          // 1 parameters" text.
          var messageFormat = haveStatement
                                ? "Although the SQL command may work at runtime, the pre-populated query has {0} parameters while the Execute SQL task has {1} parameters."
                                : "The Execute SQL task query has {0} parameters but the Execute SQL task has {1} parameters.";
          string message = string.Format(CultureInfo.InvariantCulture, messageFormat, parameterCount, executeSqlNode.Parameters.Count);
          var recommendation = string.Format(CultureInfo.InvariantCulture, "Add or remove parameters to match the Execute SQL task query's expected parameters, or alter the SQL query.");
          validationReporter.Report(executeSqlNode, "SqlCommand", Severity.Minor, (ValidationCode)21, message, recommendation);
        }
      }
    }

    /// <summary>
    /// Counts ? parameter markers by parsing the SQL with the T-SQL parser and counting parse
    /// errors whose message contains "Incorrect syntax near ?". It returns true only when that
    /// count is above zero.
    /// </summary>
    private static bool HasParameters(string sqlCommand, out int parameterCount)
    {
      var tSql = new TSql100Parser(false);
      IList<ParseError> parserErrors = null;

      try
      {
        using (var reader = new StringReader(sqlCommand))
        {
          // Parse errors come back through the out list, not through exceptions.
          tSql.Parse(reader, out parserErrors);
        }
      }
      catch (Exception)
      {
        //continue
      }

      // If parsing threw before the list was assigned, parserErrors is still null and the count is
      // 0, so the method returns false.
      parameterCount = parserErrors != null ? parserErrors.Count(error => error.Message.Contains("Incorrect syntax near ?")) : 0;
      return parameterCount > 0;
    }

    /// <summary>
    /// Checks every column in every row: that column types match across rows by position, that the
    /// data type is allowed, and that the value converts to that type. Each problem is reported
    /// separately, so one bad column can produce several findings.
    /// </summary>
    private static void ValidateForEachItemLoop(ValidationReporter validationReporter, AstForEachItemLoopNode forEachItemLoopNode)
    {
      if (forEachItemLoopNode == null)
      {
        return;
      }

      // Holds the expected data type for each column position. The first row that reaches a
      // position sets its type.
      var columnDataTypes = new List<TypeCode>();

      foreach (AstForEachItemLoopRowNode row in forEachItemLoopNode.Rows)
      {
        for (var colIndex = 0; colIndex < row.Columns.Count; colIndex++)
        {
          AstForEachItemLoopColumnNode column = row.Columns[colIndex];
          if (column != null)
          {
            // A position gets its type only when it goes past the end of the list. For example, if
            // row one has columns of Int32 and String, then a row two column 1 of Int32 is
            // reported as a mismatch.
            if (columnDataTypes.Count - 1 < colIndex)
            {
              columnDataTypes.Add(column.DataType);
            }

            // The mismatch is reported on the loop node with an empty property name, once for each
            // mismatching column.
            if (columnDataTypes[colIndex] != column.DataType)
            {
              validationReporter.Report(forEachItemLoopNode, string.Empty, Severity.Warning, ValidationCode.General, "ForEachItem Node Column DataType is different than the parent. All columns must be of the same data type", "Ensure that for each row, all of your columns have the correct data type.");
            }

            // Char columns get a Minor finding that points to UInt16, and they are left out of the
            // conversion check below.
            if (column.DataType == TypeCode.Char)
            {
              validationReporter.Report(column, "DataType", Severity.Minor, ValidationCode.ObsoletedAttribute, string.Format(CultureInfo.InvariantCulture, "Data Type {0} is not supported by the ForEachItem container.", column.DataType), "Please use UInt16 type instead of the Char type.");
            }

            if (column.DataType == TypeCode.Empty || column.DataType == TypeCode.Object)
            {
              validationReporter.Report(column, "DataType", Severity.Warning, ValidationCode.General, string.Format(CultureInfo.InvariantCulture, "Data Type {0} is not supported by the ForEachItem container.", column.DataType), "Please check that the values are of the appropriate type.");
            }

            // DBNull and Char columns, and columns with a null value, are not converted. A
            // conversion that throws is reported as Minor on the column's Value.
            if (column.DataType != TypeCode.DBNull && column.DataType != TypeCode.Char && column.Value != null)
            {
              Exception exception = null;
              object convertedValue = null;
              try
              {
                convertedValue = Convert.ChangeType(column.Value, column.DataType, CultureInfo.InvariantCulture);
              }
              catch (Exception ex)
              {
                exception = ex;
              }

              if (exception != null || convertedValue == null)
              {
                validationReporter.Report(column, "Value", Severity.Minor, ValidationCode.ObsoletedAttribute, string.Format(CultureInfo.InvariantCulture, "Could not convert value of {0} to type {1}", column.Value, column.DataType), "Please check that the values are of the appropriate type.");
              }
            }
          }
        }

      }
    }
    /// <summary>
    /// Checks every script task and every script component source, transformation and destination
    /// in the package for a shared ProjectCoreName. The first one seen keeps the name, and each
    /// later one is reported against the first one's Name.
    /// </summary>
    public static void ValidateScriptAssemblyNames(ValidationReporter validationReporter, AstPackageNode package)
    {
      // One dictionary is shared by all four loops and compares keys ignoring case. So "MyScript"
      // on a script task and "myscript" on a script component destination count as a conflict.
      Dictionary<string, string> projectCoreNameToNamedItemName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      foreach (AstScriptTaskNode scriptTask in package.AllDefinedSuccessors().OfType<AstScriptTaskNode>())
      {
        string duplicateNamedItemName;
        // Conflicting items are not added, so with three items sharing a name, the second and
        // third are both reported against the first.
        if (projectCoreNameToNamedItemName.TryGetValue(scriptTask.ProjectCoreName, out duplicateNamedItemName))
        {
          ValidateScriptAssemblyError(package, scriptTask, duplicateNamedItemName, scriptTask.ProjectCoreName, validationReporter);
          continue;
        }
        else
        {
          projectCoreNameToNamedItemName.Add(scriptTask.ProjectCoreName, scriptTask.Name);
        }
      }

      // Sources are checked after all script tasks, so a source that shares a name with a script
      // task is the one that gets reported.
      foreach (AstScriptComponentSourceNode sourceScript in package.AllDefinedSuccessors()
       .OfType<AstScriptComponentSourceNode>())
      {
        string duplicateNamedItemName;
        if (projectCoreNameToNamedItemName.TryGetValue(sourceScript.ProjectCoreName, out duplicateNamedItemName))
        {
          ValidateScriptAssemblyError(package, sourceScript, duplicateNamedItemName, sourceScript.ProjectCoreName, validationReporter);
          continue;
        }
        else
        {
          projectCoreNameToNamedItemName.Add(sourceScript.ProjectCoreName, sourceScript.Name);
        }
      }

      foreach (AstScriptComponentTransformationNode transformationScript in package.AllDefinedSuccessors().OfType<AstScriptComponentTransformationNode>())
      {
        string duplicateNamedItemName;
        if (projectCoreNameToNamedItemName.TryGetValue(transformationScript.ProjectCoreName, out duplicateNamedItemName))
        {
          ValidateScriptAssemblyError(package, transformationScript, duplicateNamedItemName, transformationScript.ProjectCoreName, validationReporter);
          continue;
        }
        else
        {
          projectCoreNameToNamedItemName.Add(transformationScript.ProjectCoreName, transformationScript.Name);
        }
      }

      foreach (AstScriptComponentDestinationNode destinationScript in package.AllDefinedSuccessors().OfType<AstScriptComponentDestinationNode>())
      {
        string duplicateNamedItemName;
        if (projectCoreNameToNamedItemName.TryGetValue(destinationScript.ProjectCoreName, out duplicateNamedItemName))
        {
          ValidateScriptAssemblyError(package, destinationScript, duplicateNamedItemName, destinationScript.ProjectCoreName, validationReporter);
          continue;
        }
        else
        {
          projectCoreNameToNamedItemName.Add(destinationScript.ProjectCoreName, destinationScript.Name);
        }
      }
    }

    /// <summary>
    /// Builds the conflict message and reports it as a Warning on the ProjectCoreName property of
    /// the later item. Placeholder {1} holds the first item's name and {2} the shared
    /// ProjectCoreName.
    /// </summary>
    private static void ValidateScriptAssemblyError(AstPackageNode package, IFrameworkItem namedItem, string duplicateNamedItemName, string projectCoreName, ValidationReporter validationReporter)
    {
      string message = string.Format(CultureInfo.InvariantCulture, "Package {0}: Script Task or Transformation contains a ProjectCoreName of {2} which conflicts with Script Task or Transformation {1}",
        package.Name, duplicateNamedItemName, projectCoreName);

      validationReporter.Report(namedItem, "ProjectCoreName", Severity.Warning, ValidationCode.General, message, "Assembly Names / ProjectCoreNames must be unique or strange things can happen in SSIS. Change the ProjectCoreName attribute of one of the tasks to be distinct, or remove the ProjectCoreName property and it will initialize to a unique value automatically.");

    }
  }
}
