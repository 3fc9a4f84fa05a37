/*
 * Turns a Biml script task into an SSIS executable whose object data is a ScriptProject XML
 * element. That element holds the project's source files, generated settings, resource and project
 * files, and the compiled assembly as Base64. Translate rejects SSIS 2005 targets with a reported
 * error. TranslateScriptTask then builds the base executable and asks GetObjectData for the XML.
 * GetObjectData keeps a static cache, so only a cache miss reaches CreateObjectData, which writes
 * the items, compiles the project in a temporary folder and embeds the DLL.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.Components;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Translator.Tasks
{
	internal static class ScriptTranslator
	{
		/// <summary>
		/// For an Ssis2005 target the error is reported through the validation reporter first.
		/// AlreadyReportedValidationException then stops translation without a second report. Nodes
		/// of any other type give null.
		/// </summary>
		[AstToSsisTranslator(typeof(AstScriptTaskNode))]
		public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
		{
			if (node is AstScriptTaskNode scriptTask)
			{
				if (context.SsisVersion == SsisVersion.Ssis2005)
				{
					context.RunnableContext.ValidationReporter.Report(node, Severity.Error, "Node {0}: Script Tasks are not presently supported for SSIS 2005 targets.", scriptTask.Name);
					throw new AlreadyReportedValidationException();
				}
				else
				{
					return ScriptTranslator.TranslateScriptTask(scriptTask, parentItem, context);
				}
			}
			return null;
		}

		/// <summary>
		/// This cache is shared by every call for the life of the process. The key's second item
		/// joins the core name and version with a bar. For example, ScriptMain and Ssis2016 give
		/// "ScriptMain|Ssis2016", so one project built for two targets is stored twice.
		/// </summary>
		private static readonly Dictionary<Tuple<AstTaskScriptProjectNode, string, string, string>, XElement> ObjectDataCache = new Dictionary<Tuple<AstTaskScriptProjectNode, string, string, string>, XElement>();

		public static IExecutable TranslateScriptTask(AstScriptTaskNode node, IFrameworkItem parentItem, Context context)
		{
			LogEvent le = null;
			try
			{
				le = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", new string[]
				{
					"AstScriptTaskNode",
					node.ScopedName
				});
				// The materialized project and core name are read once and passed on, so the cache
				// key and the build see the same values.
				var scriptProject = node.MaterializedScriptProject;
				var projectCoreName = node.ProjectCoreName;

				var ssisTask = ExecutableTranslator.TranslateTaskNode(node, parentItem, context);
				var objectData = GetObjectData(node, context, scriptProject, projectCoreName);
				// The cached XElement is serialized to a string here, so the executable gets text
				// rather than the element that later cache hits share.
				ssisTask.ObjectData = new UnencodedXml(objectData.ToString());

				return ssisTask;
			}
			finally
			{
				le.LogEnd();
			}
		}

		private static XElement GetObjectData(AstScriptTaskNode node, Context context, AstTaskScriptProjectNode scriptProject, string projectCoreName)
		{
			// ProcessVariables merges the node's variable lists with the project's. The results
			// serve both as cache-key parts and as attributes, so tasks that share a project but
			// differ in variables get separate entries.
			string readOnlyVariables = ScriptComponentUtility.ProcessVariables(node.ReadOnlyVariables, scriptProject.ReadOnlyVariables);
			string readWriteVariables = ScriptComponentUtility.ProcessVariables(node.ReadWriteVariables, scriptProject.ReadWriteVariables);

			var key = new Tuple<AstTaskScriptProjectNode, string, string, string>(scriptProject, projectCoreName + "|" + context.SsisVersion.ToString(), readOnlyVariables, readWriteVariables);
			// On a miss the element is built, including a full compile, and stored. On a hit the
			// stored element is returned without rebuilding.
			if (!ScriptTranslator.ObjectDataCache.TryGetValue(key, out XElement objectData))
			{
				objectData = CreateObjectData(context, scriptProject, projectCoreName, readOnlyVariables, readWriteVariables);
				ScriptTranslator.ObjectDataCache[key] = objectData;
			}

			return objectData;
		}

		private static XElement CreateObjectData(Context context, AstTaskScriptProjectNode scriptProject, string projectCoreName, string readOnlyVariables, string readWriteVariables)
		{
			// The ScriptProject element is built in memory and then compiled in a randomly named
			// temp folder. The finally block deletes that folder on success, on reported errors or
			// on an exception, and it swallows any failure of the delete itself.
			var targetVersion = context.SsisVersion;
			XElement retOE;
			string folderName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			try
			{
				// These flags choose the version-specific values below. For Ssis2012, useSsis2017
				// and useSsis2016 are false and useDotnet is true. That gives VSTAMajorVersion 3,
				// minor 0, no leading backslash on item names, and variable attributes only when
				// they are non-empty. For Ssis2016 useDotnet is false, the major version is 14 and
				// variable attributes are always written. Below Ssis2012 both version numbers come
				// from the project, and names start with a backslash.
				bool useSsis2017 = targetVersion >= SsisVersion.Ssis2017;
				bool useSsis2016 = targetVersion >= SsisVersion.Ssis2016;
				bool useDotnet = !useSsis2016 && targetVersion >= SsisVersion.Ssis2012;
				string dotName = targetVersion >= SsisVersion.Ssis2012 ? string.Empty : @"\";
				string projectFullName = scriptProject.ProjectFullName(projectCoreName);

				retOE = new XElement("ScriptProject");
				retOE.Add(new XAttribute("Name", projectCoreName));
				retOE.Add(new XAttribute("VSTAMajorVersion",
						(useSsis2017 ? 15 :
						(useSsis2016 ? 14 :
						(useDotnet ? 3 : scriptProject.VstaMajorVersion)))));
				retOE.Add(new XAttribute("VSTAMinorVersion",
						(useSsis2016 || useDotnet ? 0 : scriptProject.VstaMinorVersion)));
				retOE.Add(new XAttribute("Language",
						(scriptProject.ScriptLanguage == ScriptProjectLanguage.CSharp ? "CSharp" : "VisualBasic")));
				// EntryPoint is always written for targets below Ssis2012, and for newer targets
				// only when it is not Main.
				if (targetVersion < SsisVersion.Ssis2012 || scriptProject.EntryPoint != "Main")
				{
					retOE.Add(new XAttribute("EntryPoint", scriptProject.EntryPoint));
				}
				if (!useDotnet || !String.IsNullOrEmpty(readOnlyVariables))
				{
					retOE.Add(new XAttribute("ReadOnlyVariables", readOnlyVariables));
				}
				if (!useDotnet || !String.IsNullOrEmpty(readWriteVariables))
				{
					retOE.Add(new XAttribute("ReadWriteVariables", readWriteVariables));
				}

				// Each project file becomes a ProjectItem. Its text is wrapped in CDATA,
				// serialized, and passed through Utility.ProtectXmlFromEscapeCharacters before
				// being added as content.
				foreach (AstScriptProjectFileBaseNode csFile in scriptProject.Files)
				{
					XElement csFileOE = new XElement("ProjectItem");
					csFileOE.Add(new XAttribute("Name", dotName + csFile.Path));
					AddUtf8Element(context, csFileOE);
					csFileOE.Add(Utility.ProtectXmlFromEscapeCharacters(new XCData(csFile.Text).ToString()));
					retOE.Add(csFileOE);
				}

				// C# projects place settings and resources under Properties with .cs designer
				// files, and Visual Basic projects under My Project with .vb. For example, a C#
				// Ssis2012 target gets Properties\Settings.Designer.cs, an Ssis2016 target gets
				// Properties\settings.designer.cs, and a pre-2012 target gets
				// \Properties\settings.designer.cs.
				var propName = scriptProject.ScriptLanguage == ScriptProjectLanguage.CSharp ? "Properties" : "My Project";
				var ext = scriptProject.ScriptLanguage == ScriptProjectLanguage.CSharp ? "cs" : "vb";

				var settingsProjectItem = new XElement("ProjectItem");
				AddUtf8Element(context, settingsProjectItem);
				settingsProjectItem.Add(new XAttribute("Name", dotName + propName + (useDotnet ? "\\Settings.settings" : "\\settings.settings")));
				settingsProjectItem.Add(Utility.ProtectXmlFromEscapeCharacters(new XCData(scriptProject.GenerateSettingsFileContent(projectFullName, context.SsisVersion)).ToString()));
				retOE.Add(settingsProjectItem);

				var settingsDesignerProjectItem = new XElement("ProjectItem");
				AddUtf8Element(context, settingsDesignerProjectItem);
				settingsDesignerProjectItem.Add(new XAttribute("Name", dotName + propName + (useDotnet ? "\\Settings.Designer." : "\\settings.designer.") + ext));
				settingsDesignerProjectItem.Add(Utility.ProtectXmlFromEscapeCharacters(new XCData(scriptProject.GenerateSettingsDesignerFileContent(projectFullName, context.SsisVersion)).ToString()));
				retOE.Add(settingsDesignerProjectItem);

				// app.config is emitted only when the project defines at least one setting.
				if (scriptProject.Settings.Count > 0)
				{
					var configFileProjectItem = new XElement("ProjectItem");
					AddUtf8Element(context, configFileProjectItem);
					configFileProjectItem.Add(new XAttribute("Name", dotName + "app.config"));
					configFileProjectItem.Add(Utility.ProtectXmlFromEscapeCharacters(new XCData(scriptProject.GenerateAppConfigFileContent(projectFullName, context.SsisVersion)).ToString()));
					retOE.Add(configFileProjectItem);
				}

				var resourcesProjectItem = new XElement("ProjectItem");
				AddUtf8Element(context, resourcesProjectItem);
				resourcesProjectItem.Add(new XAttribute("Name", dotName + propName + (useDotnet ? "\\Resources.resx" : "\\resources.resx")));
				resourcesProjectItem.Add(Utility.ProtectXmlFromEscapeCharacters(new XCData(scriptProject.GenerateResourcesFileContent(projectFullName, context.SsisVersion)).ToString()));
				retOE.Add(resourcesProjectItem);

				var resourcesDesignerProjectItem = new XElement("ProjectItem");
				AddUtf8Element(context, resourcesDesignerProjectItem);
				resourcesDesignerProjectItem.Add(new XAttribute("Name", dotName + propName + (useDotnet ? "\\Resources.Designer." : "\\resources.designer.") + ext));
				resourcesDesignerProjectItem.Add(Utility.ProtectXmlFromEscapeCharacters(new XCData(scriptProject.GenerateResourcesDesignerFileContent(projectFullName, context.SsisVersion)).ToString()));
				retOE.Add(resourcesDesignerProjectItem);

				// The project file and the MSBuild item are tagged UTF16LE, unlike the UTF8 tag on
				// the other items. Below Ssis2012 neither helper adds an Encoding attribute.
				var projectProjectItem = new XElement("ProjectItem");
				AddUtf16LeElement(context, projectProjectItem);
				projectProjectItem.Add(new XAttribute("Name", dotName + projectFullName));
				projectProjectItem.Add(Utility.ProtectXmlFromEscapeCharacters(new XCData(scriptProject.GenerateProjectFileContent(projectFullName, context.SsisVersion, scriptProject.TargetFrameworkVersion)).ToString()));
				retOE.Add(projectProjectItem);

				// The item named Project, without the dotName prefix, exists only for Ssis2012 and
				// later targets.
				if (targetVersion >= SsisVersion.Ssis2012)
				{
					var msbuildProjectItem = new XElement("ProjectItem");
					AddUtf16LeElement(context, msbuildProjectItem);
					msbuildProjectItem.Add(new XAttribute("Name", "Project"));
					msbuildProjectItem.Add(Utility.ProtectXmlFromEscapeCharacters(new XCData(scriptProject.GenerateMSBuildFileContent(projectFullName, projectCoreName, context.SsisVersion)).ToString()));
					retOE.Add(msbuildProjectItem);
				}

				Directory.CreateDirectory(folderName);
				string outputAssemblyPath = Path.Combine(folderName, projectFullName + ".dll");

				// The build writes projectFullName.dll into the temp folder. If it fails, the
				// exception below means the element built so far is neither returned nor cached.
				var result = scriptProject.BuildScriptProject(projectCoreName, folderName, outputAssemblyPath, context.SsisVersion, false);

				if (result.Errors.HasErrors)
				{
					foreach (CompilerError error in result.Errors)
					{
						// Names inside the temp folder lose that folder prefix, so errors show
						// project-relative paths rather than the random location. Every error is
						// then prefixed with the script project's name and reported, and one
						// AlreadyReportedValidationException follows the whole list.
						if (error.FileName.StartsWith(folderName, StringComparison.OrdinalIgnoreCase))
						{
							error.FileName = $"In Script Project '{scriptProject.Name}': " + error.FileName.Substring(folderName.Length);
						}
						else
						{
							error.FileName = $"In Script Project '{scriptProject.Name}': " + error.FileName;
						}

						context.RunnableContext.ValidationReporter.Report(new ValidationItem(error));
					}

					throw new AlreadyReportedValidationException();
				}

				// The DLL is read from result.PathToAssembly and embedded as Base64. The item name
				// is always the bin\release path built from projectFullName, whatever path the
				// build actually used.
				var assemblyProjectItem = new XElement("BinaryItem");
				assemblyProjectItem.Add(new XAttribute("Name",
						string.Format(System.Globalization.CultureInfo.InvariantCulture, @"\bin\release\{0}.dll", projectFullName)));
				assemblyProjectItem.Add(Convert.ToBase64String(File.ReadAllBytes(result.PathToAssembly)));
				retOE.Add(assemblyProjectItem);
			}
			finally
			{
				try
				{
					Directory.Delete(folderName, true);
				}
				catch (Exception)
				{
				}
			}

			return retOE;
		}

		/// <summary>
		/// Both encoding helpers add an Encoding attribute only for Ssis2012 and later, and
		/// otherwise leave the element unchanged.
		/// </summary>
		private static void AddUtf8Element(Context context, XElement element)
		{
			if (context.SsisVersion >= SsisVersion.Ssis2012)
			{
				element.Add(new XAttribute("Encoding", "UTF8"));
			}
		}

		private static void AddUtf16LeElement(Context context, XElement element)
		{
			if (context.SsisVersion >= SsisVersion.Ssis2012)
			{
				element.Add(new XAttribute("Encoding", "UTF16LE"));
			}
		}
	}
}
