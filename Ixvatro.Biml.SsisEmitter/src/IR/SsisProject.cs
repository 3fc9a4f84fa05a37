/*
 * Builds an SSIS project on disk from translated packages, connection managers and parameters. It
 * writes a .dtproj project file from an embedded template, plus a .dtproj.user file and a
 * .database file. For SSIS 2012 or later it also writes .conmgr files, and under project
 * deployment a Project.params file and a zipped .ispac archive. Callers fill the project through
 * AddPackage, AddPackagePart, AddConnectionManager, AddProjectParameter and MiscFiles, then call
 * Save, which runs the write steps in a fixed order. Two dictionaries collect archive entries
 * while files are written, one holding generated XML text and one mapping entry names to files
 * already on disk, and CreateIsPacFile zips both at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

using Ixvatro.Biml.Extensions;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Files;

namespace Ixvatro.Biml.SsisEmitter.IR
{
    /// <summary>
    /// Holds the collections a project is built from and the paths derived from one .dtproj path;
    /// the .user and .database paths are fixed from it at construction and never change.
    /// </summary>
    public class SsisProject
    {
        #region Fields

        /// <summary>
        /// Shared by the build check, the project file steps and the user file step; each Load
        /// replaces its whole content, so a later step never sees what an earlier one produced.
        /// </summary>
        private readonly XmlDocument _projectXmlDocument;

        /// <summary>
        /// Connection managers are unique by Name, because AddConnectionManager refuses a second
        /// one with the same name, so lookups by name find at most one match.
        /// </summary>
        private readonly Collection<IConnectionManager> _connectionManagers;
        private readonly Collection<IPackage> _packages;
        /// <summary>
        /// Package parts are written as ControlFlowParts project items, not as packages, and are
        /// not added to the archive.
        /// </summary>
        private readonly Collection<IPackage> _packageParts;
        private readonly Collection<AstParameterNode> _projectParameters;
        private readonly string _projectPath;
        /// <summary>
        /// Example: "Out/Etl.dtproj" gives "Out/Etl.dtproj.user" here and "Out/Etl.database" for
        /// the database file.
        /// </summary>
        private readonly string _projectUserFilePath;
        private readonly string _projectDatabaseFilePath;
        private readonly Collection<AstPackageNode> _packageNodes;
        /// <summary>
        /// Null when the project was built with the name-and-path constructor;
        /// CreateProjectManifest and SaveUserFile check for that before reading it.
        /// </summary>
        private readonly AstPackageProjectNode _packageProjectNode;

        private readonly Dictionary<string, string> _ispacCache;
        /// <summary>
        /// Maps an archive entry name to a path on disk; the file is read only when the archive is
        /// built, so it must exist by then. Keys are overwritten, so a second Save replaces entries
        /// rather than duplicating them.
        /// </summary>
        private readonly Dictionary<string, string> _ispacFilePathCache;

        #endregion

        /// <summary>
        /// Save steps read version, deployment model and validation reporting from this context.
        /// </summary>
        public Context Context { get; private set; }

        /// <summary>
        /// Chains to the name-and-path constructor first, so every collection exists before
        /// parameters and connections are added below.
        /// </summary>
        public SsisProject(AstPackageProjectNode packageProject, Context context)
            : this(packageProject.ProjectFileName, packageProject.ProjectPath(context.TargetPath), context)
        {
            // Assigned after the chained constructor has run, which is why that constructor alone
            // leaves this field null.
            _packageProjectNode = packageProject;
            foreach (AstParameterNode definition in packageProject.Parameters)
            {
                AddProjectParameter(definition);
            }
            // Project-level connection managers are created here only for SSIS 2012 or later under
            // project deployment; in any other setup this loop is skipped.
            if (context.SsisVersion >= SsisVersion.Ssis2012 && context.SsisDeploymentModel == SsisDeploymentModel.ProjectDeployment)
            {
                foreach (AstConnectionReferenceBaseNode connection in packageProject.Connections)
                {
                    // A connection whose name is already registered is skipped, so repeated
                    // references in the project node are translated only once.
                    if (!ConnectionManagerExists(connection.Connection.Name))
                    {
                        // The translator reads context.CurrentSsisProject, so this project is made
                        // current for the call and the previous value is put back afterwards.
                        var currentSsisProject = context.CurrentSsisProject;

                        context.CurrentSsisProject = this;
                        var connectionModel = ConnectionManagerTranslator.ToSsisModel(connection, null, context);

                        this.AddConnectionManager(context, connectionModel);
                        context.CurrentSsisProject = currentSsisProject;
                    }
                }
            }
        }

        /// <summary>
        /// The bin folder, the .conmgr files, Project.params and the package paths are all placed
        /// relative to this folder, and CleanProjectDirectory deletes it.
        /// </summary>
        public string ProjectFolderPath
        {
            get { return Path.GetDirectoryName(_projectPath); }
        }

        /// <summary>
        /// Taken from Name rather than the path: a Name of "Etl.dtproj" gives "Etl", which names
        /// the .ispac file.
        /// </summary>
        private string ProjectRootName
        {
            get
            {
                return Path.GetFileNameWithoutExtension(this.Name);
            }
        }


        #region Private Implementation 

        /// <summary>
        /// Sets up empty collections and the derived paths only; unlike the other constructor, it
        /// adds no parameters or connections and leaves the project node null.
        /// </summary>
        public SsisProject(string name, string projectPath, Context context)
        {
            Name = name;
            this.Context = context;
            _packages = new Collection<IPackage>();
            _packageParts = new Collection<IPackage>();
            _projectParameters = new Collection<AstParameterNode>();
            _connectionManagers = new Collection<IConnectionManager>();
            _packageNodes = new Collection<AstPackageNode>();
            MiscFiles = new Collection<string>();
            _projectXmlDocument = new XmlDocument();
            _projectPath = projectPath;
            _projectUserFilePath = projectPath + ".user";
            // Only the extension changes: "Out/Etl.dtproj" becomes "Out/Etl.database" in the same
            // folder.
            _projectDatabaseFilePath = Path.Combine(Path.GetDirectoryName(projectPath), string.Format(CultureInfo.CurrentCulture, "{0}.{1}", Path.GetFileNameWithoutExtension(projectPath), "database"));
            _ispacCache = new Dictionary<string, string>();
            _ispacFilePathCache = new Dictionary<string, string>();
        }

        /// <summary>
        /// Replaces every slash, backslash, colon, square bracket, dot and equals sign with an
        /// underscore, then trims surrounding whitespace; "Sales.Daily/Load" becomes
        /// "Sales_Daily_Load". Used for the database file's ID and Name.
        /// </summary>
        private static string MakeSsisSafeName(string name)
        {
            return name
                .Replace("/", "_")
                .Replace("\\", "_")
                .Replace(":", "_")
                .Replace("[", "_")
                .Replace("]", "_")
                .Replace(".", "_")
                .Replace("=", "_")
                .Trim();
        }

        /// <summary>
        /// Added packages are listed in the project file and the manifest and, under project
        /// deployment, become archive entries; duplicates are not checked.
        /// </summary>
        internal void AddPackage(IPackage package)
        {
            _packages.Add(package);
        }

        internal void AddPackagePart(IPackage package)
        {
            _packageParts.Add(package);
        }

        /// <summary>
        /// Returns true when the project file should be rewritten. That is always the case outside
        /// build-only mode, always under project deployment, and whenever no file exists yet.
        /// Otherwise it reads the existing file and asks for a rewrite only if some package's file
        /// name is missing from its DtsPackage Name entries. Example: packages A.dtsx and B.dtsx
        /// against a file listing only A.dtsx leave packageMatch false, so true is returned. With
        /// no packages at all, the existing file is kept.
        /// </summary>
        private bool CheckIfProjectFileShouldBeBuilt(bool buildOnly, bool useProjectDeployment)
        {
            if (!(buildOnly) || useProjectDeployment || !File.Exists(_projectPath))
            {
                return true;
            }
            try
            {
                // Loads the existing project into the shared document, replacing whatever it held.
                _projectXmlDocument.Load(_projectPath);
                if (_projectXmlDocument != null)
                {
                    var packageMatch = true;
                    foreach (IPackage package in _packages)
                    {
                        var namePackage = package.PackageFileName;
                        bool foundFile = false;
                        var contentNode = _projectXmlDocument.CreateNavigator().SelectSingleNode("//Project");
                        if (contentNode != null)
                        {
                            // The search path is absolute, so it scans the whole document;
                            // contentNode only decides whether a search happens.
                            var xPathNodeIterator = contentNode.Select("//Manifest/DTSPackages/DtsPackage/Name");
                            while (xPathNodeIterator.MoveNext())
                            {
                                // Names are compared case-sensitively, and scanning continues
                                // after a match because only whether any entry matched is used.
                                if ((xPathNodeIterator.Current != null) && (xPathNodeIterator.Current.Value == namePackage))
                                {
                                    foundFile = true;
                                }
                            }
                        }
                        // One missing package turns packageMatch false for the rest of the loop.
                        packageMatch &= foundFile;
                    }
                    return !packageMatch;
                }
            }
            catch (Exception)
            {
                // Our project parser isn't 100% and sometimes throws errors...these errors should be related to the reading stuff back in and not missing a change
            }
            // Reached when reading or navigating the file throws, so a file that cannot be read
            // back is rebuilt.
            return true;
        }

        /// <summary>
        /// Order matters here. The project file step caches the manifest and package paths, the
        /// .conmgr and params steps add their paths, and only then does CreateIsPacFile zip
        /// everything collected. buildOnly decides only whether the project file is rewritten;
        /// every other step still runs. Under project deployment the check always returns true, so
        /// the manifest the archive needs is always regenerated.
        /// </summary>
        public void Save(bool buildOnly, bool projectDeploymentModel)
        {
            if (this.CheckIfProjectFileShouldBeBuilt(buildOnly, projectDeploymentModel))
            {
                this.SaveProjectFile(projectDeploymentModel);
            }
            // Must run before the archive step so its paths are already in the file-path cache.
            SaveConnectionManagerFiles();
            SaveParamsFile(projectDeploymentModel);
            // The user and database steps write only when their files are missing, so edits made
            // to them after a first build are kept.
            SaveUserFile();
            SaveDatabaseFile();

            // The archive is built under the same condition that SaveParamsFile uses: SSIS 2012 or
            // later with project deployment.
            if (this.Context.SsisVersion >= SsisVersion.Ssis2012 & projectDeploymentModel)
            {
                CreateIsPacFile();
            }
        }

        /// <summary>
        /// Writes bin/&lt;ProjectRootName&gt;.ispac beside the project file as a zip. It adds a
        /// [Content_Types].xml entry copied from an embedded resource, then each in-memory entry,
        /// then each file read from disk. Entry names are URI-escaped, so "My Pkg.dtsx" is stored
        /// as "My%20Pkg.dtsx".
        /// </summary>
        private void CreateIsPacFile()
        {

            var ispacDirectory = Path.Combine(Path.GetDirectoryName(_projectPath), "bin");
            if (!string.IsNullOrEmpty(ispacDirectory) && !Directory.Exists(ispacDirectory))
            {
                Directory.CreateDirectory(ispacDirectory);
            }

            Directory.CreateDirectory(Path.GetDirectoryName(ispacDirectory));

            // FileMode.Create overwrites an archive left by an earlier run; entry names in the zip
            // are encoded as UTF-8.
            using (var fileStream = new FileStream(Path.Combine(ispacDirectory, ProjectRootName + ".ispac"), FileMode.Create))
            using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Create, false, Encoding.UTF8))
            {
                var header = GetType().Assembly.GetManifestResourceStream("Ixvatro.Biml.SsisEmitter.Content.[Content_Types].xml");
                using (var entryStream = archive.CreateEntry("[Content_Types].xml").Open())
                {
                    header.CopyTo(entryStream);
                }

                foreach (var file in _ispacCache)
                {
                    // Each cached XML string is written as text through a StreamWriter, whose
                    // default encoding is UTF-8.
                    using (var writer = new StreamWriter(archive.CreateEntry(Uri.EscapeUriString(file.Key)).Open()))
                    {
                        writer.Write(file.Value);
                    }
                }

                foreach (var pair in _ispacFilePathCache)
                {
                    // The file is read from its path at this moment, so an earlier Save step or
                    // the package writer must already have produced it.
                    archive.CreateEntryFromFile(pair.Value, Uri.EscapeUriString(pair.Key));
                }
            }
        }

        #region MakeDatabase

        /// <summary>
        /// Creates the .database file only if none exists. It loads an embedded template, sets the
        /// ID and Name elements to the project file's base name passed through MakeSsisSafeName,
        /// and saves the result. A missing resource or an empty root is reported as a warning, and
        /// nothing is written.
        /// </summary>
        private void SaveDatabaseFile()
        {
            if (!File.Exists(_projectDatabaseFilePath))
            {
                // Create file
                var stream = GetType().Assembly.GetManifestResourceStream("Ixvatro.Biml.SsisEmitter.Content.DataTransformationsProject.database");
                if (stream == null)
                {
                    Context.RunnableContext.ValidationReporter.Report(Severity.Warning, "The database template could not be found.");
                    return;
                }
                // ID and Name are looked up in this namespace, so template elements outside it
                // would not be found.
                XNamespace ns = "http://schemas.microsoft.com/analysisservices/2003/engine";

                XDocument doc = XDocument.Load(XmlReader.Create(stream));
                var rootElement = doc.Root;
                if (rootElement == null)
                {
                    Context.RunnableContext.ValidationReporter.Report(Severity.Warning, "The database template is in an incorrect format.");
                    return;
                }

                // Example: "Out/Etl.v2.dtproj" yields "Etl_v2" for both ID and Name.
                rootElement.Element(ns + "ID").Value = MakeSsisSafeName(Path.GetFileNameWithoutExtension(_projectPath));
                rootElement.Element(ns + "Name").Value = MakeSsisSafeName(Path.GetFileNameWithoutExtension(_projectPath));

                Directory.CreateDirectory(Path.GetDirectoryName(_projectDatabaseFilePath));
                doc.Save(_projectDatabaseFilePath);
            }
        }
        #endregion

        /// <summary>
        /// For SSIS 2012 or later, writes each connection manager's full XML to
        /// "&lt;Name&gt;.conmgr" beside the project file and records that path for the archive
        /// under the same file name. Earlier versions get no .conmgr files, and the name is not
        /// passed through MakeSsisSafeName.
        /// </summary>
        private void SaveConnectionManagerFiles()
        {
            if (this.Context.SsisVersion >= SsisVersion.Ssis2012)
            {
                foreach (var connectionManager in _connectionManagers)
                {
                    var fileName = string.Format(CultureInfo.CurrentCulture, "{0}.conmgr", connectionManager.Name);
                    var filePath = Path.Combine(Path.GetDirectoryName(_projectPath), fileName);
                    Utility.WriteFile(connectionManager.EmitAllXml(), filePath);

                    _ispacFilePathCache[fileName] = filePath;
                }
            }
        }

        /// <summary>
        /// Under project deployment on SSIS 2012 or later, writes Project.params with one
        /// SSIS:Parameter per project parameter. Each carries ID, CreationName, Description,
        /// IncludeInDebugDump, Required, Sensitive, Value and DataType properties in that order.
        /// Flags are written as 1 or 0, and DataType as the integer of the parameter's TypeCode.
        /// The file path is then recorded for the archive.
        /// </summary>
        private void SaveParamsFile(bool projectDeploymentModel)
        {
            if (this.Context.SsisVersion >= SsisVersion.Ssis2012 & projectDeploymentModel)
            {
                // The same string serves as the namespace bound to the SSIS prefix and as the
                // namespace of every element and attribute name, so all names serialize with that
                // prefix.
                var ns = "www.microsoft.com/SqlServer/SSIS";
                var content = new XElement(XName.Get("Parameters", ns), new XAttribute(XNamespace.Xmlns + "SSIS", ns));
                
                foreach (var parameter in _projectParameters)
                {
                    var parameterProperties = new XElement(XName.Get("Properties", ns));
                    var parameterElement = new XElement(XName.Get("Parameter", ns),
                        new XAttribute(XName.Get("Name", ns), parameter.Name), parameterProperties);
                    content.Add(parameterElement);

                    // A new braces-format GUID is generated on every write, so parameter IDs
                    // change between saves.
                    parameterProperties.Add(new XElement(XName.Get("Property", ns),
                        new XAttribute(XName.Get("Name", ns), "ID"),
                        (Guid.NewGuid().ToString("B"))));

                    parameterProperties.Add(new XElement(XName.Get("Property", ns),
                        new XAttribute(XName.Get("Name", ns), "CreationName"),
                        string.Empty));

                    parameterProperties.Add(new XElement(XName.Get("Property", ns),
                        new XAttribute(XName.Get("Name", ns), "Description"),
                        parameter.CombineAnnotations(AnnotationType.Description)));

                    parameterProperties.Add(new XElement(XName.Get("Property", ns),
                        new XAttribute(XName.Get("Name", ns), "IncludeInDebugDump"),
                        BoolNum(parameter.IncludeInDebugDump == IncludeInDebugDump.Include)));

                    parameterProperties.Add(new XElement(XName.Get("Property", ns),
                        new XAttribute(XName.Get("Name", ns), "Required"),
                        BoolNum(parameter.IsRequired)));

                    parameterProperties.Add(new XElement(XName.Get("Property", ns),
                        new XAttribute(XName.Get("Name", ns), "Sensitive"),
                        BoolNum(parameter.IsSensitive)));

                    var value = parameter.Value;
                    // Only DateTime parameters are reformatted. Text that parses under the current
                    // culture is rewritten in the sortable "s" pattern (yyyy-MM-ddTHH:mm:ss);
                    // unparsable text is kept as given.
                    if (value != null && parameter.DataType == TypeCode.DateTime)
                    {
                        DateTime temp;
                        if (DateTime.TryParse(value, out temp))
                        {
                            value = temp.ToString("s");
                        }
                    }

                    if (parameter.IsSensitive)
                    {
                        // A null value becomes an empty string so the element has content before
                        // the sensitive-data step replaces it.
                        var valueProperty = new XElement(XName.Get("Property", ns),
                                                         new XAttribute(XName.Get("Name", ns), "Value"),
                                                         value ?? string.Empty);
                        parameterProperties.Add(valueProperty);

                        // Process sensitive data now that the content has been added to the structure.
                        valueProperty.ReplaceWith(Utility.ProcessSensitiveData(Context, _packageProjectNode, valueProperty, true, ns));
                    }
                    else
                    {
                        // A null value adds no content here, leaving the Value property empty.
                        parameterProperties.Add(new XElement(XName.Get("Property", ns),
                                                             new XAttribute(XName.Get("Name", ns), "Value"),
                                                             value));
                    }

                    // Written as the TypeCode's integer, so TypeCode.Int32 becomes 9.
                    parameterProperties.Add(new XElement(XName.Get("Property", ns),
                        new XAttribute(XName.Get("Name", ns), "DataType"),
                        (int)parameter.DataType));
                }

                var filePath = Path.Combine(Path.GetDirectoryName(_projectPath), "Project.params");
                Utility.WriteFile(content.ToString(), filePath);

                _ispacFilePathCache["Project.params"] = filePath;
            }
        }

        /// <summary>
        /// Maps true to 1 and false to 0 for SSIS property values.
        /// </summary>
        private static int BoolNum(bool value)
        {
            return (value) ? 1 : 0;
        }

        /// <summary>
        /// Both layouts start from an embedded dtproj template and overwrite the file at the
        /// project path.
        /// </summary>
        private void SaveProjectFile(bool projectDeploymentModel)
        {
            if (projectDeploymentModel)
            {
                SaveProjectDeploymentProjectFile();
            }
            else
            {
                SavePackageDeploymentProjectFile();
            }
        }

        /// <summary>
        /// Sets /Project/ProductVersion to a fixed string chosen by Context.SsisVersion; any
        /// version not listed gets the same string as SSIS 2019. Reassigning templateNav moves only
        /// this method's local reference, so the caller's navigator stays on Project. If the node
        /// is missing, SelectSingleNode yields null, and the exception raised by SetValue is
        /// swallowed, leaving the template's value in place.
        /// </summary>
        private void WriteDtProjVersion(XPathNavigator templateNav)
        {
            try
            {
                templateNav = templateNav.SelectSingleNode("/Project/ProductVersion");
                switch (Context.SsisVersion)
                {
                    case SsisVersion.Ssis2005 :
                        templateNav.SetValue("9.0.2047.0");
                        break;
                    case SsisVersion.Ssis2008:
                        templateNav.SetValue("10.0.1600.1");
                        break;
                    case SsisVersion.Ssis2008R2:
                        templateNav.SetValue("10.50.1600.1");
                        break;
                    case SsisVersion.Ssis2012:
                        templateNav.SetValue("11.0.5058.0");
                        break;
                    case SsisVersion.Ssis2014:
                        templateNav.SetValue("12.0.2344.23");
                        break;
                    case SsisVersion.Ssis2016:
                        templateNav.SetValue("13.0.700.219");
                        break;
                    case SsisVersion.Ssis2017:
                        templateNav.SetValue("14.0.3002.68");
                        break;
                    case SsisVersion.Ssis2019:
                        templateNav.SetValue("15.0.0.0");
                        break;
                    default:
                        templateNav.SetValue("15.0.0.0");
                        break;

                }
            }
            catch (Exception)
            {
                // Our project parser isn't 100% and sometimes throws errors...these errors should be related to the reading stuff back in and not missing a change
            }
        }

        private void SaveProjectDeploymentProjectFile()
        {
            var projectDirectory = Path.GetDirectoryName(_projectPath);

            if (!string.IsNullOrEmpty(projectDirectory) && !Directory.Exists(projectDirectory))
            {
                Directory.CreateDirectory(projectDirectory);
            }

            var projectStream = GetType().Assembly.GetManifestResourceStream("Ixvatro.Biml.SsisEmitter.Content.DataTransformationsProject2012.dtproj");

            if (projectStream == null)
            {
                Context.RunnableContext.ValidationReporter.Report(Severity.Warning, "The dtproj template could not be found.");
                return;
            }

            _projectXmlDocument.Load(projectStream);
            if (_projectXmlDocument != null)
            {
                // Later lookups without a leading slash are relative to this Project node, so
                // "Database" and "Miscellaneous" must be its direct children.
                var templateNav = _projectXmlDocument.CreateNavigator().SelectSingleNode("//Project");
                WriteDtProjVersion(templateNav);
                templateNav.SelectSingleNode("/Project").AppendChildElement(string.Empty, "DeploymentModel", string.Empty, "Project");
                // Name and FullPath both hold only the file name, such as "Etl.database", so the
                // reference is relative to the project folder.
                templateNav.SelectSingleNode("Database").AppendChildElement(string.Empty, "Name", string.Empty,
               Path.GetFileName(_projectDatabaseFilePath));

                templateNav.SelectSingleNode("Database").AppendChildElement(string.Empty, "FullPath", string.Empty,
                    Path.GetFileName(_projectDatabaseFilePath));
                // Versions other than 2016, 2017 and 2019 get no TargetServerVersion element from
                // this code.
                if (Context.SsisVersion == SsisVersion.Ssis2016)
                {
                    templateNav.SelectSingleNode("//Options").AppendChildElement(string.Empty, "TargetServerVersion", string.Empty, "SQLServer2016");
                }
                else if (Context.SsisVersion == SsisVersion.Ssis2017)
                {
                    templateNav.SelectSingleNode("//Options").AppendChildElement(string.Empty, "TargetServerVersion", string.Empty, "SQLServer2017");
                }
                else if (Context.SsisVersion == SsisVersion.Ssis2019)
                {
                    templateNav.SelectSingleNode("//Options").AppendChildElement(string.Empty, "TargetServerVersion", string.Empty, "SQLServer2019");
                }

                // Must run before the manifest is read below, because it is what writes the
                // SSIS:Project element into Manifest.
                CreateProjectManifest(templateNav);

                var ispacManifest = templateNav.SelectSingleNode("//Manifest");
                // Moves from Manifest onto its first child, so the cached text is that child
                // rather than the Manifest wrapper.
                ispacManifest.MoveToFirstChild();
                _ispacCache["@Project.manifest"] = ispacManifest.OuterXml;
                
                var navMisc = templateNav.SelectSingleNode("Miscellaneous");
                // Each item is prepended, so items end up in reverse order: MiscFiles [a, b] puts
                // b's ProjectItem before a's.
                foreach (var accessory in MiscFiles)
                {
                    navMisc.PrependChildElement(string.Empty, "ProjectItem", string.Empty, string.Empty);
                    // Steps into the new ProjectItem to add Name and FullPath, then returns to
                    // Miscellaneous for the next prepend.
                    navMisc.MoveToFirstChild();
                    navMisc.AppendChildElement(string.Empty, "Name", string.Empty, Path.GetFileName(accessory));
                    navMisc.AppendChildElement(string.Empty, "FullPath", string.Empty, accessory);
                    navMisc.MoveToParent();
                }

                // Saved as UTF-8 through an XmlTextWriter, which overwrites any existing file.
                using (var xwProject = new XmlTextWriter(_projectPath, Encoding.UTF8))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_projectPath));
                    _projectXmlDocument.Save(xwProject);
                }
            }
        }

        /// <summary>
        /// Appends an SSIS:Project element to the template's Manifest in two passes. The first
        /// writer lays down the skeleton: protection level, project properties, empty Packages and
        /// ConnectionManagers lists, and DeploymentInfo with the project connection parameters and
        /// an empty PackageInfo. Once that writer is closed the new nodes are in the document, and
        /// later writers find them by SSIS-prefixed XPath. They then append one entry per package,
        /// one per package part and one per connection manager, and each package file is recorded
        /// for the archive.
        /// </summary>
        private void CreateProjectManifest(XPathNavigator templateNav)
        {
            // Nodes written through this writer reach the document only when it is closed.
            var manifestWriter = templateNav.SelectSingleNode("//Manifest").AppendChild();
            manifestWriter.WriteStartElement("SSIS", "Project", "www.microsoft.com/SqlServer/SSIS");
            // Falls back to EncryptSensitiveWithUserKey when the project was created without a
            // project node.
            manifestWriter.WriteAttributeString("SSIS", "ProtectionLevel", "www.microsoft.com/SqlServer/SSIS",
                _packageProjectNode != null ? _packageProjectNode.ProtectionLevel.ToString() : "EncryptSensitiveWithUserKey");

            // Project attributes (PackageInfo.Properties).
            manifestWriter.WriteStartElement("SSIS", "Properties", "www.microsoft.com/SqlServer/SSIS");
            // A fresh project ID is generated on every write.
            WritePackageInfoProperty(manifestWriter, "ID", Guid.NewGuid().ToString("B"));
            // Uses the project file's base name, e.g. "Etl" for "Etl.dtproj".
            WritePackageInfoProperty(manifestWriter, "Name", Path.GetFileNameWithoutExtension(_projectPath));
            WritePackageInfoProperty(manifestWriter, "VersionMajor", "1");
            WritePackageInfoProperty(manifestWriter, "VersionMinor", "0");
            WritePackageInfoProperty(manifestWriter, "VersionBuild", "0");
            WritePackageInfoProperty(manifestWriter, "VersionComments", string.Empty);
            WritePackageInfoProperty(manifestWriter, "CreationDate", DateTime.Now.ToString("2012-09-23T23:58:43.6178919-04:00", CultureInfo.InvariantCulture));
            WritePackageInfoProperty(manifestWriter, "CreatorName", string.Empty);
            WritePackageInfoProperty(manifestWriter, "CreatorComputerName", string.Empty);
            WritePackageInfoProperty(manifestWriter, "Description", string.Empty);
            WritePackageInfoProperty(manifestWriter, "FormatVersion", "1");
            manifestWriter.WriteEndElement(); // Properties

            // Packages.
            manifestWriter.WriteStartElement("SSIS", "Packages", "www.microsoft.com/SqlServer/SSIS");
            // This is for the packages that will appear in the Integration Services Catalog
            manifestWriter.WriteEndElement(); // Packages

            // Connections.
            manifestWriter.WriteStartElement("SSIS", "ConnectionManagers", "www.microsoft.com/SqlServer/SSIS");
            manifestWriter.WriteEndElement(); // ConnectionManagers

            // Parameter and connection usage locations.
            manifestWriter.WriteStartElement("SSIS", "DeploymentInfo", "www.microsoft.com/SqlServer/SSIS");
            manifestWriter.WriteStartElement("SSIS", "ProjectConnectionParameters", "www.microsoft.com/SqlServer/SSIS");
            foreach (var connectionManager in _connectionManagers)
            {
                string fragment;
                // Only connection managers with a fragment registered in
                // Context.ConnectionParameters contribute, and each fragment is copied into
                // ProjectConnectionParameters as it stands.
                if (Context.ConnectionParameters.TryGetValue(connectionManager, out fragment))
                {
                    using (var stringReader = new StringReader(fragment))
                    {
                        // Fragment conformance lets the text hold several sibling elements without
                        // a single root element.
                        using (var xmlReader = XmlReader.Create(stringReader,
                                                                new XmlReaderSettings
                                                                    {
                                                                        ConformanceLevel
                                                                            =
                                                                            ConformanceLevel
                                                                            .Fragment
                                                                    }))
                        {
                            // Read the fragment using the .NET library.
                            manifestWriter.WriteNode(xmlReader, true);
                        }
                    }
                }
            }
            manifestWriter.WriteEndElement(); // ProjectConnectionParameters
            manifestWriter.WriteStartElement("SSIS", "PackageInfo", "www.microsoft.com/SqlServer/SSIS");
            manifestWriter.WriteEndElement(); // PackageInfo
            manifestWriter.WriteEndElement(); // DeploymentInfo
            manifestWriter.WriteEndElement(); // SSIS.Project

            // Closing commits the skeleton, so the SSIS:Packages, SSIS:PackageInfo and
            // SSIS:ConnectionManagers nodes can be selected below.
            manifestWriter.Close();

            // Packages (and packages' manifests).
            var namespaceManager = new XmlNamespaceManager(templateNav.NameTable);
            // The new elements carry the SSIS prefix, so the XPath lookups below need this mapping
            // to find them.
            namespaceManager.AddNamespace("SSIS", "www.microsoft.com/SqlServer/SSIS");

            foreach (var package in _packages)
            {
                // A new writer is opened for each package because each one is closed after a
                // single element; entries append in package order.
                var nextPackage = templateNav.SelectSingleNode("//SSIS:Packages", namespaceManager).AppendChild();
                nextPackage.WriteStartElement("SSIS", "Package", "www.microsoft.com/SqlServer/SSIS");
                nextPackage.WriteAttributeString("SSIS", "Name", "www.microsoft.com/SqlServer/SSIS", package.PackageFileName);
                // Every package is marked as an entry point.
                nextPackage.WriteAttributeString("SSIS", "EntryPoint", "www.microsoft.com/SqlServer/SSIS", "1");
                nextPackage.WriteEndElement(); // Package
                nextPackage.Close();

                // Package info.
                var nextPackageMetaData = templateNav.SelectSingleNode("//SSIS:PackageInfo", namespaceManager).AppendChild();
                nextPackageMetaData.WriteStartElement("SSIS", "PackageMetaData", "www.microsoft.com/SqlServer/SSIS");
                nextPackageMetaData.WriteAttributeString("SSIS", "Name", "www.microsoft.com/SqlServer/SSIS", package.PackageFileName);
                nextPackageMetaData.WriteStartElement("SSIS", "Properties", "www.microsoft.com/SqlServer/SSIS");
                // ID and Name come from the package itself. Version fields use the package's
                // properties when present and otherwise default to "1", "0", "0" and a newly
                // generated GUID.
                WritePackageInfoProperty(nextPackageMetaData, "ID", package.DtsxId);
                WritePackageInfoProperty(nextPackageMetaData, "Name", package.Name);
                WritePackageInfoProperty(nextPackageMetaData, "VersionMajor", GetPackagePropertyValue(package, "VersionMajor", "1"));
                WritePackageInfoProperty(nextPackageMetaData, "VersionMinor", GetPackagePropertyValue(package, "VersionMinor", "0"));
                WritePackageInfoProperty(nextPackageMetaData, "VersionBuild", GetPackagePropertyValue(package, "VersionBuild", "0"));
                WritePackageInfoProperty(nextPackageMetaData, "VersionComments", string.Empty);
                WritePackageInfoProperty(nextPackageMetaData, "VersionGUID", GetPackagePropertyValue(package, "VersionGUID", Utility.CreateSsisFormattedGuid()));
                // "6" is used only for SSIS 2012, and "8" for any other version.
                WritePackageInfoProperty(nextPackageMetaData, "PackageFormatVersion", Context.SsisVersion == SsisVersion.Ssis2012 ? "6" : "8");
                WritePackageInfoProperty(nextPackageMetaData, "Description", string.Empty);

                var protectionLevel = package.GetPropertyByName("ProtectionLevel");
                // A missing or empty package ProtectionLevel is written as "1".
                if(protectionLevel != null && !string.IsNullOrEmpty(protectionLevel.Value))
                {
                    WritePackageInfoProperty(nextPackageMetaData, "ProtectionLevel", protectionLevel.Value);
                }
                else
                {
                    WritePackageInfoProperty(nextPackageMetaData, "ProtectionLevel", "1");
                }
                nextPackageMetaData.WriteEndElement(); // Properties

                nextPackageMetaData.WriteStartElement("SSIS", "Parameters", "www.microsoft.com/SqlServer/SSIS");
                // Only Package2012 packages add parameters; any other package leaves this
                // Parameters element empty.
                WritePackageParameters(nextPackageMetaData, package);
                nextPackageMetaData.WriteEndElement(); // Parameters

                nextPackageMetaData.WriteEndElement(); // PackageMetaData
                nextPackageMetaData.Close();

                // The package path is joined to the project folder, and the archive reads it from
                // there, so the .dtsx file must exist when CreateIsPacFile runs.
                _ispacFilePathCache[package.PackageFileName] = PathManager.AddSubpath(ProjectFolderPath, package.PackageFileName);
            }

            //Package Parts
            if (_packageParts.Count > 0)
            {
                // ControlFlowParts is inserted as the next sibling of
                // DeploymentModelSpecificContent, not inside it, with one ProjectItem per part
                // that uses the file name as both Name and FullPath.
                var partsWriter = templateNav.SelectSingleNode("//DeploymentModelSpecificContent").InsertAfter();
                partsWriter.WriteStartElement("ControlFlowParts");

                foreach (var packagePart in _packageParts)
                {
                    partsWriter.WriteStartElement("ProjectItem");
                    partsWriter.WriteStartElement("Name");
                    partsWriter.WriteValue(packagePart.PackageFileName);
                    partsWriter.WriteEndElement();
                    partsWriter.WriteStartElement("FullPath");
                    partsWriter.WriteValue(packagePart.PackageFileName);
                    partsWriter.WriteEndElement();
                    partsWriter.WriteEndElement();
                }

                partsWriter.WriteEndElement();
                partsWriter.Close();
            }


            // Each entry names "<Name>.conmgr", the same file name SaveConnectionManagerFiles
            // writes and records for the archive.
            foreach (var connectionManager in _connectionManagers)
            {
                var nextConnectionManager = templateNav.SelectSingleNode("//SSIS:ConnectionManagers", namespaceManager).AppendChild();
                nextConnectionManager.WriteStartElement("SSIS", "ConnectionManager", "www.microsoft.com/SqlServer/SSIS");
                nextConnectionManager.WriteAttributeString("SSIS", "Name", "www.microsoft.com/SqlServer/SSIS",
                    string.Format(CultureInfo.InvariantCulture, "{0}.conmgr", connectionManager.Name));
                nextConnectionManager.WriteEndElement(); // ConnectionManager
                nextConnectionManager.Close();
            }
        }

        /// <summary>
        /// Retrieves the value of the given property from the given package.
        /// </summary>
        /// <param name="package">Package object from which to retrieve property.</param>
        /// <param name="propertyName">Property to retrieve.</param>
        /// <param name="defaultValue">Default value to use if property is not found.</param>
        /// <returns>Property value as a string.</returns>
        private string GetPackagePropertyValue(IPackage package, string propertyName, string defaultValue)
        {
            var property = package.GetPropertyByName(propertyName);
            // An empty string counts as present and is returned; only a missing property or a null
            // value falls back to the default.
            if (property != null && property.Value != null)
            {
                return property.Value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Writes out parameters for the given package.
        /// </summary>
        /// <param name="packageInfoWriter">XML writer for package info.</param>
        /// <param name="package">Package from which to retrieve parameters.</param>
        private void WritePackageParameters(XmlWriter packageInfoWriter, IPackage package)
        {
            // Only a Package2012 exposes the package parameters and connection managers read here;
            // any other IPackage writes nothing.
            var realPackage = package as Package2012;
            if (realPackage != null)
            {
                // package parameters.
                foreach (var packageParameter in realPackage.PackageParameters)
                {
                    WritePackageParameter(packageInfoWriter, packageParameter);
                }

                // Connection manager parameters.
                foreach (var cm in realPackage.ConnectionManagers)
                {
                    string fragment;
                    // Connection managers without a registered fragment are skipped. Fragments
                    // land inside the package's Parameters element, after the package parameters.
                    if (Context.ConnectionParameters.TryGetValue(cm, out fragment))
                    {
                        using (var stringReader = new StringReader(fragment))
                        {
                            // We trust the fragment was generated by our library. 
                            // Read the fragment using .NET
                            using (var xmlReader = XmlReader.Create(stringReader,
                                                                    new XmlReaderSettings
                                                                        {
                                                                            ConformanceLevel
                                                                                =
                                                                                ConformanceLevel
                                                                                .
                                                                                Fragment
                                                                        }))
                            {
                                packageInfoWriter.WriteNode(xmlReader, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a parameter element and attributes out using the given XML writer.
        /// </summary>
        /// <param name="packageInfoWriter">XML writer used for package metadata.</param>
        /// <param name="parameter">Object representing parameter which will be used to build output.</param>
        private static void WritePackageParameter(XmlWriter packageInfoWriter, PackageParameter parameter)
        {
            // A missing or blank IncludeInDebugDump becomes "0", and a stored "100" is also
            // written as "0"; any other value passes through unchanged.
            var value = GetPackageParameterPropertyValue(parameter, "IncludeInDebugDump");
            value = value.IsNullOrWhiteSpace() ? "0" : value;
            value = (value == "100") ? "0" : value;
            // With no ParameterValue, the type falls back to TypeCode.UInt16, written as "8", and
            // the value to an empty string. Otherwise the value's data type is converted to a
            // TypeCode and written as its integer.
            var dataType = ((int)(parameter.ParameterValue == null ? TypeCode.UInt16 : Utility.ConvertToTypeCode(parameter.ParameterValue.DataType))).ToString(CultureInfo.InvariantCulture);
            var val = (parameter.ParameterValue == null ? string.Empty : parameter.ParameterValue.Value.UnescapedValue);

            // A non-empty value for a Boolean will not be parsed correctly by SSIS.
            if (dataType == ((int)TypeCode.Boolean).ToString(CultureInfo.InvariantCulture))
            {
                // make sure string is in lower case.
                val = val.ToLowerInvariant();
            }
            else
            {
                DateTime temp;
                // "16" is the integer of TypeCode.DateTime; a value that parses is rewritten in
                // the sortable "s" pattern, and anything else is kept as given.
                if (dataType == "16" && DateTime.TryParse(val, out temp))
                {
                    val = temp.ToString("s");
                }
            }

            packageInfoWriter.WriteStartElement("SSIS", "Parameter", "www.microsoft.com/SqlServer/SSIS");
            packageInfoWriter.WriteAttributeString("SSIS", "Name", "www.microsoft.com/SqlServer/SSIS", parameter.Name);

            packageInfoWriter.WriteStartElement("SSIS", "Properties", "www.microsoft.com/SqlServer/SSIS");
            // ID, CreationName, Description, Required and Sensitive are copied from the
            // parameter's properties and are empty when missing; IncludeInDebugDump, Value and
            // DataType use the normalized values computed above.
            WritePackageInfoProperty(packageInfoWriter, "ID", GetPackageParameterPropertyValue(parameter, "DTSID"), false);
            WritePackageInfoProperty(packageInfoWriter, "CreationName", GetPackageParameterPropertyValue(parameter, "CreationName"), false);
            WritePackageInfoProperty(packageInfoWriter, "Description", GetPackageParameterPropertyValue(parameter, "Description"), false);
            WritePackageInfoProperty(packageInfoWriter, "IncludeInDebugDump", value, false);
            WritePackageInfoProperty(packageInfoWriter, "Required", GetPackageParameterPropertyValue(parameter, "Required"), false);
            WritePackageInfoProperty(packageInfoWriter, "Sensitive", GetPackageParameterPropertyValue(parameter, "Sensitive"), false);
            WritePackageInfoProperty(packageInfoWriter, "Value", val, false);
            WritePackageInfoProperty(packageInfoWriter, "DataType", dataType, false);
            packageInfoWriter.WriteEndElement(); // Properties

            packageInfoWriter.WriteEndElement(); // Parameter
        }

        /// <summary>
        /// Gets the value of the given property from the given PropertyProvider.
        /// </summary>
        /// <param name="parameter">PropertyProvider from which to retrieve the property value.</param>
        /// <param name="propertyName">Name of the property for which to retrieve value.</param>
        /// <returns>String representing property value.</returns>
        private static string GetPackageParameterPropertyValue(PropertyProvider parameter, string propertyName)
        {
            // The first property whose name matches exactly wins; when there is none, an empty
            // string is returned instead of null.
            var dtsProperty = parameter.Properties.FirstOrDefault(i => i.Name == propertyName);
            return dtsProperty != null ? dtsProperty.Value : string.Empty;
        }


        /// <summary>
        /// Writes an SSIS:Property element with an SSIS:Name attribute and the value as text.
        /// xml:space="preserve" is added only when requested and the value is null or whitespace;
        /// every call in this class leaves that flag off.
        /// </summary>
        public static void WritePackageInfoProperty(XmlWriter packageInfoWriter, string name, string value, bool emitSpacePreserve = false)
        {
            packageInfoWriter.WriteStartElement("SSIS", "Property", "www.microsoft.com/SqlServer/SSIS");
            packageInfoWriter.WriteAttributeString("SSIS", "Name", "www.microsoft.com/SqlServer/SSIS", name);

            if (emitSpacePreserve && value.IsNullOrWhiteSpace())
            {
                packageInfoWriter.WriteAttributeString("xml", "space", null, "preserve");
            }

            packageInfoWriter.WriteString(value);
            packageInfoWriter.WriteEndElement(); // Property
        }

        /// <summary>
        /// Builds the package deployment project file. It uses the 2012 template for SSIS 2012 or
        /// later and the older template otherwise, then sets the version and the database
        /// reference. For 2012 or later it also marks the deployment model as Package and adds a
        /// DTSPackages list to Manifest. Each package becomes a DtsPackage with Name and FullPath
        /// set to its file name and an empty References element, the same layout
        /// CheckIfProjectFileShouldBeBuilt reads back.
        /// </summary>
        private void SavePackageDeploymentProjectFile()
        {
            Stream stream;

            if (Context.SsisVersion >= SsisVersion.Ssis2012)
            {
                stream = GetType().Assembly.GetManifestResourceStream("Ixvatro.Biml.SsisEmitter.Content.DataTransformationsProject2012.dtproj");
            }
            else
            {
                stream = GetType().Assembly.GetManifestResourceStream("Ixvatro.Biml.SsisEmitter.Content.DataTransformationsProject.dtproj");
            }

            if (stream == null)
            {
                Context.RunnableContext.ValidationReporter.Report(Severity.Warning, "The dtproj template could not be found.");
                return;
            }

            _projectXmlDocument.Load(stream);

            if (_projectXmlDocument != null)
            {
                var templateNav = _projectXmlDocument.CreateNavigator().SelectSingleNode("//Project");

                WriteDtProjVersion(templateNav);

                templateNav.SelectSingleNode("Database").AppendChildElement(string.Empty, "Name", string.Empty, Path.GetFileName(_projectDatabaseFilePath));

                templateNav.SelectSingleNode("Database").AppendChildElement(string.Empty, "FullPath", string.Empty, Path.GetFileName(_projectDatabaseFilePath));

                if (Context.SsisVersion >= SsisVersion.Ssis2012)
                {
                    templateNav.SelectSingleNode("/Project").AppendChildElement(string.Empty, "DeploymentModel", string.Empty, "Package");
                    // For earlier versions no DTSPackages element is added here; the loop below
                    // looks one up in the template as loaded.
                    templateNav.SelectSingleNode("//Manifest").AppendChildElement(string.Empty, "DTSPackages", string.Empty, string.Empty);
                }

                if (Context.SsisVersion == SsisVersion.Ssis2016)
                {
                    templateNav.SelectSingleNode("//Options").AppendChildElement(string.Empty, "TargetServerVersion", string.Empty, "SQLServer2016");
                }
                else if (Context.SsisVersion == SsisVersion.Ssis2017)
                {
                    templateNav.SelectSingleNode("//Options").AppendChildElement(string.Empty, "TargetServerVersion", string.Empty, "SQLServer2017");
                }
                else if (Context.SsisVersion == SsisVersion.Ssis2019)
                {
                    templateNav.SelectSingleNode("//Options").AppendChildElement(string.Empty, "TargetServerVersion", string.Empty, "SQLServer2019");
                }

                foreach (var p in _packages)
                {
                    // A new writer per package appends each DtsPackage after the previous one, in
                    // package order.
                    var writer = templateNav.SelectSingleNode("//DTSPackages").AppendChild();

                    writer.WriteStartElement("DtsPackage");
                    if (Context.SsisVersion >= SsisVersion.Ssis2012)
                    {
                        // The FormatVersion attribute of 6 is written only for SSIS 2012 or later.
                        writer.WriteStartAttribute("FormatVersion");
                        writer.WriteValue(6);
                        writer.WriteEndAttribute();
                    }

                    writer.WriteStartElement("Name");
                    writer.WriteValue(p.PackageFileName);
                    writer.WriteEndElement();

                    writer.WriteStartElement("FullPath");
                    writer.WriteValue(p.PackageFileName);
                    writer.WriteEndElement();

                    writer.WriteStartElement("References");
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                    writer.Close();
                }

                if (_packageParts.Count > 0)
                {
                    // Same ControlFlowParts layout as in project deployment, inserted after
                    // DeploymentModelSpecificContent.
                    var partsWriter = templateNav.SelectSingleNode("//DeploymentModelSpecificContent").InsertAfter();
                    partsWriter.WriteStartElement("ControlFlowParts");

                    foreach (var packagePart in _packageParts)
                    {
                        partsWriter.WriteStartElement("ProjectItem");
                        partsWriter.WriteStartElement("Name");
                        partsWriter.WriteValue(packagePart.PackageFileName);
                        partsWriter.WriteEndElement();
                        partsWriter.WriteStartElement("FullPath");
                        partsWriter.WriteValue(packagePart.PackageFileName);
                        partsWriter.WriteEndElement();
                        partsWriter.WriteEndElement();
                    }

                    partsWriter.WriteEndElement();
                    partsWriter.Close();
                }

                // Items end up in reverse MiscFiles order, the same as in project deployment.
                var navMisc = templateNav.SelectSingleNode("Miscellaneous");
                foreach (var accessory in MiscFiles)
                {
                    navMisc.PrependChildElement(string.Empty, "ProjectItem", string.Empty, string.Empty);
                    navMisc.MoveToFirstChild();
                    navMisc.AppendChildElement(string.Empty, "Name", string.Empty, Path.GetFileName(accessory));
                    navMisc.AppendChildElement(string.Empty, "FullPath", string.Empty, accessory);
                    navMisc.MoveToParent();
                }

                // Unlike the project deployment path, nothing is cached for the archive here.
                Directory.CreateDirectory(Path.GetDirectoryName(_projectPath));
                _projectXmlDocument.Save(_projectPath);
            }
        }

        /// <summary>
        /// Writes the .dtproj.user file only when it is missing. It loads the embedded template
        /// into the shared document and sets Run64BitRuntime to match the bitness of the current
        /// process. It also names the startup package when the project node marks one.
        /// </summary>
        private void SaveUserFile()
        {
            if (!File.Exists(_projectUserFilePath))
            {


                var stream = GetType().Assembly.GetManifestResourceStream("Ixvatro.Biml.SsisEmitter.Content.DataTransformationsProject.dtproj.user");
                if (stream == null)
                {
                    Context.RunnableContext.ValidationReporter.Report(Severity.Warning, "The dtproj.user template could not be found.");
                    return;

                }
                // IntPtr.Size is 8 in a 64-bit process, so a 32-bit process writes "false".
                var runIn64BitMode = IntPtr.Size == 8;

                // This replaces whatever the shared document held; in Save the project file has
                // already been written by this point.
                _projectXmlDocument.Load(stream);
                _projectXmlDocument.CreateNavigator().SelectSingleNode("//Run64BitRuntime").SetValue(runIn64BitMode ? "true" : "false");

                if (_packageProjectNode != null)
                {
                    // The first package node marked as startup is used, and its translated Package
                    // must be set for StartupObjectID to be written.
                    var startupObject = _packageProjectNode.Packages.FirstOrDefault(i => i.IsStartupObject);
                    if (startupObject != null && startupObject.Package != null)
                    {
                        _projectXmlDocument.CreateNavigator().SelectSingleNode("//StartupObjectID").SetValue(startupObject.Package.PackageFileName);
                    }
                }

                Directory.CreateDirectory(Path.GetDirectoryName(_projectUserFilePath));
                _projectXmlDocument.Save(_projectUserFilePath);
            }
        }
        #endregion

        #region Public Interface 
        
        public string Name { get; private set; }

        /// <summary>
        /// Returns the live collection, so callers add package nodes to it directly.
        /// </summary>
        public Collection<AstPackageNode> PackageNodes
        {
            get { return _packageNodes; }
        }

        /// <summary>
        /// Returns null when no connection manager has exactly this name.
        /// </summary>
        public IConnectionManager GetConnectionManager(string name)
        {
            return _connectionManagers.FirstOrDefault(item => item.Name == name);
        }

        public bool ConnectionManagerExists(string name)
        {
            return _connectionManagers.Any(item => item.Name == name);
        }

        /// <summary>
        /// Returns false and leaves the existing entry untouched when a manager with the same name
        /// is already present. Only a newly added manager gets IsProjectConnection set, which is
        /// true for SSIS 2012 or later under project deployment.
        /// </summary>
        public bool AddConnectionManager(Context context, IConnectionManager connectionManager)
        {
            if (!ConnectionManagerExists(connectionManager.Name))
            {
                connectionManager.IsProjectConnection = (context.SsisVersion >= SsisVersion.Ssis2012 &&
                                                         context.SsisDeploymentModel == SsisDeploymentModel.ProjectDeployment);
                _connectionManagers.Add(connectionManager);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false for a node already in the collection, so a parameter added twice is
        /// written to Project.params only once.
        /// </summary>
        public bool AddProjectParameter(AstParameterNode astParameterNode)
        {
            if (!_projectParameters.Contains(astParameterNode))
            {
                _projectParameters.Add(astParameterNode);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Paths listed under Miscellaneous in the project file, with the file name as Name and the
        /// path as given as FullPath.
        /// </summary>
        public Collection<string> MiscFiles { get; private set; }
        public IEnumerable<AstParameterNode> ProjectParameters
        {
            get { return _projectParameters; }
        }
        #endregion

        /// <summary>
        /// Deletes the project folder recursively and recreates it empty. Any error during deletion
        /// is ignored, so whatever could not be removed stays in place when the folder is
        /// recreated.
        /// </summary>
        public void CleanProjectDirectory()
        {
            // Cleanup the project folder.
            if (Directory.Exists(ProjectFolderPath))
            {
                try
                {
                    Directory.Delete(ProjectFolderPath, true);
                }
                catch { }
            }

            Directory.CreateDirectory(ProjectFolderPath);
        }
    }
}
