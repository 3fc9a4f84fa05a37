using System.IO;

namespace Ixvatro.Languages.Biml.Project
{
    public partial class AstPackageProjectNode
    {
        /// <summary>
        /// The project's own folder under the target folder, named after the project.
        /// </summary>
        public string ProjectFolder(string targetPath)
        {
            return Path.Combine(targetPath, Name);
        }

        /// <summary>
        /// The project file in the project's folder: the given file name, or the project name
        /// with the .dtproj extension.
        /// </summary>
        public string ProjectPath(string targetPath)
        {
            return Path.Combine(ProjectFolder(targetPath), string.IsNullOrEmpty(ProjectFileName) ? Name + ".dtproj" : ProjectFileName);
        }
    }
}
