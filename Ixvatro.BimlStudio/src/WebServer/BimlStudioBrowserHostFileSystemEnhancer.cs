/*
 * Serves synthetic resources to the browser host's file system. The host reads
 * SyntheticResourceNames and then asks for each name's stream. Requests for BimlOnline resource
 * names are mapped to embedded resources in this assembly or to documentation files the user
 * selected in the current project. The project snapshot is built as a script from the current AST.
 * Names this code does not handle return null. The documentation and settings branches read the
 * current project view model without a null check, so they need an open project.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Ixvatro.BimlStudio.BimlTemplates;
using Ixvatro.BimlStudio.Engine;
using Ixvatro.BimlStudio.Managers;
using Ixvatro.BimlStudio.ViewModels;
using Ixvatro.BimlStudio.ViewModels.DataflowView;
using Ixvatro.BimlStudio.ViewModels.ProjectView;
using Ixvatro.Biml.Extensions.ExtensionMethods;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.Collections;
using Ixvatro.WebComponentHost.Server.FileSystems;
using Ixvatro.WebComponentHost.Server.Wrappers;
using Ixvatro.Biml;
using Ixvatro.BimlStudio.ViewModels.Documentation;

namespace Ixvatro.BimlStudio.WebServer
{
    internal class BimlStudioBrowserHostFileSystemEnhancer : IBrowserHostFileSystemEnhancer
    {
        /// <summary>
        /// Each listed name has a matching branch in GetSyntheticResourceStream. The dist entries
        /// all go through the prefix branch.
        /// </summary>
        public IEnumerable<string> SyntheticResourceNames
        {
            get { return _syntheticResourceNames; }
        }

        public Stream GetSyntheticResourceStream(string resourceName)
        {
            // Fetched on every call, but only the documentation and settings branches use it.
            var projectViewModel = ProjectManager.GetInstance().CurrentProjectViewModel;

            // Only the dist branch ignores case. The other names must match exactly.
            if (resourceName.StartsWith("Ixvatro.WebComponentHost.Resources.BimlOnline.dist.", StringComparison.OrdinalIgnoreCase))
            {
                // Keeps everything after the "BimlOnline" prefix, dot included, and puts it after
                // the SchemaGraph resource prefix. For example "...BimlOnline.dist.main.js"
                // becomes "Ixvatro.BimlStudio.Resources.WebServer.SchemaGraph.dist.main.js". This
                // branch is matched ignoring case, but the other names must match exactly.
                var name = "Ixvatro.BimlStudio.Resources.WebServer.SchemaGraph" + resourceName.Substring("Ixvatro.WebComponentHost.Resources.BimlOnline".Length);
                // GetManifestResourceStream returns null when no resource has the mapped name.
                return Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
            }
            else if (resourceName == "Ixvatro.WebComponentHost.Resources.BimlOnline.SchemaGraph.html")
            {
                // Serves this assembly's schema graph page in place of the BimlOnline one.
                return Assembly.GetExecutingAssembly().GetManifestResourceStream("Ixvatro.BimlStudio.Resources.WebServer.SchemaGraph.SchemaGraph.html");
            }
            else if (resourceName == "Ixvatro.WebComponentHost.Resources.BimlOnline.BimlStudioDocumentation.html")
            {
                // A documentation template the user selected in the project takes precedence over
                // the built-in page.
                if (projectViewModel.SelectedBimlDocTemplateFile != null)
                    return GetStream(projectViewModel.SelectedBimlDocTemplateFile);
                return Assembly.GetExecutingAssembly().GetManifestResourceStream("Ixvatro.BimlStudio.Resources.WebServer.Documentation.BimlStudioDocumentation.html");
            }
            else if (resourceName == "Ixvatro.WebComponentHost.Resources.BimlOnline.assets.project.settings.bimldoc")
            {
                // A selected settings file takes precedence over the built-in initial settings.
                if (projectViewModel.SelectedBimlDocSettingsFile != null)
                    return GetStream(projectViewModel.SelectedBimlDocSettingsFile);
                return Assembly.GetExecutingAssembly().GetManifestResourceStream("Ixvatro.BimlStudio.Resources.WebServer.Documentation.assets.initialProject.settings.bimldoc");
            }
            else if (resourceName == "Ixvatro.WebComponentHost.Resources.BimlOnline.assets.initialProject.settings.bimldoc")
            {
                // Always serves the embedded initial settings, whatever file is selected.
                return Assembly.GetExecutingAssembly().GetManifestResourceStream("Ixvatro.BimlStudio.Resources.WebServer.Documentation.assets.initialProject.settings.bimldoc");
            }
            else if (resourceName == "Ixvatro.WebComponentHost.Resources.BimlOnline.assets.project.snapshot.bimldoc")
            {
                // The snapshot is built each time it is requested, so it reflects the AST at that
                // moment.
                var astRootNode = AstEngineViewModel.GetInstance().AstRootNode;
                var sb = new StringBuilder();
                // The doubled braces are literal braces around the GetJson output. The invariant
                // culture keeps the formatting independent of the user's locale.
                sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "GlobalEnvironment.initialData = {{{0}}};", astRootNode.GetJson(false, true, true, false, false));
                sb.AppendLine();

                // Builds a JSON array with one object per package, holding its scoped name and its
                // source-to-target path pairs.
                sb.Append("GlobalEnvironment.adjacencyLists = [");

                var js = new System.Web.Script.Serialization.JavaScriptSerializer();
                // Adds a comma before every element but the first. With no packages the result is
                // "[]".
                bool first = true;
                foreach (var package in astRootNode.Packages)
                {
                    if (!first)
                        sb.Append(",");
                    first = false;

                    // For a package P with one path from A to B this gives
                    // {"scopedName":"P","paths":[{"sourceScopedName":"A","targetScopedName":"B"}]}.
                    sb.Append(js.Serialize(new
                                           {
                                               scopedName = package.ScopedName,
                                               paths = package.GetPaths().Select(i => new
                                                                                      {
                                                                                          sourceScopedName = i.Item1.ScopedName,
                                                                                          targetScopedName = i.Item2.ScopedName
                                                                                      })
                                           }));
                }
                sb.Append("];");

                // The finished script text is returned as an in-memory stream.
                return GetStream(sb.ToString());
            }

            // Any name not handled above returns null.
            return null;
        }

        private Stream GetStream(GenericFile genericFile)
        {
            // Opens the file on disk for reading. The caller owns the stream and must dispose it.
            return File.OpenRead(genericFile.FilePath);
        }

        private Stream GetStream(string value)
        {
            // The writer is not disposed because that would close the stream. Flush pushes the
            // text into the stream, and rewinding to position 0 lets readers start at the
            // beginning. The StreamWriter writes UTF-8 by default.
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(value);
            writer.Flush();
            stream.Position = 0;

            return stream;
        }

        /// <summary>
        /// These are the names advertised to the browser host.
        /// </summary>
        private readonly IEnumerable<string> _syntheticResourceNames = new List<string>()
                                                             {
            "Ixvatro.WebComponentHost.Resources.BimlOnline.SchemaGraph.html",
            "Ixvatro.WebComponentHost.Resources.BimlOnline.BimlStudioDocumentation.html",
            "Ixvatro.WebComponentHost.Resources.BimlOnline.assets.project.settings.bimldoc",
            "Ixvatro.WebComponentHost.Resources.BimlOnline.assets.initialProject.settings.bimldoc",
            "Ixvatro.WebComponentHost.Resources.BimlOnline.assets.project.snapshot.bimldoc",
            "Ixvatro.WebComponentHost.Resources.BimlOnline.dist.runtime.js",
            "Ixvatro.WebComponentHost.Resources.BimlOnline.dist.polyfills.js",
            "Ixvatro.WebComponentHost.Resources.BimlOnline.dist.vendor.js",
            "Ixvatro.WebComponentHost.Resources.BimlOnline.dist.main.js",
            "Ixvatro.WebComponentHost.Resources.BimlOnline.dist.styles.js"
                                                             };
    }
}
