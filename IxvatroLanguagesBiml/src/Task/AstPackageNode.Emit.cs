using System.IO;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.Project;

namespace Ixvatro.Languages.Biml.Task
{
    public partial class AstPackageNode : IEmittableAstNode
    {
        private bool _emit = true;

        /// <summary>
        /// Whether the compiler writes the package out; the parser clears it for packages read
        /// from included files, which are only referenced. A package is emitted unless told
        /// otherwise.
        /// </summary>
        public bool Emit
        {
            get { return _emit; }
            set { _emit = value; }
        }

        public string PackageName
        {
            get { return Name; }
        }

        public string PackageType
        {
            get { return "Ssis"; }
        }

        /// <summary>
        /// The folders and paths relative to the output folder, as the SSIS emitter lays them out:
        /// the package sits in its project's folder, beside the project file (its package
        /// project's, or the one named after the package).
        /// </summary>
        public string PackageRelativeFolder
        {
            get { return PackageFolder(string.Empty); }
        }

        public string PackageRelativePath
        {
            get { return Path.Combine(PackageRelativeFolder, PackageFileName); }
        }

        public string ProjectRelativeFolder
        {
            get { return PackageRelativeFolder; }
        }

        public string ProjectRelativePath
        {
            get
            {
                var root = FirstParent<AstRootNode>();
                var project = root == null ? null : root.Projects.OfType<AstPackageProjectNode>().FirstOrDefault(p => p.Packages.Any(item => item.Package == this));
                return project != null ? project.ProjectPath(string.Empty) : Path.Combine(ProjectRelativeFolder, ProjectFileName);
            }
        }
    }
}
