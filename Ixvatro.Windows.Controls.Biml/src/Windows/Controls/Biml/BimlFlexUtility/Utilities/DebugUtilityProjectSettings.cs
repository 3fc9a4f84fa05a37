/*
 * Plain settings holder for a debug utility: target platform versions, build modes, build engine,
 * tool paths, project paths and a customer and version selection. It has no logic; the constructor
 * only gives each string property a non-null starting value.
 */
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Windows.Controls.Settings.Options;

namespace Ixvatro.Windows.Controls.Biml.BimlFlexUtility.Utilities
{
    public class DebugUtilityProjectSettings
    {
        /// <summary>
        /// Every string starts as empty rather than null, so callers can read or test the paths
        /// without null checks. The version and build-mode properties are not set here and keep
        /// their enum defaults.
        /// </summary>
        public DebugUtilityProjectSettings()
        {
            // This assignment equals the value the property already has; it only makes the
            // starting engine explicit.
            BimlStudioBuildEngine = default(BimlStudioBuildEngine);
            BimlcExe32BitPath = string.Empty;
            BimlcExe64BitPath = string.Empty;
            BimlEngine32BitPath = string.Empty;
            BimlEngine64BitPath = string.Empty;
            MsBuild32BitPath = string.Empty;
            MsBuild64BitPath = string.Empty;

            OutputPath = string.Empty;
            CurrentProjectPath = string.Empty;
            DocumentationPath = string.Empty;

            SelectedCustomerUid = string.Empty;
            SelectedVersionName = string.Empty;
        }

        /// <summary>
        /// Platform targets; nothing here reads them or checks them against each other.
        /// </summary>
        public SsisVersion SsisVersion { get; set; }
        public SsasVersion SsasVersion { get; set; }
        public SsasTabularVersion TabularVersion { get; set; }
        public SqlServerVersion SqlServerVersion { get; set; }

        public AdfBuildMode AdfBuildMode { get; set; }
        public DdlBuildMode DdlBuildMode { get; set; }

        public BimlStudioBuildEngine BimlStudioBuildEngine { get; set; }

        public string BimlcExe32BitPath { get; set; }
        public string BimlcExe64BitPath { get; set; }
        public string BimlEngine32BitPath { get; set; }
        public string BimlEngine64BitPath { get; set; }
        public string MsBuild32BitPath { get; set; }
        public string MsBuild64BitPath { get; set; }

        public string CurrentProjectPath { get; set; }
        public string OutputPath { get; set; }
        public string DocumentationPath { get; set; }

        public string SelectedCustomerUid { get; set; }
        public string SelectedVersionName { get; set; }
    }
}
