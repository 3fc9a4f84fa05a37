// Stand-ins for the parts of the editor application shell that the documentation previews (schema, lineage and
// reference documentation) use: the project manager and project view model, template items, the Biml template
// loader and the lineage page's selection. Written from the callers in 005 ViewModels/Documentation; only the
// members they use.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using Ixvatro.BimlStudio.ViewModels.LogicalView;
using Ixvatro.BimlStudio.ViewModels.ProjectView;
using Ixvatro.Flow.FlowFramework.BimlScriptPrecompiledAssemblyPackages;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels
{
    public partial class AstEngineViewModel
    {
        /// <summary>
        /// The project's file manager (stand-in: whatever the host sets).
        /// </summary>
        public BimlFileManager BimlFileManager { get; set; }
    }
}

namespace Ixvatro.BimlStudio.ViewModels.LogicalView
{
    public partial class BundleFileViewModel
    {
        private TemplateViewModelGroup _astBimlDocSchemaGraphGroup;

        /// <summary>
        /// The bundle's schema graph templates.
        /// </summary>
        public TemplateViewModelGroup AstBimlDocSchemaGraphGroup
        {
            get { return _astBimlDocSchemaGraphGroup ?? (_astBimlDocSchemaGraphGroup = new TemplateViewModelGroup(this)); }
        }
    }
}

namespace Ixvatro.BimlStudio.ViewModels.ProjectView
{
    /// <summary>
    /// A project or bundle template file (e.g. a .schemagraph.bimldoc) in the logical view.
    /// </summary>
    public class TemplateViewModel : ViewModelBase
    {
        public TemplateViewModel(BimlFile bimlFile, ViewModelBase treeParent)
            : base(treeParent)
        {
            BimlFile = bimlFile;
        }

        public BimlFile BimlFile { get; private set; }

        public string FilePath
        {
            get { return BimlFile.FilePath; }
        }

        public string Name
        {
            get { return Path.GetFileName(BimlFile.FilePath); }
        }
    }

    /// <summary>
    /// The logical-view group of BimlDoc schema graph templates.
    /// </summary>
    public class TemplateViewModelGroup : GroupViewModelBase
    {
        public TemplateViewModelGroup(ViewModelBase treeParent)
            : base(treeParent)
        {
        }
    }

    /// <summary>
    /// The open project.
    /// </summary>
    public class ProjectViewModel : ViewModelBase
    {
        private GenericFile _selectedBimlDocSettingsFile;
        private GenericFile _selectedBimlDocTemplateFile;

        public ProjectViewModel(ViewModelBase treeParent)
            : base(treeParent)
        {
            BundleFiles = new ObservableCollection<BundleFileViewModel>();
            AstBimlDocSchemaGraphGroup = new TemplateViewModelGroup(this);
        }

        public ObservableCollection<BundleFileViewModel> BundleFiles { get; private set; }

        public TemplateViewModelGroup AstBimlDocSchemaGraphGroup { get; private set; }

        public bool IsAutoUpdateDocumentationPreviewEnabled { get; set; }

        public GenericFile SelectedBimlDocSettingsFile
        {
            get { return _selectedBimlDocSettingsFile; }
            set { _selectedBimlDocSettingsFile = value; OnPropertyChanged("SelectedBimlDocSettingsFile"); }
        }

        public GenericFile SelectedBimlDocTemplateFile
        {
            get { return _selectedBimlDocTemplateFile; }
            set { _selectedBimlDocTemplateFile = value; OnPropertyChanged("SelectedBimlDocTemplateFile"); }
        }
    }

}

namespace Ixvatro.BimlStudio.Managers
{
    using Ixvatro.BimlStudio.ViewModels.ProjectView;

    /// <summary>
    /// Holds the open project (stand-in: whatever the host sets).
    /// </summary>
    public class ProjectManager
    {
        private static readonly ProjectManager _instance = new ProjectManager();

        public static ProjectManager GetInstance()
        {
            return _instance;
        }

        public ProjectViewModel CurrentProjectViewModel { get; set; }
    }
}

namespace Ixvatro.BimlStudio.BimlTemplates
{
    using Ixvatro.BimlStudio.ViewModels;
    using Ixvatro.Utility.TextTemplating;

    /// <summary>
    /// Stand-in for the shell's template loader: it finds the template's text (the embedded resource, the bundle's
    /// file or the project file; an empty string when none is found) and hands its BimlScript to the compiler's
    /// expansion (Transformer) against the open project's root node, the custom parameters being the template's
    /// properties.
    /// </summary>
    public static class BimlTemplateLoader
    {
        /// <summary>
        /// The assemblies a project's BimlScript references, as the compiler's workflow (Workflows/BimlCompiler.xml)
        /// gives them to its parse phase.
        /// </summary>
        private static readonly string[] StandardAssemblyReferences = { "System", "System.Core", "System.Data", "System.Xml", "System.Xml.Linq", "Ixvatro.Biml.Extensions.dll" };

        public static string ExpandTemplateFromResource(object templateHost, string path, IDictionary<string, object> customTemplateParameters)
        {
            return ExpandTemplateFromEmbeddedResource(templateHost, Assembly.GetExecutingAssembly(), path, customTemplateParameters);
        }

        public static string ExpandTemplateFromEmbeddedResource(object templateHost, Assembly resourceAssembly, string resourceName, IDictionary<string, object> customTemplateParameters)
        {
            using (Stream stream = resourceAssembly.GetManifestResourceStream(resourceName.Replace('/', '.')))
            {
                return stream == null ? string.Empty : Expand(new StreamReader(stream).ReadToEnd(), resourceName, null, null, null, customTemplateParameters);
            }
        }

        public static string ExpandTemplateFromBundle(BundleFile bundleFile, BspcapRoot bimlScriptPrecompiledAssemblyPackageRoot, string path, IDictionary<string, object> customTemplateParameters)
        {
            foreach (BimlFile bimlFile in bundleFile.AllBimlFiles)
            {
                if (bimlFile.FilePath == path)
                {
                    return Expand(bimlFile.Text, path, bundleFile.AllBimlFiles, bundleFile, bimlScriptPrecompiledAssemblyPackageRoot, customTemplateParameters);
                }
            }

            return string.Empty;
        }

        public static string ExpandTemplate(BimlFile bimlFile, BspcapRoot bimlScriptPrecompiledAssemblyPackageRoot, IDictionary<string, object> customTemplateParameters)
        {
            return Expand(bimlFile.Text, bimlFile.FilePath, AstEngineViewModel.GetInstance().BimlFileManager?.BimlFiles, bimlFile.ParentBundleFile, bimlScriptPrecompiledAssemblyPackageRoot, customTemplateParameters);
        }

        /// <summary>
        /// The template's output: text without code nuggets as it is, and an empty string when the template has
        /// errors (as the compiler's own CallBimlScript gives).
        /// </summary>
        private static string Expand(string text, string path, IEnumerable<BimlFile> bimlFiles, BundleFile bundleFile, BspcapRoot bimlScriptPrecompiledAssemblyPackageRoot, IDictionary<string, object> customTemplateParameters)
        {
            object rootNode = AstEngineViewModel.GetInstance().AstRootNode;
            TemplatingResults results = Transformer.GetExpandedTemplate(bimlFiles, bundleFile, bimlScriptPrecompiledAssemblyPackageRoot, null, text, path, rootNode, rootNode,
                StandardAssemblyReferences, null, customTemplateParameters == null ? null : new Dictionary<string, object>(customTemplateParameters));
            if (results == null)
            {
                return text;
            }

            return results.Errors.HasErrors ? string.Empty : results.CompiledTemplate.Run(out TranslatedTextMappings mappings);
        }
    }
}

namespace Ixvatro.BimlStudio.Visualization.Lineage
{
    /// <summary>
    /// The table selected in the lineage page.
    /// </summary>
    public class LineageDiagramSelection
    {
        public string TableName { get; set; }
    }
}

namespace Ixvatro.Biml
{
    /// <summary>
    /// Anchor type of the assembly holding the embedded BimlDoc profiles (stand-in: this assembly).
    /// </summary>
    public class BimlResourcesRoot
    {
    }
}
