/*
 * Produces the text of a script project's supporting files (settings XML and its designer class,
 * app.config, an empty resx and its designer, the project file and the MSBuild entry) and builds
 * the project. Every generated name derives from projectFullName, so the designer namespaces, the
 * app.config section and the resource base name all agree. BuildScriptProject is the only method
 * here that writes to disk. It writes the user files, the two designers and any
 * GetGeneratedCodeFiles output under a folder, then compiles them with a CodeDom provider. Derived
 * classes supply HostName, SsisReferences and, optionally, extra generated sources.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Utility.TextTemplating.Hosts;

namespace Ixvatro.Languages.Biml.Script
{
    /// <summary>
    /// The files a script project carries besides the user's own (settings, resources, app.config,
    /// the project files) and the build of all of them into the assembly the package embeds.
    /// Generated code is C#; the project's name (ProjectFullName) is its root namespace and
    /// assembly name, as in the project file template.
    /// </summary>
    public abstract partial class AstScriptProjectNode
    {
        /// <summary>
        /// Elements of the project template are looked up in this namespace, and the MSBuild entry
        /// is written in it.
        /// </summary>
        private static readonly XNamespace MSBuildNamespace = "http://schemas.microsoft.com/developer/msbuild/2003";

        /// <summary>
        /// The host the project file names (SSIS_ScriptTask or SSIS_ScriptComponent).
        /// </summary>
        protected abstract string HostName { get; }

        /// <summary>
        /// The SSIS assemblies the project references (by display name); the build compiles
        /// against those that resolve on this machine.
        /// </summary>
        protected abstract string[] SsisReferences { get; }

        /// <summary>
        /// Generated source files (path relative to the project, text) that are compiled with the
        /// user's files, besides the settings and resources designers.
        /// </summary>
        protected virtual IEnumerable<KeyValuePair<string, string>> GetGeneratedCodeFiles(string projectFullName, SsisVersion ssisVersion, bool isSource)
        {
            // By default no extra sources are generated, so only the user files and the two
            // designers are compiled.
            yield break;
        }

        public string GenerateSettingsFileContent(string projectFullName, SsisVersion ssisVersion)
        {
            XNamespace ns = "http://schemas.microsoft.com/VisualStudio/2004/01/settings";
            // Each setting becomes an application-scoped string entry, and a null value is written
            // as empty text. For example, Name "Conn" with Value null gives a Setting "Conn" whose
            // Value element is empty.
            var settings = new XElement(ns + "Settings", Settings.Select(setting =>
                new XElement(ns + "Setting", new XAttribute("Name", setting.Name), new XAttribute("Type", "System.String"), new XAttribute("Scope", "Application"),
                    new XElement(ns + "Value", new XAttribute("Profile", "(Default)"), setting.Value ?? string.Empty))));
            var root = new XElement(ns + "SettingsFile", new XAttribute("CurrentProfile", "(Default)"), new XAttribute("GeneratedClassNamespace", projectFullName + ".Properties"), new XAttribute("GeneratedClassName", "Settings"),
                new XElement(ns + "Profiles"), settings);
            // XElement.ToString writes no XML declaration, so one is prepended here, as in the
            // other generators.
            return "<?xml version='1.0' encoding='utf-8'?>\r\n" + root;
        }

        public string GenerateSettingsDesignerFileContent(string projectFullName, SsisVersion ssisVersion)
        {
            var builder = new StringBuilder();
            builder.AppendLine("namespace " + projectFullName + ".Properties");
            builder.AppendLine("{");
            builder.AppendLine("    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]");
            builder.AppendLine("    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase");
            builder.AppendLine("    {");
            // The default instance wraps a new Settings in ApplicationSettingsBase.Synchronized.
            builder.AppendLine("        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));");
            builder.AppendLine();
            builder.AppendLine("        public static Settings Default");
            builder.AppendLine("        {");
            builder.AppendLine("            get { return defaultInstance; }");
            builder.AppendLine("        }");
            foreach (var setting in Settings)
            {
                builder.AppendLine();
                builder.AppendLine("        [global::System.Configuration.ApplicationScopedSettingAttribute()]");
                // The value goes into a verbatim string, so quotes are doubled. For example, the
                // value say "hi" becomes @"say ""hi""".
                builder.AppendLine("        [global::System.Configuration.DefaultSettingValueAttribute(@\"" + (setting.Value ?? string.Empty).Replace("\"", "\"\"") + "\")]");
                builder.AppendLine("        public string " + setting.Name);
                builder.AppendLine("        {");
                // Each setting becomes a read-only property that reads the indexer under its own
                // name.
                builder.AppendLine("            get { return ((string)(this[\"" + setting.Name + "\"])); }");
                builder.AppendLine("        }");
            }

            builder.AppendLine("    }");
            builder.AppendLine("}");
            return builder.ToString();
        }

        public string GenerateAppConfigFileContent(string projectFullName, SsisVersion ssisVersion)
        {
            const string SystemAssembly = "System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
            // This matches the full name of the generated Settings class, which is the section it
            // reads. For example, "ST_x" gives the section "ST_x.Properties.Settings".
            string sectionName = projectFullName + ".Properties.Settings";
            var root = new XElement("configuration",
                new XElement("configSections",
                    new XElement("sectionGroup", new XAttribute("name", "applicationSettings"), new XAttribute("type", "System.Configuration.ApplicationSettingsGroup, " + SystemAssembly),
                        new XElement("section", new XAttribute("name", sectionName), new XAttribute("type", "System.Configuration.ClientSettingsSection, " + SystemAssembly), new XAttribute("requirePermission", "false")))),
                new XElement("applicationSettings",
                    new XElement(sectionName, Settings.Select(setting =>
                        new XElement("setting", new XAttribute("name", setting.Name), new XAttribute("serializeAs", "String"), new XElement("value", setting.Value ?? string.Empty))))));
            return "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n" + root;
        }

        /// <summary>
        /// The project keeps no resources of its own, so the resx holds only its headers.
        /// </summary>
        public string GenerateResourcesFileContent(string projectFullName, SsisVersion ssisVersion)
        {
            const string WinForms = ", System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
            // Only the four resheader entries are written; there are no data entries.
            var root = new XElement("root",
                new XElement("resheader", new XAttribute("name", "resmimetype"), new XElement("value", "text/microsoft-resx")),
                new XElement("resheader", new XAttribute("name", "version"), new XElement("value", "2.0")),
                new XElement("resheader", new XAttribute("name", "reader"), new XElement("value", "System.Resources.ResXResourceReader" + WinForms)),
                new XElement("resheader", new XAttribute("name", "writer"), new XElement("value", "System.Resources.ResXResourceWriter" + WinForms)));
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" + root;
        }

        public string GenerateResourcesDesignerFileContent(string projectFullName, SsisVersion ssisVersion)
        {
            var builder = new StringBuilder();
            builder.AppendLine("namespace " + projectFullName + ".Properties");
            builder.AppendLine("{");
            builder.AppendLine("    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]");
            builder.AppendLine("    internal class Resources");
            builder.AppendLine("    {");
            builder.AppendLine("        private static global::System.Resources.ResourceManager resourceMan;");
            builder.AppendLine();
            builder.AppendLine("        private static global::System.Globalization.CultureInfo resourceCulture;");
            builder.AppendLine();
            builder.AppendLine("        internal static global::System.Resources.ResourceManager ResourceManager");
            builder.AppendLine("        {");
            builder.AppendLine("            get");
            builder.AppendLine("            {");
            builder.AppendLine("                if (ReferenceEquals(resourceMan, null))");
            builder.AppendLine("                {");
            // The base name matches the namespace and class emitted here plus the ".Resources"
            // suffix, so it resolves within the script assembly.
            builder.AppendLine("                    resourceMan = new global::System.Resources.ResourceManager(\"" + projectFullName + ".Properties.Resources\", typeof(Resources).Assembly);");
            builder.AppendLine("                }");
            builder.AppendLine("                return resourceMan;");
            builder.AppendLine("            }");
            builder.AppendLine("        }");
            builder.AppendLine();
            builder.AppendLine("        internal static global::System.Globalization.CultureInfo Culture");
            builder.AppendLine("        {");
            builder.AppendLine("            get { return resourceCulture; }");
            builder.AppendLine("            set { resourceCulture = value; }");
            builder.AppendLine("        }");
            builder.AppendLine("    }");
            builder.AppendLine("}");
            return builder.ToString();
        }

        /// <summary>
        /// The project file template (Ixvatro.Utility.VisualStudioProject.Project), with this
        /// project's host, SSIS references, framework version and files in place of the template's
        /// script task defaults.
        /// </summary>
        public string GenerateProjectFileContent(string projectFullName, SsisVersion ssisVersion, string targetFrameworkVersion)
        {
            // The template is rendered with projectFullName as its namespace and then edited as
            // XML.
            var project = XElement.Parse(new Ixvatro.Utility.VisualStudioProject.Project { ParentNamespace = projectFullName }.EmitProject());
            var firstGroup = project.Element(MSBuildNamespace + "PropertyGroup");
            // An explicit version wins. Otherwise SsisVersion.Ssis2012 or later gives "v4.0" and
            // anything earlier gives "v3.5".
            firstGroup.Add(new XElement(MSBuildNamespace + "TargetFrameworkVersion", string.IsNullOrEmpty(targetFrameworkVersion) ? (ssisVersion >= SsisVersion.Ssis2012 ? "v4.0" : "v3.5") : targetFrameworkVersion));

            // The code relies on the template's order: the first ItemGroup holds references and
            // the second holds source items. A template with fewer than two groups makes the
            // indexing throw.
            var itemGroups = project.Elements(MSBuildNamespace + "ItemGroup").ToList();
            // The template's own references whose Include starts with "Microsoft.SqlServer" are
            // dropped and replaced by this project's SsisReferences. Every element in the group is
            // expected to carry an Include attribute.
            itemGroups[0].Elements().Where(reference => ((string)reference.Attribute("Include")).StartsWith("Microsoft.SqlServer", System.StringComparison.Ordinal)).Remove();
            foreach (var reference in SsisReferences)
            {
                itemGroups[0].Add(new XElement(MSBuildNamespace + "Reference", new XAttribute("Include", reference)));
            }

            // This set stops a path from being listed twice, whether it comes from the template, a
            // user file or a generated file. The comparison is case-sensitive.
            var listed = new HashSet<string>(itemGroups[1].Elements().Select(item => (string)item.Attribute("Include")));
            // Generated files are listed with isSource false, while the build passes its own
            // isSource.
            foreach (var path in Files.Select(file => file.Path).Concat(GetGeneratedCodeFiles(projectFullName, ssisVersion, false).Select(file => file.Key)))
            {
                if (listed.Add(path))
                {
                    itemGroups[1].Add(new XElement(MSBuildNamespace + "Compile", new XAttribute("Include", path), new XElement(MSBuildNamespace + "SubType", "Code")));
                }
            }

            if (Settings.Count > 0)
            {
                // app.config is listed as a None item, so it is carried in the project but not
                // compiled, and only when there are settings.
                itemGroups[1].Add(new XElement(MSBuildNamespace + "None", new XAttribute("Include", "app.config")));
            }

            // Host or HostIdentifier elements at any depth are rewritten: a Name attribute if they
            // have one, otherwise their text.
            foreach (var host in project.Descendants().Where(element => element.Name.LocalName == "Host" || element.Name.LocalName == "HostIdentifier"))
            {
                if (host.Attribute("Name") != null)
                {
                    host.SetAttributeValue("Name", HostName);
                }
                else
                {
                    host.Value = HostName;
                }
            }

            return project.ToString();
        }

        /// <summary>
        /// The MSBuild entry named "Project" (2012 and later): names the project file and the
        /// project the designer shows.
        /// </summary>
        public string GenerateMSBuildFileContent(string projectFullName, string projectCoreName, SsisVersion ssisVersion)
        {
            XNamespace msb = MSBuildNamespace;
            // The root declares an msb prefix for the namespace, so the elements are written with
            // that prefix.
            var root = new XElement(msb + "Project", new XAttribute(XNamespace.Xmlns + "msb", MSBuildNamespace.NamespaceName),
                new XElement(msb + "PropertyGroup",
                    new XElement(msb + "DisplayName", projectCoreName),
                    new XElement(msb + "Language", ScriptLanguage == ScriptProjectLanguage.CSharp ? "CSharp" : "VisualBasic")),
                new XElement(msb + "ItemGroup",
                    new XElement(msb + "ProjectFile", new XAttribute("Include", projectFullName))));
            return "<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n" + root;
        }

        /// <summary>
        /// Writes the user's files and the generated designers and wrappers into folder and
        /// compiles them into outputAssemblyPath. The errors name the files in folder.
        /// </summary>
        public CompilerResults BuildScriptProject(string projectCoreName, string folder, string outputAssemblyPath, SsisVersion ssisVersion, bool isSource)
        {
            string projectFullName = ProjectFullName(projectCoreName);
            // The folder name follows the language, but both designers keep their .cs names.
            string propertiesFolder = ScriptLanguage == ScriptProjectLanguage.CSharp ? "Properties" : "My Project";
            // The sequence is lazy. It is enumerated once in the loop below, which is also when
            // the designers and generated files are produced.
            var codeFiles = Files.Select(file => new KeyValuePair<string, string>(file.Path, file.Text))
                .Concat(new[]
                {
                    new KeyValuePair<string, string>(Path.Combine(propertiesFolder, "Settings.Designer.cs"), GenerateSettingsDesignerFileContent(projectFullName, ssisVersion)),
                    new KeyValuePair<string, string>(Path.Combine(propertiesFolder, "Resources.Designer.cs"), GenerateResourcesDesignerFileContent(projectFullName, ssisVersion)),
                })
                .Concat(GetGeneratedCodeFiles(projectFullName, ssisVersion, isSource));

            var fileNames = new List<string>();
            foreach (var codeFile in codeFiles)
            {
                // Keys use backslashes, as in project files, and are converted to this platform's
                // separator before being joined to folder.
                string fileName = Path.Combine(folder, codeFile.Key.Replace('\\', Path.DirectorySeparatorChar));
                // This creates subfolders such as Properties before the file is written.
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                // A file with null text is still written, as an empty file, so it is still
                // compiled.
                File.WriteAllText(fileName, codeFile.Value ?? string.Empty, Encoding.UTF8);
                fileNames.Add(fileName);
            }

            // These are the base framework assemblies named by file. Only the SSIS references
            // found below are added to them.
            var parameters = new CompilerParameters(new[] { "System.dll", "System.Core.dll", "System.Data.dll", "System.Xml.dll", "System.Configuration.dll", "System.Windows.Forms.dll" }, outputAssemblyPath)
            {
                GenerateExecutable = false,
                TempFiles = new TempFileCollection(folder, false),
            };
            foreach (var reference in SsisReferences)
            {
                // References that do not resolve are skipped, so missing SSIS assemblies show up
                // as compile errors in the results rather than as an exception here.
                string location = ScriptBuilder.ResolveAssemblyReference((string)null, reference);
                if (location != null)
                {
                    parameters.ReferencedAssemblies.Add(location);
                }
            }

            using (var provider = CodeDomProvider.CreateProvider(ScriptLanguage == ScriptProjectLanguage.CSharp ? "CSharp" : "VisualBasic"))
            {
                // Errors are returned in CompilerResults, not thrown, and they name the paths
                // written under folder.
                return provider.CompileAssemblyFromFile(parameters, fileNames.ToArray());
            }
        }
    }
}
