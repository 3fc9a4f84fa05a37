/*
 * Compiler phase that takes an AstIR, checks and defaults its SSIS compiler settings, and writes
 * every emitted package to disk as sorted, pretty-printed and optionally encrypted XML. Execute
 * first registers projects with a ProjectManager, then trims expression properties and registers
 * each emitted package. Next it optionally cleans every project folder. Only then does it emit
 * each project's packages and save the project. While packages are emitted,
 * CreatePackageConfigurations gathers configuration file contents in _configurationsToEmit, keyed
 * by file name, and EmitConfigurations writes them all once every project has been saved. The four
 * XSLT sorts are loaded lazily from embedded resources into static fields shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Ixvatro.Biml.DataflowEngine.DataflowGraphs;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Translator;
using Ixvatro.Biml.SsisEmitter.Translator.Containers;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.FileFormat;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Encryption;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.LicenseKeys;

namespace Ixvatro.Biml.SsisEmitter
{
    [PhaseFriendlyName("SsisTranslatorPhase")]
    public class SsisTranslatorPhase : BasicPhase
    {
        /// <summary>
        /// These static caches stay null until the matching property below first loads the embedded
        /// XSLT, and are then reused by every phase instance.
        /// </summary>
        private static XslCompiledTransform _sortTransform;
        private static XslCompiledTransform _sortTransform2012;
        private static XslCompiledTransform _sortNodesTransform;
        private static XslCompiledTransform _sortAttributesTransform;

        /// <summary>
        /// Maps a configuration file name to the lines it will contain, filled across all packages
        /// of one Execute; the HashSet collapses identical lines into one.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _configurationsToEmit;

        /// <summary>
        /// On first access the transform is loaded and stored in the static field; later accesses
        /// return the cached instance.
        /// </summary>
        private XslCompiledTransform SortTransform => _sortTransform ??
            (_sortTransform = LoadXslCompiledTransform("Ixvatro.Biml.SsisEmitter.Content.SortPackage.xslt"));
        private XslCompiledTransform SortTransform2012 => _sortTransform2012 ??
            (_sortTransform2012 = LoadXslCompiledTransform("Ixvatro.Biml.SsisEmitter.Content.SortPackage2012.xslt"));
        private XslCompiledTransform SortNodesTransform => _sortNodesTransform ??
            (_sortNodesTransform = LoadXslCompiledTransform("Ixvatro.Biml.SsisEmitter.Content.SortNodes.xslt"));
        private XslCompiledTransform SortAttributesTransform => _sortAttributesTransform ??
            (_sortAttributesTransform = LoadXslCompiledTransform("Ixvatro.Biml.SsisEmitter.Content.SortAttributes.xslt"));

        /// <summary>
        /// Create a AstToSsis Phase. 
        /// </summary>
        /// <param name="workflowUniqueName"></param>
        /// <param name="runnableContext"></param>
        public SsisTranslatorPhase(string workflowUniqueName, RunnableContext runnableContext)
            : this(workflowUniqueName, runnableContext, null) { }

        /// <summary>
        /// The condition is handed to the base phase and checked by EvaluateCondition at the start
        /// of Execute.
        /// </summary>
        public SsisTranslatorPhase(string workflowUniqueName, RunnableContext runnableContext, string condition)
            : base(workflowUniqueName, runnableContext, condition)
        {
            _configurationsToEmit = new Dictionary<string, HashSet<string>>();
        }

        /// <summary>
        /// If the named resource is missing from the assembly, the returned transform is never
        /// loaded.
        /// </summary>
        private static XslCompiledTransform LoadXslCompiledTransform(string resourcePath)
        {
            XslCompiledTransform transform = new XslCompiledTransform();
            var stream = typeof(SsisTranslatorPhase).Assembly.GetManifestResourceStream(resourcePath);
            if (stream != null)
            {
                transform.Load(XmlReader.Create(stream));
            }

            return transform;
        }

        public override string Name => "SsisTranslatorPhase";

        public override Type InputIRType => typeof(AstIR);

        /// <summary>
        /// Every path returns predecessorIR itself; the phase's results are the files written to
        /// disk and the messages reported.
        /// </summary>
        public override IIR Execute(IIR predecessorIR)
        {
            if (!EvaluateCondition(predecessorIR) || IsPhaseDisabled(predecessorIR.CompilerSettings))
                return predecessorIR;

            // VariableTranslator.Cleanup runs before translation, and runs again at the end only
            // when aggressive cleanup is licensed.
            VariableTranslator.Cleanup();

            // Input that is not an AstIR passes through untouched.
            AstIR ir = predecessorIR as AstIR;
            if (ir != null)
            {
                // The previous flag value is saved here and written back after configurations are
                // emitted.
                bool existingSetting = VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems;

                VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = true;

                // SsisVersion and TargetPath have no default and are reported as Fatal.
                // SsisDeploymentModel and CleanOutputFolder are defaulted with a Message.
                if (!ir.CompilerSettings.ContainsKey("SsisVersion"))
                {
                    RunnableContext.ValidationReporter.Report(null, Severity.Fatal, ValidationCode.BimlInterfaceItemsMissing, "Internal Error: Could not find required compiler setting SsisVersion. Please contact Ixvatro Support for more information.", "Please contact Ixvatro Support");
                }

                if (!ir.CompilerSettings.ContainsKey("SsisDeploymentModel"))
                {
                    ir.CompilerSettings["SsisDeploymentModel"] = SsisDeploymentModel.Package;
                    RunnableContext.ValidationReporter.Report(null, Severity.Message, ValidationCode.SettingNotSpecified, "Compiler setting SsisDeploymentModel was not specified, defaulting to Package deployment model.", "Specify CompilerSetting SsisDeploymentModel as either Package or Project.");
                }

                if (!ir.CompilerSettings.ContainsKey("TargetPath"))
                {
                    RunnableContext.ValidationReporter.Report(null, Severity.Fatal, ValidationCode.BimlInterfaceItemsMissing, "Internal Error: Could not find required compiler setting TargetPath. Please contact Ixvatro Support for more information.", "Please contact Ixvatro Support");
                }

                if (!ir.CompilerSettings.ContainsKey("CleanOutputFolder"))
                {
                    ir.CompilerSettings["CleanOutputFolder"] = false;
                    RunnableContext.ValidationReporter.Report(null, Severity.Message, ValidationCode.SettingNotSpecified, "Compiler setting CleanOutputFolder was not specified, defaulting to false.", "Specify CompilerSetting CleanOutputFolder as either true or false.");
                }

                // This check follows all four setting checks, so every missing required setting is
                // reported before the phase stops.
                if (RunnableContext.ValidationReporter.HasFatalErrors)
                    return predecessorIR;

                // The PackageConfigurationPath setting wins; otherwise the value comes from the
                // application's default settings.
                string packageConfigurationPath = ir.CompilerSettings.ContainsKey("PackageConfigurationPath")
                    ? ir.CompilerSettings["PackageConfigurationPath"].ToString()
                    : Properties.Settings.Default.DefaultSsisConfigurationPath;

                AstRootNode root = (AstRootNode)ir.RootItem;

                // The casts expect SsisVersion and SsisDeploymentModel enum values and a bool
                // CleanOutputFolder. The optional password and query timeout become null when
                // their settings are absent.
                Context context = new Context(ir.CompilerSettings["TargetPath"].ToString(),
                    (SsisVersion)ir.CompilerSettings["SsisVersion"],
                    (SsisDeploymentModel)ir.CompilerSettings["SsisDeploymentModel"],
                    ir.CompilerSettings.ContainsKey("SsisEncryptionPassword") ? (string)ir.CompilerSettings["SsisEncryptionPassword"] : null,
                    ir.CompilerSettings.ContainsKey("SsisExternalColumnsQueryTimeout") ? (int?)ir.CompilerSettings["SsisExternalColumnsQueryTimeout"] : null,
                    RunnableContext, (bool)ir.CompilerSettings["CleanOutputFolder"],
                    packageConfigurationPath, root);

                ProjectManager projectManager = new ProjectManager(context);

                //We do not enumerate over any packages in the root that Emit is disabled for.
                List<AstPackageNode> packages = root.Packages
                    .OfType<AstPackageNode>().Where(item => item.Emit).ToList();

                //We add all of the witness projects before processing nodes. 
                //Plugins will see this registration so that we can properly RefID objects in other projects.
                //Projects read from included files are written only when they list an emitted package.
                foreach (var astProject in root.Projects.OfType<AstPackageProjectNode>().Where(item => item.BimlFile == null || item.BimlFile.EmitType != XmlIRDocumentType.Include || item.Packages.Any(p => packages.Contains(p.Package))).ToList())
                {
                    // All projects are registered before any package, so package registration and
                    // translation can see every project.
                    projectManager.AddProject(astProject);
                }

                foreach (AstPackageNode astPackage in packages)
                {
                    // Null entries in the package list are skipped.
                    if (astPackage != null)
                    {
                        // Expressions are trimmed before registration, so the registered package
                        // already holds the trimmed values.
                        CleanControlFlowExpressions(projectManager, astPackage);
                        projectManager.RegisterPackage(astPackage);
                    }
                }

                // Project directories are cleaned in a separate pass, so no directory is cleaned
                // after packages have been written.
                foreach (SsisProject project in projectManager.Projects)
                {
                    context.CurrentSsisProject = project;

                    if (context.CleanOutputFolder)
                        project.CleanProjectDirectory();
                }

                // Drives progress messages such as "1/3 Emitting Project Sales", followed by
                // tab-indented "1/5 Emitting Package ..." lines from EmitPackage.
                int counter = 1;
                foreach (SsisProject project in projectManager.Projects)
                {
                    context.CurrentSsisProject = project;

                    RunnableContext.ValidationReporter.Report(new ValidationItem { Severity = Severity.Message, Message = string.Format(CultureInfo.InvariantCulture, "{0}/{1} Emitting Project {2}", counter++, projectManager.Projects.Count(), project.Name) });

                    int packageCounter = 1;
                    foreach (AstPackageNode package in project.PackageNodes)
                    {
                        EmitPackage(context, project, package, packageCounter++, project.PackageNodes.Count);
                    }

                    // Check to see if our IR has been marked with "BuildOnly"
                    var buildOnly = false;
                    // buildOnly is true only when the setting is an IEnumerable<string> with at
                    // least one entry; a value of another type, or an empty list, leaves it false.
                    if (ir.CompilerSettings.ContainsKey("BuildOnly"))
                    {
                        if (ir.CompilerSettings["BuildOnly"] is IEnumerable<string> names)
                            buildOnly = names.Any();
                    }

                    // The second argument is true only for the Project deployment model on
                    // SsisVersion Denali or later.
                    project.Save(buildOnly, context.SsisDeploymentModel == SsisDeploymentModel.Project && context.SsisVersion >= SsisVersion.Denali);
                }

                // Configurations are written once, after every project, because
                // _configurationsToEmit collects entries from all packages.
                EmitConfigurations(context);
                VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = existingSetting;

                if (LicensedFeatureManager.GetInstance().EnableAggressiveCleanup)
                {
                    VariableTranslator.Cleanup();
                    TaskDataflowGraph.Cleanup();
                    TransformationDataflowGraph.Cleanup();
                }
            }

            return predecessorIR;
        }

        /// <summary>
        /// Walks every defined successor of the package and uses reflection to find writable
        /// properties marked with AcceptsSsisExpressionAttribute. A non-empty string value in such
        /// a property is trimmed, so "  @[User::Count] + 1\n" becomes "@[User::Count] + 1". A
        /// non-string value becomes null through the as cast and is left unchanged.
        /// </summary>
        private static void CleanControlFlowExpressions(ProjectManager projectManager, IFrameworkItem package)
        {
            foreach (IFrameworkItem successor in package.AllDefinedSuccessors())
            {
                foreach (PropertyInfo propertyInfo in successor.GetType().GetProperties())
                {
                    if (CustomAttributeProvider.Global.GetAttribute<AcceptsSsisExpressionAttribute>(propertyInfo, false).Count() > 0 && propertyInfo.CanWrite)
                    {
                        string expression = propertyInfo.GetValue(successor, null) as string;

                        if (!string.IsNullOrEmpty(expression))
                            propertyInfo.SetValue(successor, expression.Trim(), null);
                    }
                }
            }
        }

        /// <summary>
        /// Translates the package to its SSIS model with isCleanSave set to false. It adds the
        /// result to the project and then writes the package file.
        /// </summary>
        private void EmitPackage(Context context, SsisProject project, AstPackageNode package, int packageIndex, int packagesCount)
        {
            RunnableContext.ValidationReporter.Report(new ValidationItem { Severity = Severity.Message, Message = string.Format(CultureInfo.InvariantCulture, "\t{0}/{1} Emitting Package {2}", packageIndex, packagesCount, package.Name) });

            var isCleanSave = false;
            var executable = PackageTranslator.ToSsisModel(package, context, isCleanSave);

            project.AddPackage(executable);
            EmitPackageFragment(context, project, package, executable);
        }

        /// <summary>
        /// Builds the package XML, then applies the node sort and the attribute sort, then the
        /// version-specific sort. The result is pretty-printed and saved as ProjectFolderPath plus
        /// PackageFileName in one of three forms, chosen by ProtectionLevel.
        /// </summary>
        private void EmitPackageFragment(Context context, SsisProject project, ISsisPackageFragment package, IPackage executable)
        {
            string packageXml = executable.EmitAllXml();

            packageXml = Utility.ApplyXsltToString(packageXml, SortNodesTransform);
            packageXml = Utility.ApplyXsltToString(packageXml, SortAttributesTransform);

            // SSIS 2012 SortOrders use {index}:{lineageId} as their key instead of just {lineageId}
            if (context.SsisVersion < SsisVersion.Denali)
                packageXml = Utility.ApplyXsltToString(packageXml, SortTransform);
            else
                packageXml = Utility.ApplyXsltToString(packageXml, SortTransform2012);

            // This unprotects tab (&#x9;), newline (&#xA;), and carriage return (&#xD;) characters.
            packageXml = Utility.UnprotectXmlFromEscapeCharacters(packageXml);

            // Pretty printing gets true for Denali or later. The stream is rewound because each
            // branch below reads it from the start.
            Stream xmlStream = Utility.PrettyPrintXml(packageXml, context.SsisVersion >= SsisVersion.Denali);
            xmlStream.Position = 0;

            if (package.ProtectionLevel == ProtectionLevel.EncryptAllWithPassword)
            {
                using (XmlReader reader = XmlReader.Create(xmlStream))
                {
                    XElement element = XElement.Load(reader);
                    // The package's own PackagePassword is used unless it is null or whitespace;
                    // otherwise the SsisEncryptionPassword compiler setting is used.
                    string password = package.PackagePassword.IsNullOrWhiteSpace()
                        ? context.SsisEncryptionPassword
                        : package.PackagePassword;

                    // An empty password is reported as an Error on the package's ProtectionLevel
                    // property.
                    if (string.IsNullOrEmpty(password))
                    {
                        context.RunnableContext.ValidationReporter.Report(package, "ProtectionLevel",
                            Severity.Error, ValidationCode.BimlInvalidExpression,
                            "A password must be specified when ProtectionLevel is set to EncryptAllWithPassword.",
                            "Specify a password using build settings or the PackagePassword/ProjectPassword property.");
                    }

                    Utility.WriteFile(Xml.EncryptWithPassword(element, password).ToString(SaveOptions.OmitDuplicateNamespaces), PathManager.AddSubpath(project.ProjectFolderPath, package.PackageFileName));
                }
            }
            else if (package.ProtectionLevel == ProtectionLevel.EncryptAllWithUserKey)
            {
                using (XmlReader reader = XmlReader.Create(xmlStream))
                {
                    XElement element = XElement.Load(reader);
                    // The whole element is encrypted with the user key. Its content is replaced by
                    // the encrypted text, and it is marked with Encrypted="1".
                    string encryptValue = Xml.EncryptWithUserKey(element, Encoding.Unicode, true);
                    element.SetAttributeValue("Encrypted", 1);
                    element.SetValue(encryptValue);

                    Utility.WriteFile(element.ToString(SaveOptions.OmitDuplicateNamespaces), PathManager.AddSubpath(project.ProjectFolderPath, package.PackageFileName));
                }
            }
            else
            {
                // Unprotected packages are written as the pretty-printed text unchanged.
                packageXml = new StreamReader(xmlStream).ReadToEnd();
                Utility.WriteFile(packageXml, PathManager.AddSubpath(project.ProjectFolderPath, package.PackageFileName));
            }

            foreach (AstAttachedFileNode attachedFileNode in package.RelatedFiles)
            {
                // Each related file's path is recorded in the project's MiscFiles, and its content
                // is written to that same FileConnection path.
                project.MiscFiles.Add(attachedFileNode.FileConnection.FilePath);
                Utility.WriteFile(attachedFileNode.Content, attachedFileNode.FileConnection.FilePath);
            }

            // Configurations are only collected here; EmitConfigurations writes them later.
            CreatePackageConfigurations(package.PackageConfigurations);
        }

        /// <summary>
        /// Chooses a file for each configuration by the type of its Target. A null target gives an
        /// XML file named "&lt;Name&gt;.&lt;configuration extension&gt;". A table or unmanaged
        /// table target gives "&lt;Name&gt;.&lt;SQL extension&gt;" plus the table name for INSERT
        /// statements. A file resource target takes the file name from its connection path. Any
        /// other target leaves the file name empty, and the configuration is skipped.
        /// </summary>
        private void CreatePackageConfigurations(IEnumerable<AstPackageConfigurationNode> configurations)
        {
            foreach (AstPackageConfigurationNode configuration in configurations)
            {
                AstExternalFileResourceNode resource = configuration.Target as AstExternalFileResourceNode;
                AstFileResourceNode fileResource = configuration.Target as AstFileResourceNode;
                AstTableResourceNode tableResource = configuration.Target as AstTableResourceNode;
                AstUnmanagedTableResourceNode unmanagedTableResource = configuration.Target as AstUnmanagedTableResourceNode;

                bool databaseConfiguration = false;
                string fileName = string.Empty;
                string tableName = string.Empty;

                // All four as casts are taken up front, and the first matching branch in this
                // order decides.
                if (configuration.Target == null)
                {
                    fileName = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", configuration.Name, Properties.Resources.ExtensionSssisConfigurationFile);
                }
                else if (tableResource != null)
                {
                    databaseConfiguration = true;
                    fileName = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", configuration.Name, Properties.Resources.ExtensionSqlFile);
                    tableName = tableResource.Table.SchemaQualifiedName;
                }
                else if (unmanagedTableResource != null)
                {
                    databaseConfiguration = true;
                    fileName = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", configuration.Name, Properties.Resources.ExtensionSqlFile);
                    tableName = unmanagedTableResource.Table;
                }
                else if (fileResource != null)
                {
                    // The file connection names the config file, unless the lowerer created it (annotation "_CreatedByLowerer")
                    if (fileResource.FileConnection != null && fileResource.FileConnection.Annotations.FirstOrDefault(item => item.Tag == "_CreatedByLowerer") == null)
                        fileName = Path.GetFileName(fileResource.FileConnection.FilePath);
                }
                else if (resource != null && !(resource.ParentItem is AstPackageConfigurationNode))
                {
                    RunnableContext.ValidationReporter.Report(configuration, Severity.Error, "Internal Compiler Error: Package Configuration ExternalFilePath TaskResource was not properly lowered. Please contact support@vendor.example");
                }

                // An empty or whitespace fileName skips the configuration.
                if (!fileName.IsNullOrWhiteSpace())
                {
                    // Configurations that resolve to the same file name share one set, so their
                    // lines are merged into one file.
                    if (!_configurationsToEmit.ContainsKey(fileName))
                        _configurationsToEmit.Add(fileName, new HashSet<string>());

                    if (databaseConfiguration)
                    {
                        foreach (AstConfigurationValueNode valueNode in configuration.ConfigurationValues)
                        {
                            // Each value becomes one INSERT line built from the resource template.
                            // The arguments, in order, are the table, the configuration name, the
                            // value, the property path and the data type text.
                            string insertClause = string.Format(CultureInfo.InvariantCulture, Properties.Resources.SqlInsertConfiguration, tableName, configuration.Name, valueNode.Value, valueNode.PropertyPath, EnumTranslator.ConvertToString(valueNode.DataType));

                            _configurationsToEmit[fileName].Add(insertClause);
                        }
                    }
                    else
                    {
                        // A header is added for every configuration. Because the set drops
                        // duplicates, two configurations sharing a file leave one header entry.
                        _configurationsToEmit[fileName].Add(Properties.Resources.XmlConfigurationHeader);
                        foreach (AstConfigurationValueNode valueNode in configuration.ConfigurationValues)
                        {
                            string configValue = string.Format(CultureInfo.InvariantCulture, Properties.Resources.XmlConfigurationValue, valueNode.PropertyPath, EnumTranslator.ConvertToString(valueNode.DataType), valueNode.Value);

                            _configurationsToEmit[fileName].Add(configValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// If configuration files have been marked as needing to be emitted, we dump that content out to the disk.
        /// </summary>
        /// <param name="context"></param>
        private void EmitConfigurations(Context context)
        {
            // With nothing collected, no directory is created and no file is written.
            if (_configurationsToEmit.Count == 0)
                return;

            // Only keys ending in ".dtsconfig", matched case-insensitively, get the footer; SQL
            // files get none.
            foreach (string xmlConfigItem in _configurationsToEmit.Keys.Where(item => item.EndsWith(".dtsconfig", StringComparison.OrdinalIgnoreCase)))
            {
                _configurationsToEmit[xmlConfigItem].Add(Properties.Resources.XmlConfiguratonFooter);
            }

            // Every configuration file goes into a single folder under TargetPath, whatever
            // project its package belongs to.
            string projectLocationPath = PathManager.AddSubpath(context.TargetPath, Properties.Settings.Default.SubpathPackageConfigurationProjectLocation);

            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(projectLocationPath);

            foreach (KeyValuePair<string, HashSet<string>> kvp in _configurationsToEmit)
            {
                StringBuilder builder = new StringBuilder();
                // Each collected entry becomes one line, ending in a newline, in the order the set
                // enumerates.
                foreach (string line in kvp.Value)
                {
                    builder.AppendLine(line);
                }

                Utility.WriteFile(builder.ToString(), Path.Combine(projectLocationPath, kvp.Key));
            }
        }
    }
}
