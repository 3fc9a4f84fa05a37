/*
 * Turns a script-component project from the Biml tree into the custom properties, connections,
 * input and outputs of an SSIS pipeline component. ProcessScriptProperties is the main entry point
 * for properties. It calls GetSourceCodeProperty to pack every project file into an
 * "arrayElements" element, and GetBinaryCodeProperty to compile the project and embed the assembly
 * as base64. Both results are held in static caches keyed by project node, core name and SSIS
 * version. The connection, input and output steps write the generated IDs back onto the tree
 * nodes. ProcessScriptOutputBuffers takes the Input returned by ProcessScriptInputBuffer so that
 * synchronous outputs can be tied to it.
 */
namespace Ixvatro.Biml.SsisEmitter.Translator.Components
{
	using Path = System.IO.Path;
	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Xml.Linq;

	using Ixvatro.Biml.SsisEmitter.IR;
	using Ixvatro.Biml.SsisEmitter.Model;
	using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
	using Ixvatro.Flow.FlowFramework.Model;
	using Ixvatro.Flow.FlowFramework.Validation;
	using Ixvatro.Languages.Biml;
	using Ixvatro.Languages.Biml.Platform;
	using Ixvatro.Languages.Biml.Script;
	using Ixvatro.Languages.Biml.Task;
	using Ixvatro.Languages.Biml.Transformation;
	using Ixvatro.Languages.Biml.Transformation.Destination;

	/// <summary>
	/// Static helper whose only state is the two caches at the end of the class, which are shared
	/// by every call in the process.
	/// </summary>
	internal static class ScriptComponentUtility
	{
		/// <summary>
		/// Builds the comma-separated variable list that is written to a property and also fed into
		/// the metadata checksum. Task variables with a null Variable are skipped. The HashSet
		/// drops duplicates, so a name that arrives from both lists appears once. Both sequences
		/// are enumerated, so neither may be null.
		/// </summary>
		public static string ProcessVariables(IEnumerable<AstVariableResourceNode> taskVariables, IEnumerable<AstScriptProjectVariableReferenceNode> projectVariables)
		{
			var variables = new HashSet<string>();

			foreach (var taskVariable in taskVariables)
			{
				if (taskVariable.Variable != null)
				{
					variables.Add(taskVariable.Variable.QualifiedName);
				}
			}

			foreach (var projectVariable in projectVariables)
			{
				// A reference with a null or empty Namespace is placed under "User". For example,
				// VariableName "Count" with no namespace becomes "User::" followed by the safe
				// form of "Count". Only the name goes through MakeSsisVariableSafeName; the
				// namespace is used exactly as given.
				variables.Add(string.IsNullOrEmpty(projectVariable.Namespace) ? "User::" + AstVariableNode.MakeSsisVariableSafeName(projectVariable.VariableName) : projectVariable.Namespace + "::" + AstVariableNode.MakeSsisVariableSafeName(projectVariable.VariableName));
			}

			// If both inputs yield nothing, string.Join returns an empty string, so an empty list
			// is written rather than null.
			return string.Join(",", variables.ToArray());
		}

		/// <summary>
		/// Writes every script-related custom property onto component. The project name, language,
		/// variable lists and a zero-element breakpoint list are always written. Beyond those, the
		/// chosen SsisVersion decides the type-name strings and which checksum properties appear.
		/// The same variable strings are used for both the properties and the checksums, so the two
		/// stay consistent.
		/// </summary>
		public static void ProcessScriptProperties(AstNamedNode node, string projectCoreName, AstComponentScriptProjectNode scriptProject, Component component, Context context)
		{
			var userComponentTypeName = string.Empty;

			// The version string is computed once. It is then reused in the host type name and in
			// the editor type names below.
			var assemblyVersion = GetSsisAssemblyVersion(context);

			// SQL2005 gets a fixed, fully qualified host name, and SQL2008 through SQL2014 insert
			// assemblyVersion into it. Every other value, including the newer versions, falls to
			// the default and gets the short unqualified name.
			switch (context.SsisVersion)
			{
				case SsisVersion.SQL2005:
					userComponentTypeName = "Microsoft.SqlServer.Dts.Pipeline.ScriptComponentHost, Microsoft.SqlServer.TxScript, Version=9.0.242.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91";
					break;
				case SsisVersion.SQL2008:
					userComponentTypeName = "Microsoft.SqlServer.Dts.Pipeline.ScriptComponentHost, Microsoft.SqlServer.TxScript, Version=" + assemblyVersion + ", Culture=neutral, PublicKeyToken=89845dcd8080cc91";
					break;
				case SsisVersion.SQL2012:
					userComponentTypeName = "Microsoft.SqlServer.Dts.Pipeline.ScriptComponentHost, Microsoft.SqlServer.TxScript, Version=" + assemblyVersion + ", Culture=neutral, PublicKeyToken=89845dcd8080cc91";
					break;
				case SsisVersion.SQL2014:
					userComponentTypeName = "Microsoft.SqlServer.Dts.Pipeline.ScriptComponentHost, Microsoft.SqlServer.TxScript, Version=" + assemblyVersion + ", Culture=neutral, PublicKeyToken=89845dcd8080cc91";
					break;
				default:
					userComponentTypeName = "Microsoft.ScriptComponentHost";
					break;
			}

			// default of an interface type is null. These stay null unless node is one of the
			// three script component node types checked below, and ProcessVariables then iterates
			// them, so callers must pass one of those three types.
			var readOnlyVariableTaskVariables = default(IEnumerable<AstVariableResourceNode>);
			var readWriteVariableTaskVariables = default(IEnumerable<AstVariableResourceNode>);

			// Casting for script component source nodes.
			var scriptComponentSourceNode = node as AstScriptComponentSourceNode;
			if (scriptComponentSourceNode != null)
			{
				readOnlyVariableTaskVariables = scriptComponentSourceNode.ReadOnlyVariables;
				readWriteVariableTaskVariables = scriptComponentSourceNode.ReadWriteVariables;
			}

			// Casting for script component transformation nodes.
			var scriptComponentTransformationNode = node as AstScriptComponentTransformationNode;
			if (scriptComponentTransformationNode != null)
			{
				readOnlyVariableTaskVariables = scriptComponentTransformationNode.ReadOnlyVariables;
				readWriteVariableTaskVariables = scriptComponentTransformationNode.ReadWriteVariables;
			}

			// Casting for script component destination nodes.
			var scriptComponentDestinationNode = node as AstScriptComponentDestinationNode;
			if (scriptComponentDestinationNode != null)
			{
				readOnlyVariableTaskVariables = scriptComponentDestinationNode.ReadOnlyVariables;
				readWriteVariableTaskVariables = scriptComponentDestinationNode.ReadWriteVariables;
			}

			// Source and binary code are produced first. GetBinaryCodeProperty compiles the
			// project, so a compile error throws from here before any later property is added.
			ComponentTranslator.AddPropertyNode(component, "SourceCode", TypeCode.String, true, GetSourceCodeProperty(node, projectCoreName, scriptProject, context.SsisVersion), "Stores the source code of the component", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, true, context);
			ComponentTranslator.AddPropertyNode(component, "BinaryCode", TypeCode.String, true, GetBinaryCodeProperty(node, projectCoreName, scriptProject, context), "Stores the binary representation of the component", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, true, context);
			ComponentTranslator.AddPropertyNode(component, "VSTAProjectName", TypeCode.String, false, projectCoreName, "Specifies the name of the Microsoft Visual Studio Tools for Applications project. Project names must be unique within a package.", "NOTBROWSABLE", string.Empty, false, SsisCustomPropertyExpressionType.None, context);

			// From SQL17 on, the language editor type is written without assembly qualification.
			// Earlier versions append the assembly name and assemblyVersion.
			if (context.SsisVersion >= SsisVersion.SQL17)
			{
				ComponentTranslator.AddPropertyNode(component, "ScriptLanguage", TypeCode.String, false, scriptProject.ScriptLanguage == ScriptProjectLanguage.CSharp ? "CSharp" : "VisualBasic", "Specifies the programming language used by the script.", "Microsoft.SqlServer.VSTAHosting.ScriptingLanguages", string.Empty, false, SsisCustomPropertyExpressionType.None, context);
			}
			else
			{
				ComponentTranslator.AddPropertyNode(component, "ScriptLanguage", TypeCode.String, false, scriptProject.ScriptLanguage == ScriptProjectLanguage.CSharp ? "CSharp" : "VisualBasic", "Specifies the programming language used by the script.", "Microsoft.SqlServer.VSTAHosting.ScriptingLanguages, Microsoft.SqlServer.VSTAScriptingLib, Version=" + assemblyVersion + ", Culture=neutral, PublicKeyToken=89845dcd8080cc91", string.Empty, false, SsisCustomPropertyExpressionType.None, context);
			}

			// Task-level and project-level variables are merged per access kind. A variable listed
			// both on the node and in the project appears once.
			var readOnlyVariableString = ProcessVariables(readOnlyVariableTaskVariables, scriptProject.ReadOnlyVariables);
			var readWriteVariableString = ProcessVariables(readWriteVariableTaskVariables, scriptProject.ReadWriteVariables);

			// Three naming schemes are used for the variable picker editors: unqualified from
			// SQL17, the Controls assembly for SQL2014, and the TxScript assembly for all older
			// versions.
			if (context.SsisVersion >= SsisVersion.SQL17)
			{
				ComponentTranslator.AddPropertyNode(component, "ReadOnlyVariables", TypeCode.String, false, readOnlyVariableString, "Specifies a comma-separated list of read-only variables.", string.Empty, "Microsoft.DataTransformationServices.Controls.ScriptUIVariablePickerDlg", false, SsisCustomPropertyExpressionType.None, context);
				ComponentTranslator.AddPropertyNode(component, "ReadWriteVariables", TypeCode.String, false, readWriteVariableString, "Specifies a comma-separated list of read/write variables.", string.Empty, "Microsoft.DataTransformationServices.Controls.ScriptUIWriteableVariablePickerDlg", false, SsisCustomPropertyExpressionType.None, context);
			}
			else if (context.SsisVersion == SsisVersion.SQL2014)
			{
				ComponentTranslator.AddPropertyNode(component, "ReadOnlyVariables", TypeCode.String, false, readOnlyVariableString, "Specifies a comma-separated list of read-only variables.", string.Empty, "Microsoft.DataTransformationServices.Controls.ScriptUIVariablePickerDlg, Microsoft.DataTransformationServices.Controls, Version=" + assemblyVersion + ", Culture=neutral, PublicKeyToken=89845dcd8080cc91", false, SsisCustomPropertyExpressionType.None, context);
				ComponentTranslator.AddPropertyNode(component, "ReadWriteVariables", TypeCode.String, false, readWriteVariableString, "Specifies a comma-separated list of read/write variables.", string.Empty, "Microsoft.DataTransformationServices.Controls.ScriptUIWriteableVariablePickerDlg, Microsoft.DataTransformationServices.Controls, Version=" + assemblyVersion + ", Culture=neutral, PublicKeyToken=89845dcd8080cc91", false, SsisCustomPropertyExpressionType.None, context);
			}
			else
			{
				ComponentTranslator.AddPropertyNode(component, "ReadOnlyVariables", TypeCode.String, false, readOnlyVariableString, "Specifies a comma-separated list of read-only variables.", string.Empty, "Microsoft.SqlServer.Dts.Pipeline.ScriptUIVariablePickerDlg, Microsoft.SqlServer.TxScript, Version=" + assemblyVersion + ", Culture=neutral, PublicKeyToken=89845dcd8080cc91", false, SsisCustomPropertyExpressionType.None, context);
				ComponentTranslator.AddPropertyNode(component, "ReadWriteVariables", TypeCode.String, false, readWriteVariableString, "Specifies a comma-separated list of read/write variables.", string.Empty, "Microsoft.SqlServer.Dts.Pipeline.ScriptUIVariablePickerDlg, Microsoft.SqlServer.TxScript, Version=" + assemblyVersion + ", Culture=neutral, PublicKeyToken=89845dcd8080cc91", false, SsisCustomPropertyExpressionType.None, context);
			}

			// The breakpoint list is always written as an empty array with an element count of
			// zero.
			ComponentTranslator.AddPropertyNode(component, "BreakpointCollection", TypeCode.String, true, "<arrayElements arrayElementCount=\"0\"/>", "List of breakpoints present on the script.", "NOTBROWSABLE", string.Empty, false, SsisCustomPropertyExpressionType.None, true, context);

			// SQL17 and later write both an MD5 and a SHA1 checksum, SQL2014 writes only MD5, and
			// older versions write no checksum. UserComponentTypeName is written in every branch.
			if (context.SsisVersion >= SsisVersion.SQL17)
			{
				var checksum = GetMetadataChecksum(scriptProject, readOnlyVariableString, readWriteVariableString);
				var shaChecksum = GetMetadataShaChecksum(scriptProject, readOnlyVariableString, readWriteVariableString);
				ComponentTranslator.AddPropertyNode(component, "UserComponentTypeName", TypeCode.String, false, userComponentTypeName, string.Empty, string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
				ComponentTranslator.AddPropertyNode(component, "MetadataChecksum", TypeCode.String, false, checksum, "Checksum to match component metedata against compiled codes.", "NOTBROWSABLE", string.Empty, false, SsisCustomPropertyExpressionType.None, context);
				ComponentTranslator.AddPropertyNode(component, "MetadataShaChecksum", TypeCode.String, false, shaChecksum, "Checksum to match component metedata against compiled codes.", "NOTBROWSABLE", string.Empty, false, SsisCustomPropertyExpressionType.None, context);
			}
			else if (context.SsisVersion >= SsisVersion.SQL2014)
			{
				var checksum = GetMetadataChecksum(scriptProject, readOnlyVariableString, readWriteVariableString);
				ComponentTranslator.AddPropertyNode(component, "UserComponentTypeName", TypeCode.String, false, userComponentTypeName, string.Empty, string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
				ComponentTranslator.AddPropertyNode(component, "MetadataChecksum", TypeCode.String, false, checksum, "Checksum to match component metedata against compiled codes.", "NOTBROWSABLE", string.Empty, false, SsisCustomPropertyExpressionType.None, context);
			}
			else
			{
				ComponentTranslator.AddPropertyNode(component, "UserComponentTypeName", TypeCode.String, false, userComponentTypeName, string.Empty, string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
			}
		}

		private static string GetSsisAssemblyVersion(Context context)
		{
			string assemblyVersion;

			if (context.SsisVersion >= SsisVersion.SQLv14X)
			{
				assemblyVersion = "15.0.0.0";
			}

			if (context.SsisVersion == SsisVersion.SQL2017)
			{
				assemblyVersion = "14.0.0.0";
			}
			else if (context.SsisVersion == SsisVersion.SQLNext)
			{
				assemblyVersion = "13.0.0.0";
			}
			else if (context.SsisVersion == SsisVersion.SQL17)
			{
				assemblyVersion = "12.0.0.0";
			}
			else if (context.SsisVersion == SsisVersion.SQL2014)
			{
				assemblyVersion = "11.0.0.0";
			}
			else
			{
				assemblyVersion = "10.0.0.0";
			}

			return assemblyVersion;
		}

		/// <summary>
		/// Creates one SSIS connection entry per project connection and adds it to the component.
		/// The new ID is stored on the project's connection reference so that later steps can refer
		/// to it.
		/// </summary>
		public static void ProcessScriptConnections(AstComponentScriptProjectNode scriptProject, Component component, Context context)
		{
			foreach (var csConn in scriptProject.Connections)
			{
				var connectionNode = csConn.Connection;
				// The connection node's own Name is passed as the connection name, and the
				// description is left empty.
				Connection connection = ComponentTranslator.CreateConnection(connectionNode, connectionNode.Name, string.Empty, component, context);

				component.connections.Add(connection);
				csConn.ConnectionManagerId = connection.ID;
			}
		}

		/// <summary>
		/// Returns null and adds no input when the project has no input buffer. Callers pass that
		/// result on to ProcessScriptOutputBuffers, which then treats every output as asynchronous.
		/// </summary>
		public static Input ProcessScriptInputBuffer(AstSingleInTransformationNode node, AstComponentScriptProjectNode scriptProject, Component component, Context context)
		{
			Input input = null;

			if (scriptProject.InputBuffer != null)
			{

				// Columns are matched to upstream lineage by name through the two
				// CreateXxxInputColumnWithLineageLookup calls below.
				input = ComponentTranslator.TranslateInput(node.InputPath, scriptProject.InputBuffer.Name, component, string.Empty, context);
				foreach (var col in scriptProject.InputBuffer.Columns)
				{
					// Only the ReadOnly usage type produces a read-only column. Any other usage
					// value becomes a read-write column with both row dispositions set to NotUsed.
					if (col.UsageType == ScriptProjectInputBufferColumnUsageType.ReadOnly)
					{
						var inputColumn = ComponentTranslator.CreateReadOnlyInputColumnWithLineageLookup(input, col.Name, context);
						ValidateMappedInputBufferColumnType(node, scriptProject, context, inputColumn, col);
						// Tooltip annotations on the buffer column become the SSIS column
						// description.
						inputColumn.Description = col.CombineAnnotations(AnnotationType.ToolTip);
						input.inputColumns.Add(inputColumn);
					}
					else
					{
						var inputColumn = ComponentTranslator.CreateReadWriteInputColumnWithLineageLookup(input, col.Name, string.Empty, SsisRowDisposition.NotUsed, SsisRowDisposition.NotUsed, context);
						ValidateMappedInputBufferColumnType(node, scriptProject, context, inputColumn, col);
						inputColumn.Description = col.CombineAnnotations(AnnotationType.ToolTip);
						input.inputColumns.Add(inputColumn);
					}
				}
				component.inputs.Add(input);
				// The generated input ID is written back so the project node can refer to the SSIS
				// input.
				scriptProject.InputBuffer.InputId = input.ID;
			}

			return input;
		}

		/// <summary>
		/// Looks up the upstream output column by the input column's lineage id. When one exists,
		/// it converts the buffer column's declared database type to an SSIS type and reads the
		/// upstream column's SSIS type. When no upstream column is found, it does nothing.
		/// </summary>
		private static void ValidateMappedInputBufferColumnType(AstSingleInTransformationNode node, AstComponentScriptProjectNode scriptProject, Context context, InputColumn inputColumn, AstComponentScriptProjectInputBufferColumnNode inputBufferColumnNode)
		{
			var outputColumn = context.DataflowManager.GetOutputColumn(inputColumn.LineageId);
			if (outputColumn != null)
			{
				var ssisDataType = SsisDataTypeInformation.ConvertFromDbType(inputBufferColumnNode.DataType, inputBufferColumnNode.Length, inputBufferColumnNode.CodePage, inputBufferColumnNode.Precision, inputBufferColumnNode.Scale).SsisDataType;
				var upstreamSsisDataType = outputColumn.SsisDataType;
			}
		}

		/// <summary>
		/// Pairs node.DataflowOutputs[idx] with scriptProject.OutputBuffers[idx] by position. The
		/// loop runs over the node's output count, so the project must have at least that many
		/// output buffers in matching order.
		/// </summary>
		public static void ProcessScriptOutputBuffers(AstTransformationNode node, AstComponentScriptProjectNode scriptProject, Component component, Input input, Context context)
		{
			for (var idx = 0; idx < node.DataflowOutputs.Count; idx++)
			{
				var astOutputBuffer = scriptProject.OutputBuffers[idx];
				var astOutput = node.DataflowOutputs[idx];

				Output output;
				// A buffer is translated as synchronous, linked to the input, only when it is
				// marked synchronous and an input exists. Otherwise it is translated without an
				// input.
				if (input != null && astOutputBuffer.IsSynchronous)
				{
					output = ComponentTranslator.TranslateOutput(astOutput, component, context, false, astOutputBuffer.ExclusionGroup, input);
				}
				else
				{
					output = ComponentTranslator.TranslateOutput(astOutput, component, context, false, astOutputBuffer.ExclusionGroup);
				}

				foreach (var col in astOutputBuffer.Columns)
				{
					// The cast gives access to the type fields that ConvertFromDbType needs to
					// produce the SSIS type, length, code page, precision and scale.
					var columnNode = (AstDataflowColumnBaseNode)col;
					var ssisColumnInformation = SsisDataTypeInformation.ConvertFromDbType(columnNode.DataType, columnNode.Length, columnNode.CodePage, columnNode.Precision, columnNode.Scale);
					// Comparison flags are combined with bitwise OR starting from zero. For
					// example, flags 1 and 4 give 5, and no flags give 0. Column overrides are
					// found by output and column name.
					var outputColumn = ComponentTranslator.CreateOutputColumn(Utility.GetDataflowColumnOverrideNode(node, astOutput, col.Name), output, col.Name, col.CombineAnnotations(AnnotationType.ToolTip), ssisColumnInformation, col.SortKeyPosition, (int)col.ComparisonFlags.Aggregate((Ixvatro.Languages.Biml.Transformation.ComparisonFlags)0, (current, currentFlag) => current | currentFlag), 0, string.Empty, SsisRowDisposition.NotUsed, SsisRowDisposition.NotUsed, "0", 0, context);
					output.outputColumns.Add(outputColumn);
				}

				component.outputs.Add(output);
				// The generated output ID is written back onto the project's output buffer.
				astOutputBuffer.OutputId = output.ID;
			}
		}

		/// <summary>
		/// Packs the whole script project into one "arrayElements" element. Each file becomes
		/// consecutive entries: its path, then a UTF8 or UTF16LE marker on SQL2014 and later, then
		/// its text. The order of the Add calls below is the order of the entries, and the count
		/// attribute must match how many entries are added.
		/// </summary>
		public static XElement GetSourceCodeProperty(AstNamedNode node, string projectCoreName, AstComponentScriptProjectNode scriptProject, SsisVersion ssisVersion)
		{
			XElement sourceCodeData;

			// The key is the project node, core name and version. A later call with the same three
			// gets the cached element back, whatever node it passes.
			var cacheKey = new Tuple<AstComponentScriptProjectNode, string, SsisVersion>(scriptProject, projectCoreName, ssisVersion);
			if (!SourceCodeCache.TryGetValue(cacheKey, out sourceCodeData))
			{
				var projectFullName = scriptProject.ProjectFullName(projectCoreName);

				sourceCodeData = new XElement("arrayElements");
				if (ssisVersion >= SsisVersion.SQL2014)
				{
					// Each file gives 3 entries, with 8 fixed files at 3 entries each making 24,
					// plus app.config when settings exist. For example, 2 user files with settings
					// give 3*2+24+3 = 33.
					sourceCodeData.Add(
						new XAttribute("arrayElementCount",
							3 * scriptProject.Files.Count + // 3 per file..
							24 + // 24 for all of the bootstrap files
							(scriptProject.Settings.Count > 0 ? 3 : 0))); // 3 extra for settings
				}
				else
				{
					// Before SQL2014 there is no encoding marker and no MSBuild "Project" entry,
					// so each file gives 2 entries and 7 fixed files give 14. For example, 2 user
					// files with settings give 2*2+14+2 = 20.
					sourceCodeData.Add(
						new XAttribute("arrayElementCount",
							2 * scriptProject.Files.Count + // 2 per file..
							14 + // 14 for all of the bootstrap files
							(scriptProject.Settings.Count > 0 ? 2 : 0))); // 2 extra for settings
				}

				// The folder depends on the language, and it is lower-cased before SQL2014 to
				// match the lower-case file names used for those versions.
				var propertiesFolder = scriptProject.ScriptLanguage == ScriptProjectLanguage.CSharp
					? ssisVersion >= SsisVersion.SQL2014 ? "Properties" : "properties"
					: ssisVersion >= SsisVersion.SQL2014 ? "My Project" : "my project";

				var lang = scriptProject.ScriptLanguage == ScriptProjectLanguage.CSharp ? "cs" : "vb";

				// The two formats add the same files in a different order. The newer format also
				// includes the MSBuild project entry.
				if (ssisVersion >= SsisVersion.SQL2014)
				{
					AddSettings(ssisVersion, scriptProject, sourceCodeData, propertiesFolder, projectFullName);
					AddSettingsDesigner(ssisVersion, scriptProject, sourceCodeData, propertiesFolder, projectFullName, lang);
					AddMsBuildProjectFile(ssisVersion, scriptProject, projectCoreName, sourceCodeData, projectFullName);
					AddResources(ssisVersion, scriptProject, sourceCodeData, propertiesFolder, projectFullName);
					AddComponentWrapper(ssisVersion, scriptProject, sourceCodeData, node, projectFullName, lang);
					AddUserFiles(ssisVersion, scriptProject, sourceCodeData);
					AddProjectFile(ssisVersion, scriptProject, projectCoreName, sourceCodeData, projectFullName);
					AddResourcesDesigner(ssisVersion, scriptProject, sourceCodeData, propertiesFolder, projectFullName, lang);
					AddBufferWrapper(ssisVersion, scriptProject, sourceCodeData, projectFullName, lang);
					AddAppConfig(ssisVersion, scriptProject, sourceCodeData, projectFullName);
				}
				else
				{
					AddUserFiles(ssisVersion, scriptProject, sourceCodeData);
					AddResources(ssisVersion, scriptProject, sourceCodeData, propertiesFolder, projectFullName);
					AddSettingsDesigner(ssisVersion, scriptProject, sourceCodeData, propertiesFolder, projectFullName, lang);
					AddSettings(ssisVersion, scriptProject, sourceCodeData, propertiesFolder, projectFullName);
					AddProjectFile(ssisVersion, scriptProject, projectCoreName, sourceCodeData, projectFullName);
					AddResourcesDesigner(ssisVersion, scriptProject, sourceCodeData, propertiesFolder, projectFullName, lang);
					AddBufferWrapper(ssisVersion, scriptProject, sourceCodeData, projectFullName, lang);
					AddComponentWrapper(ssisVersion, scriptProject, sourceCodeData, node, projectFullName, lang);
					AddAppConfig(ssisVersion, scriptProject, sourceCodeData, projectFullName);
				}

				// The built element is stored and the same instance is returned to later callers
				// with an equal key.
				SourceCodeCache[cacheKey] = sourceCodeData;
			}
			return sourceCodeData;
		}

		/// <summary>
		/// Adds path, encoding marker and text for each user file. Before SQL2014, paths get a
		/// leading backslash and no marker is added.
		/// </summary>
		private static void AddUserFiles(SsisVersion ssisVersion, AstComponentScriptProjectNode scriptProject, XElement sourceCodeData)
		{
			var leadingEscapeCharacter = ssisVersion >= SsisVersion.SQL2014 ? string.Empty : "\\";
			foreach (var file in scriptProject.Files)
			{
				sourceCodeData.Add(GetArrayElement(ssisVersion, leadingEscapeCharacter + file.Path));
				AddUtf8Element(ssisVersion, sourceCodeData);
				sourceCodeData.Add(GetArrayElement(ssisVersion, file.Text));
			}
		}

		/// <summary>
		/// Called only on the SQL2014 and later path. It adds the fixed name "Project" with a
		/// UTF16LE marker, followed by the generated MSBuild content.
		/// </summary>
		private static void AddMsBuildProjectFile(SsisVersion ssisVersion, AstComponentScriptProjectNode scriptProject, string projectCoreName, XElement sourceCodeData, string projectFullName)
		{
			sourceCodeData.Add(GetArrayElement(ssisVersion, "Project"));
			AddUtf16LeElement(ssisVersion, sourceCodeData);

			sourceCodeData.Add(GetArrayElement(ssisVersion, scriptProject.GenerateMSBuildFileContent(projectFullName, projectCoreName, ssisVersion)));
		}

		/// <summary>
		/// The project file entry is named by the project's full name and written with the UTF16LE
		/// marker instead of UTF8.
		/// </summary>
		private static void AddProjectFile(SsisVersion ssisVersion, AstComponentScriptProjectNode scriptProject, string projectCoreName, XElement sourceCodeData, string projectFullName)
		{
			var leadingEscapeCharacter = ssisVersion >= SsisVersion.SQL2014 ? string.Empty : "\\";
			sourceCodeData.Add(GetArrayElement(ssisVersion, leadingEscapeCharacter + scriptProject.ProjectFullName(projectCoreName)));
			AddUtf16LeElement(ssisVersion, sourceCodeData);
			sourceCodeData.Add(GetArrayElement(ssisVersion, scriptProject.GenerateProjectFileContent(projectFullName, ssisVersion, scriptProject.TargetFrameworkVersion)));
		}

		/// <summary>
		/// Adds app.config only when the project has settings. This matches the conditional extra
		/// entries in the count computed in GetSourceCodeProperty.
		/// </summary>
		private static void AddAppConfig(SsisVersion ssisVersion, AstComponentScriptProjectNode scriptProject, XElement sourceCodeData, string projectFullName)
		{
			var leadingEscapeCharacter = ssisVersion >= SsisVersion.SQL2014 ? string.Empty : "\\";
			if (scriptProject.Settings.Count > 0)
			{
				sourceCodeData.Add(GetArrayElement(ssisVersion, leadingEscapeCharacter + "app.config"));
				AddUtf8Element(ssisVersion, sourceCodeData);
				sourceCodeData.Add(GetArrayElement(ssisVersion, scriptProject.GenerateAppConfigFileContent(projectFullName, ssisVersion)));
			}
		}

		/// <summary>
		/// Tells the wrapper generator whether the node is a source component. The file name is
		/// capitalised from SQL2014 and lower-case before.
		/// </summary>
		private static void AddComponentWrapper(SsisVersion ssisVersion, AstComponentScriptProjectNode scriptProject, XElement sourceCodeData, AstNamedNode node, string projectFullName, string lang)
		{
			var leadingEscapeCharacter = ssisVersion >= SsisVersion.SQL2014 ? string.Empty : "\\";
			sourceCodeData.Add(GetArrayElement(ssisVersion, leadingEscapeCharacter + (ssisVersion >= SsisVersion.SQL2014 ? "ComponentWrapper." : "componentwrapper.") + lang));
			AddUtf8Element(ssisVersion, sourceCodeData);
			sourceCodeData.Add(GetArrayElement(ssisVersion, scriptProject.GenerateComponentWrapperDesignerFileContent(projectFullName, ssisVersion, node is AstScriptComponentSourceNode)));
		}

		private static void AddBufferWrapper(SsisVersion ssisVersion, AstComponentScriptProjectNode scriptProject, XElement sourceCodeData, string projectFullName, string lang)
		{
			var leadingEscapeCharacter = ssisVersion >= SsisVersion.SQL2014 ? string.Empty : "\\";
			sourceCodeData.Add(GetArrayElement(ssisVersion, leadingEscapeCharacter + (ssisVersion >= SsisVersion.SQL2014 ? "BufferWrapper." : "bufferwrapper.") + lang));
			AddUtf8Element(ssisVersion, sourceCodeData);
			sourceCodeData.Add(GetArrayElement(ssisVersion, scriptProject.GenerateBufferWrapperDesignerFileContent(projectFullName, ssisVersion)));
		}

		/// <summary>
		/// Settings, settings designer, resources and resources designer are all placed under the
		/// properties folder chosen by the caller. The file-name case follows the version.
		/// </summary>
		private static void AddSettings(SsisVersion ssisVersion, AstComponentScriptProjectNode scriptProject, XElement sourceCodeData, string propertiesFolder, string projectFullName)
		{
			var leadingEscapeCharacter = ssisVersion >= SsisVersion.SQL2014 ? string.Empty : "\\";
			sourceCodeData.Add(GetArrayElement(ssisVersion, leadingEscapeCharacter + propertiesFolder + (ssisVersion >= SsisVersion.SQL2014 ? @"\Settings.settings" : @"\settings.settings")));
			AddUtf8Element(ssisVersion, sourceCodeData);
			sourceCodeData.Add(GetArrayElement(ssisVersion, scriptProject.GenerateSettingsFileContent(projectFullName, ssisVersion)));
		}

		private static void AddSettingsDesigner(SsisVersion ssisVersion, AstComponentScriptProjectNode scriptProject, XElement sourceCodeData, string propertiesFolder, string projectFullName, string lang)
		{
			var leadingEscapeCharacter = ssisVersion >= SsisVersion.SQL2014 ? string.Empty : "\\";
			sourceCodeData.Add(GetArrayElement(ssisVersion, leadingEscapeCharacter + propertiesFolder + (ssisVersion >= SsisVersion.SQL2014 ? @"\Settings.Designer." : @"\settings.designer.") + lang));
			AddUtf8Element(ssisVersion, sourceCodeData);
			sourceCodeData.Add(GetArrayElement(ssisVersion, scriptProject.GenerateSettingsDesignerFileContent(projectFullName, ssisVersion)));
		}

		private static void AddResources(SsisVersion ssisVersion, AstComponentScriptProjectNode scriptProject, XElement sourceCodeData, string propertiesFolder, string projectFullName)
		{
			var leadingEscapeCharacter = ssisVersion >= SsisVersion.SQL2014 ? string.Empty : "\\";
			sourceCodeData.Add(GetArrayElement(ssisVersion, leadingEscapeCharacter + propertiesFolder + (ssisVersion >= SsisVersion.SQL2014 ? @"\Resources.resx" : @"\resources.resx")));
			AddUtf8Element(ssisVersion, sourceCodeData);
			sourceCodeData.Add(GetArrayElement(ssisVersion, scriptProject.GenerateResourcesFileContent(projectFullName, ssisVersion)));
		}

		private static void AddResourcesDesigner(SsisVersion ssisVersion, AstComponentScriptProjectNode scriptProject, XElement sourceCodeData, string propertiesFolder, string projectFullName, string lang)
		{
			var leadingEscapeCharacter = ssisVersion >= SsisVersion.SQL2014 ? string.Empty : "\\";
			sourceCodeData.Add(GetArrayElement(ssisVersion, leadingEscapeCharacter + propertiesFolder + (ssisVersion >= SsisVersion.SQL2014 ? @"\Resources.Designer." : @"\resources.designer.") + lang));
			AddUtf8Element(ssisVersion, sourceCodeData);
			sourceCodeData.Add(GetArrayElement(ssisVersion, scriptProject.GenerateResourcesDesignerFileContent(projectFullName, ssisVersion)));
		}

		/// <summary>
		/// Adds the encoding marker only from SQL2014 on. Older formats have no marker, which is
		/// why they count 2 entries per file.
		/// </summary>
		private static void AddUtf8Element(SsisVersion ssisVersion, XElement element)
		{
			if (ssisVersion >= SsisVersion.SQL2014)
			{
				element.Add(GetArrayElement(ssisVersion, "UTF8"));
			}
		}

		private static void AddUtf16LeElement(SsisVersion ssisVersion, XElement element)
		{
			if (ssisVersion >= SsisVersion.SQL2014)
			{
				element.Add(GetArrayElement(ssisVersion, "UTF16LE"));
			}
		}

		/// <summary>
		/// Compiles the script project into a randomly named temp folder and returns a two-entry
		/// array holding the assembly file name and its base64 bytes. On a compile error it reports
		/// each error to the validation reporter and throws AlreadyReportedValidationException.
		/// </summary>
		public static XElement GetBinaryCodeProperty(AstNamedNode node, string projectCoreName, AstComponentScriptProjectNode scriptProject, Context context)
		{
			// The path is chosen on every call. The folder itself is created only on a cache miss.
			var tempDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			try
			{
				XElement binaryCodeData;

				var cacheKey = new Tuple<AstComponentScriptProjectNode, string, SsisVersion>(scriptProject, projectCoreName, context.SsisVersion);
				if (!BinaryCodeCache.TryGetValue(cacheKey, out binaryCodeData))
				{
					binaryCodeData = new XElement("arrayElements");
					binaryCodeData.Add(new XAttribute("arrayElementCount", 2));

					Directory.CreateDirectory(tempDir);
					var assemblyPath = Path.Combine(tempDir, scriptProject.ProjectFullName(projectCoreName) + ".dll");
					// The build is told whether the node is a source component, in the same way as
					// the component wrapper in the source code property.
					var result = scriptProject.BuildScriptProject(projectCoreName, tempDir, assemblyPath, context.SsisVersion, node is AstScriptComponentSourceNode);
					// Compiler errors are reported to the validation reporter, and translation then
					// stops without reading the assembly path.
					if (result.Errors.HasErrors)
					{
						foreach (CompilerError error in result.Errors)
						{
							context.RunnableContext.ValidationReporter.Report(new ValidationItem(error));
						}

						throw new AlreadyReportedValidationException();
					}

					// The first entry is the assembly file name, matching the name used for
					// assemblyPath. The second is the file at result.PathToAssembly, read fully
					// and base64-encoded.
					binaryCodeData.Add(GetArrayElement(context.SsisVersion, scriptProject.ProjectFullName(projectCoreName) + ".dll"));
					binaryCodeData.Add(GetArrayElement(context.SsisVersion, Convert.ToBase64String(File.ReadAllBytes(result.PathToAssembly))));

					BinaryCodeCache[cacheKey] = binaryCodeData;
				}
				return binaryCodeData;
			}
			finally
			{
				try
				{
					// Runs on success, on a cache hit and on an exception alike. On a cache hit
					// the folder was never created, so Delete throws and the catch below absorbs
					// it.
					Directory.Delete(tempDir, true);
				}
				catch (Exception)
				{
					// This is just to clean up files since temp will be removed on reboot.
				}

			}
		}

		/// <summary>
		/// Wraps one string as an arrayElement with dataType System.String. From SQL2014 the
		/// content is added as plain text. Older versions wrap it in a CDATA string, pass it
		/// through Utility.ProtectXmlFromEscapeCharacters, and add the result as text.
		/// </summary>
		private static XElement GetArrayElement(SsisVersion ssisVersion, string content)
		{
			var element = new XElement("arrayElement");
			element.Add(new XAttribute("dataType", "System.String"));

			if (ssisVersion >= SsisVersion.SQL2014)
			{
				element.Add(content);
			}
			else
			{
				element.Add(Utility.ProtectXmlFromEscapeCharacters(new XCData(content).ToString()));
			}
			return element;
		}

		/// <summary>
		/// Produces the MD5 form of the metadata checksum used for the MetadataChecksum property.
		/// </summary>
		private static string GetMetadataChecksum(AstComponentScriptProjectNode scriptProject, string readOnlyVariables, string readWriteVariables)
		{
			var md5 = System.Security.Cryptography.MD5.Create();
			return GetMetadataChecksumInternal(scriptProject, readOnlyVariables, readWriteVariables, md5);
		}

		/// <summary>
		/// Produces the SHA1 form used for MetadataShaChecksum. The input string is the same one
		/// used for MD5.
		/// </summary>
		private static string GetMetadataShaChecksum(AstComponentScriptProjectNode scriptProject, string readOnlyVariables, string readWriteVariables)
		{
			var sha = System.Security.Cryptography.SHA1.Create();
			return GetMetadataChecksumInternal(scriptProject, readOnlyVariables, readWriteVariables, sha);
		}

		/// <summary>
		/// Concatenates the variable lists, connection names, input buffer and each output buffer
		/// with their columns, then hashes the result. For example, with ROVars "User::A", no RW
		/// vars, connection "Src", input "In" with columns X and Y, and output "Out" with column Z,
		/// the string is "ROVars=User::ARWVars=Conn=Src;Input=In-X;Y;Output=Out-Z;". Any change to
		/// this format or order changes the checksum.
		/// </summary>
		private static string GetMetadataChecksumInternal(AstComponentScriptProjectNode scriptProject, string readOnlyVariables, string readWriteVariables, System.Security.Cryptography.HashAlgorithm hashAlgorithm)
		{
			var metadataString = new System.Text.StringBuilder();

			metadataString.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "ROVars={0}", readOnlyVariables));
			metadataString.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "RWVars={0}", readWriteVariables));

			metadataString.Append("Conn=");
			foreach (var conn in scriptProject.Connections)
			{
				metadataString.Append(conn.Connection.Name);
				metadataString.Append(";");
			}

			// The Input section is left out entirely when there is no input buffer.
			if (scriptProject.InputBuffer != null)
			{
				metadataString.Append("Input=");
				metadataString.Append(scriptProject.InputBuffer.Name);
				metadataString.Append("-");
				foreach (var col in scriptProject.InputBuffer.Columns)
				{
					metadataString.Append(col.Name);
					metadataString.Append(";");
				}
			}

			foreach (var output in scriptProject.OutputBuffers)
			{
				metadataString.Append("Output=");
				metadataString.Append(output.Name);
				metadataString.Append("-");
				foreach (var col in output.Columns)
				{
					metadataString.Append(col.Name);
					metadataString.Append(";");
				}
			}

			// The bytes come from Encoding.Default, so non-ASCII names hash according to the
			// platform's default encoding.
			var hash = hashAlgorithm.ComputeHash(System.Text.Encoding.Default.GetBytes(metadataString.ToString()));
			var hex = new System.Text.StringBuilder();

			// Each byte is written as two lower-case hex digits, so MD5 yields 32 characters and
			// SHA1 yields 40.
			for (var i = 0; i < hash.Length; i++)
			{
				hex.Append(hash[i].ToString("x2", System.Globalization.CultureInfo.InvariantCulture));
			}

			return hex.ToString();
		}

		/// <summary>
		/// Holds compiled assembly arrays for the life of the process. Nothing shown clears it.
		/// </summary>
		private static readonly Dictionary<Tuple<AstComponentScriptProjectNode, string, SsisVersion>, XElement> BinaryCodeCache = new Dictionary<Tuple<AstComponentScriptProjectNode, string, SsisVersion>, XElement>();

		/// <summary>
		/// Holds packed source arrays under the same kind of key as BinaryCodeCache. Entries are
		/// compared by Tuple equality over the project node, core name and version.
		/// </summary>
		private static readonly Dictionary<Tuple<AstComponentScriptProjectNode, string, SsisVersion>, XElement> SourceCodeCache = new Dictionary<Tuple<AstComponentScriptProjectNode, string, SsisVersion>, XElement>();
	}
}
