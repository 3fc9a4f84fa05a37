/*
 * Assigns packages to SSIS projects, keyed both by explicit Biml package project node and by
 * project directory under the context's TargetPath. Explicit projects must be added through
 * AddProject before their packages are passed to RegisterPackage. A package that no added project
 * lists falls into an implicit project, with one implicit project per package folder.
 */
namespace Ixvatro.Biml.SsisEmitter.IR
{
    using System.Collections.Generic;
    using System.Linq;
    using Languages.Biml.Project;
    using Languages.Biml.Task;
    using Ixvatro.Utility.Files;

    public class ProjectManager
    {
        private readonly Context _context;
        private readonly Dictionary<AstPackageProjectNode, SsisProject> _packageProjects;
        private readonly Dictionary<string, SsisProject> _projectDirectoryMappings;

        /// <summary>
        /// Lists only the projects held in the directory map, one per directory.
        /// </summary>
        internal  IEnumerable<SsisProject> Projects
        {
            get
            {
                return this._projectDirectoryMappings.Values;
            }
        }

        public IEnumerable<AstPackageProjectNode> RegisterPackage(AstPackageNode package)
        {
            var matchingPackageProjects = new List<AstPackageProjectNode>();

            var mappedPackageProject = false;

            // Map package to package projects
            foreach (var packageProject in this._packageProjects.Keys.Where(packageProject => packageProject.Packages.Any(item => item.Package == package)))
            {
                matchingPackageProjects.Add(packageProject);

                // Connect packages to project
                this._packageProjects[packageProject].PackageNodes.Add(package);

                mappedPackageProject = true;
            }


            // Didn't find a project (implicit project)
            if (!mappedPackageProject)
            {
                var projectDirectory = package.PackageFolder(this._context.TargetPath);

                // The first package seen in a folder creates the implicit project, named after
                // that package's ProjectFileName, and later packages in the same folder join it.
                if (!this._projectDirectoryMappings.ContainsKey(projectDirectory))
                {
                    var fullProjectFileName = PathManager.AddSubpath(projectDirectory, package.ProjectFileName);
                    this._projectDirectoryMappings.Add(projectDirectory, new SsisProject(package.ProjectFileName, fullProjectFileName, this._context));
                }

                this._projectDirectoryMappings[projectDirectory].PackageNodes.Add(package);
            }

            return matchingPackageProjects;
        }

        public void AddProject(AstPackageProjectNode packageProject)
        {
            var projectDirectory = packageProject.ProjectFolder(this._context.TargetPath);
             var ssisProject = new SsisProject(packageProject, this._context);

            // If the directory is already mapped, the earlier project stays there and this new
            // SsisProject is kept only in the package-project map, so Projects does not list it.
            if (!this._projectDirectoryMappings.ContainsKey(projectDirectory))
            {
                this._projectDirectoryMappings.Add(projectDirectory, ssisProject);
            }

            // Adding the same package project twice keeps the first SsisProject.
            if (!this._packageProjects.ContainsKey(packageProject))
            {
                this._packageProjects.Add(packageProject, ssisProject);
            }
        }

        internal ProjectManager(Context context)
        {
            this._context = context;
            this._projectDirectoryMappings = new Dictionary<string, SsisProject>();
            this._packageProjects = new Dictionary<AstPackageProjectNode, SsisProject>();
        }
    }
}
