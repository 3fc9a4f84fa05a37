using System.IO;
using System.Linq;
using Ixvatro.Languages.Biml.Project;

namespace Ixvatro.Languages.Biml.Task
{
    public partial class AstPackageNode
    {
        /// <summary>
        /// The folder the package file is written to: its project's folder when a package
        /// project lists it, otherwise the target folder itself.
        /// </summary>
        public string PackageFolder(string targetPath)
        {
            var root = FirstParent<AstRootNode>();
            if (root != null)
            {
                foreach (AstPackageProjectNode project in root.Projects.OfType<AstPackageProjectNode>())
                {
                    if (project.Packages.Any(p => p.Package == this))
                    {
                        return project.ProjectFolder(targetPath);
                    }
                }
            }

            return targetPath;
        }
    }
}
