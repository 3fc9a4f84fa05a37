/*
 * Turns SSIS import results into a two-level selectable tree. Package projects, connections,
 * packages, file formats and script projects each get a group node, and each imported node becomes
 * a child proxy item. The whole tree starts selected. Each group and item carries its own icon
 * resource key, which is resolved only when the icon is first read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Ixvatro.Biml.SsisImporter;
using Ixvatro.BimlStudio.ViewModels.LogicalView;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.FileFormat;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.Dialogs.ImportPackages
{
    public class SsisImportResultsViewModel : GroupViewModelBase
    {
        public SsisImportResults SsisImportResults { get; private set; }

        public string SaveSsisOptionsPath { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SsisImportResultsViewModel"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="ssisImportResults">The SSIS import results.</param>
        public SsisImportResultsViewModel(ViewModelBase parent, SsisImportResults ssisImportResults)
            : base(parent)
        {
            // Kept so the caller can reach the original result collections alongside the tree
            // built from them.
            SsisImportResults = ssisImportResults;

            // The order of these calls sets the order in which the groups appear.
            AddGroup(ssisImportResults.PackageProjects, "Package Projects", "groupIcon16_AstProjectBaseNode", "icon16_AstPackageProjectNode");
            AddGroup(ssisImportResults.Connections, "Connections", "groupIcon16_AstConnectionBaseNode", "icon16_AstConnectionBaseNode");
            AddGroup(ssisImportResults.Packages, "Packages", "groupIcon16_AstPackageNode", "icon16_AstPackageNode");
            AddGroup(ssisImportResults.FileFormats, "File Formats", "groupIcon16_AstFileFormatNode", "icon16_AstFileFormatNode");
            AddGroup(ssisImportResults.ScriptProjects, "Script Projects", "groupIcon16_AstScriptProjectNode", "icon16_AstScriptProjectNode");
        }

        /// <summary>
        /// An empty collection adds no group at all, so a result with no connections shows no
        /// Connections node.
        /// </summary>
        private void AddGroup<T>(IList<T> collection, string label, string groupIconKey, string itemIconKey) where T : AstNamedNode
        {
            if (collection.Count > 0)
            {
                // The label includes the count; three packages give "Packages (3)". The invariant
                // culture keeps the number format the same on every machine.
                var modelGroup = new NamedPlaceholderViewModelGroup(string.Format(CultureInfo.InvariantCulture, "{0} ({1})", label, collection.Count), this, groupIconKey) {IsTriSelected = true};

                foreach (var item in collection)
                {
                    // Each item is parented to its group rather than to this view model, and it
                    // keeps a reference to the imported node.
                    var model = new NamedPlaceholderProxyViewModel(item.Name, item, modelGroup, itemIconKey) {IsTriSelected = true};
                    modelGroup.FilterCollection.Add(model);
                }

                // The group is added only after it is filled, so it never appears here without its
                // children.
                FilterCollection.Add(modelGroup);
            }
        }
    }
}
