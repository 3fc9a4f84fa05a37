using System.Collections.Generic;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.FileFormat;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Task;

namespace Ixvatro.Biml.SsisImporter
{
    /// <summary>
    /// The Biml nodes an SSIS import produced, by kind (the importer itself is not in this code; the import results
    /// view model reads these lists).
    /// </summary>
    public class SsisImportResults
    {
        public SsisImportResults()
        {
            PackageProjects = new List<AstPackageProjectNode>();
            Connections = new List<AstConnectionBaseNode>();
            Packages = new List<AstPackageNode>();
            FileFormats = new List<AstFileFormatBaseNode>();
            ScriptProjects = new List<AstScriptProjectNode>();
        }

        public IList<AstPackageProjectNode> PackageProjects { get; private set; }

        public IList<AstConnectionBaseNode> Connections { get; private set; }

        public IList<AstPackageNode> Packages { get; private set; }

        public IList<AstFileFormatBaseNode> FileFormats { get; private set; }

        public IList<AstScriptProjectNode> ScriptProjects { get; private set; }
    }
}
