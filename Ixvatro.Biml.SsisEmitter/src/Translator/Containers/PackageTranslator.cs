/*
 * Builds the SSIS package model for one Biml package node. It sets fixed and version-resource
 * values, then package-level properties, using environment defaults where the node leaves a value
 * unset. For 2012 and later it adds package parameters, then resolves the package type.
 * Connections are then placed at project or package level, and configurations are added. Only
 * after that is the optional designer copy duplicated and the executable contents processed, so
 * the copy reflects everything added before it. Design-time properties are set last when any
 * exist.
 */
using System;
using System.Globalization;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Logging;

namespace Ixvatro.Biml.SsisEmitter.Translator.Containers
{
    internal static class PackageTranslator
    {
        public static IPackage ToSsisModel(AstPackageNode packageNode, Context context, bool needsDesignerFile)
        {
            LogEvent le = null;
            try
            {
                le = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Container", "AstPackageNode", packageNode.ScopedName);
                // The package is created with no parent item.
                IPackage ssisPackage = Package.CreatePackage(null, context);

                ssisPackage.DtsNamespace = "www.microsoft.com/SqlServer/Dts";
                ssisPackage.ExecutableType = context.VersionResource.GetString("Package");

                // The folder is resolved relative to the context's target path.
                ssisPackage.PackageFolder = packageNode.PackageFolder(context.TargetPath);
                ssisPackage.ProjectFileName = packageNode.ProjectFileName;
                ssisPackage.PackageFileName = packageNode.PackageFileName;

                ssisPackage.Properties.Add(Utility.CreateProperty(context, ssisPackage, "PackageFormatVersion", context.VersionResource.GetString("PackageFormatVersion")));
                // An empty or null creator name or computer name falls back to the current
                // environment's user and machine.
                ssisPackage.Properties.Add(Utility.CreateProperty(context, ssisPackage, "CreatorName", String.IsNullOrEmpty(packageNode.CreatorName) ? Environment.UserName : packageNode.CreatorName));
                ssisPackage.Properties.Add(Utility.CreateProperty(context, ssisPackage, "CreatorComputerName", String.IsNullOrEmpty(packageNode.CreatorComputerName) ? Environment.MachineName : packageNode.CreatorComputerName));
                // DateTime.MinValue is treated as unset and replaced by the current local time,
                // stored with the DBTimeStamp type.
                ssisPackage.Properties.Add(Utility.CreateProperty(context, ssisPackage, "CreationDate", packageNode.CreationDate == DateTime.MinValue ? DateTime.Now : packageNode.CreationDate, SsisDataType.DBTimeStamp));

                // Biml enum values are converted to their SSIS counterparts and stored as
                // integers. The priority class and checkpoint usage below follow the same pattern.
                ssisPackage.Properties.Add(Utility.CreateProperty(context, ssisPackage, "ProtectionLevel", (int)EnumTranslator.Convert<ProtectionLevel, SsisProtectionLevel>(packageNode.ProtectionLevel)));
                ssisPackage.Properties.Add(Utility.CreateProperty(context, ssisPackage, "MaxConcurrentExecutables", packageNode.MaxConcurrentExecutables));
                ssisPackage.Properties.Add(Utility.CreateProperty(context, ssisPackage, "PackagePriorityClass", (int)EnumTranslator.Convert<PackagePriorityClass, SsisPackagePriorityClass>(packageNode.PriorityClass)));

                ssisPackage.Properties.Add(Utility.CreateProperty(context, ssisPackage, "VersionMajor", packageNode.VersionMajor));
                ssisPackage.Properties.Add(Utility.CreateProperty(context, ssisPackage, "VersionMinor", packageNode.VersionMinor));
                ssisPackage.Properties.Add(Utility.CreateProperty(context, ssisPackage, "VersionBuild", packageNode.VersionBuild));
                // The default VersionGuid is replaced by a newly generated SSIS-formatted GUID.
                // Any other GUID is written in braced "B" format and uppercased.
                ssisPackage.Properties.Add(Utility.CreateProperty(context, ssisPackage, "VersionGUID",
                                                                 packageNode.VersionGuid == AstPackageNode.VersionGuidDefaultValue ?
                                                                 Utility.CreateSsisFormattedGuid():
                                                                 packageNode.VersionGuid.ToString("B").ToUpper(CultureInfo.InvariantCulture)));

                // True only when configurations are not disabled, the target is before 2012 or
                // uses the package deployment model, and at least one configuration exists.
                // Example: a 2012 project-model target with three configurations gives false, yet
                // those configurations are still added below.
                ssisPackage.Properties.Add(Utility.CreateProperty(context, ssisPackage, "EnableConfig",
                                                                  !packageNode.DisablePackageConfigurations &&
                                                                  (context.SsisVersion < SsisVersion.V2012 || context.SsisDeploymentModel == SsisDeploymentModel.Package) &&
                                                                  packageNode.PackageConfigurations.Count > 0));

                ssisPackage.Properties.Add(Utility.CreateProperty(context, ssisPackage, "CheckpointFileName", packageNode.CheckpointFileName));
                ssisPackage.Properties.Add(Utility.CreateProperty(context, ssisPackage, "SaveCheckpoints", packageNode.SaveCheckpoints));
                ssisPackage.Properties.Add(Utility.CreateProperty(context, ssisPackage, "CheckpointUsage", (int)EnumTranslator.Convert<CheckpointUsage, SsisCheckpointUsage>(packageNode.CheckpointUsage)));
                ssisPackage.Properties.Add(Utility.CreateProperty(context, ssisPackage, "SuppressConfigurationWarnings", packageNode.SuppressConfigurationWarnings));
                ssisPackage.Properties.Add(Utility.CreateProperty(context, ssisPackage, "VersionComments", packageNode.SsisVersionComments));

                // Parameters are added only for 2012 or later targets, and only when the created
                // package is a Package2012; otherwise they are skipped.
                if (context.SsisVersion >= SsisVersion.V2012)
                {
                    if (ssisPackage is Package2012 package2012)
                    {
                        foreach (var p in packageNode.Parameters)
                        {
                            package2012.PackageParameters.Add(PackageParameterTranslator.Translate(p, package2012, context));
                        }
                    }
                }

                // Starts from the raw text so a value that does not parse is written unchanged.
                string ssisPackageType = packageNode.SsisPackageType;

                try
                {
                    // A name matching an SsisPackageType member becomes its integer value as a
                    // string. Enum.TryParse also accepts numeric text such as "5", which stays
                    // "5". A null or empty value does not parse and becomes "0" below.
                    if (Enum.TryParse(packageNode.SsisPackageType, out SsisPackageType packageType))
                    {
                        ssisPackageType = ((int)packageType).ToString(CultureInfo.InvariantCulture);
                    }
                }
                catch (Exception)
                {
                    /* no-op */
                }
                ssisPackage.Properties.Add(Utility.CreateProperty(context, ssisPackage, "PackageType", String.IsNullOrEmpty(ssisPackageType) ? "0" : ssisPackageType));

                // LastModifiedProductVersion is omitted for 2005 targets.
                if (context.SsisVersion != SsisVersion.V2005)
                    ssisPackage.Properties.Add(Utility.CreateProperty(context, ssisPackage, "LastModifiedProductVersion", context.VersionResource.GetString("LastModifiedProductVersion")));

                ssisPackage.Properties.Add(Utility.CreateProperty(context, ssisPackage, "CreationName", context.VersionResource.GetString("Package")));

                foreach (AstConnectionReferenceNode node in packageNode.Connections)
                {
                    // Under the project deployment model, connections marked CreateInProject go to
                    // the current project and are added only if no project manager of that name
                    // exists. Several packages therefore share one manager per name.
                    if (context.SsisDeploymentModel == SsisDeploymentModel.Project &&
                        node.Connection.CreateInProject)
                    {
                        if (!context.CurrentSsisProject.ConnectionManagerExists(node.Connection.Name))
                        {
                            IConnectionManager cm= ConnectionManagerTranslator.ToSsisModel(node, ssisPackage, context);

                            context.CurrentSsisProject.AddConnectionManager(context, cm);
                        }
                    }
                    else
                    {
                        // All other connections become package-level managers, added once per name
                        // within this package.
                        if (!ssisPackage.ConnectionManagerExists(context, node.Connection.Name))
                        {
                            IConnectionManager cm = ConnectionManagerTranslator.ToSsisModel(node, ssisPackage, context);

                            ssisPackage.ConnectionManagers.Add(cm as ConnectionManager);
                        }
                    }
                }

                // Configurations are added whatever the EnableConfig value computed above.
                foreach (AstPackageConfigurationNode node in packageNode.PackageConfigurations)
                {
                    ssisPackage.Configurations.Add(ConfigurationTranslator.CreateConfiguration(node, ssisPackage, context));
                }

                Package designerPackage = null;

                // The designer copy is duplicated with a null parent after connections and
                // configurations are in place. It stays null when no designer file is needed.
                if (needsDesignerFile)
                    designerPackage = ssisPackage.Duplicate((IFrameworkItem)null) as Package;

                // Fills in the package's executable contents and receives the designer copy, which
                // may be null.
                ExecutableTranslator.ProcessExecutable(ssisPackage, packageNode, context, designerPackage);

                string designTimeProperties = DesignTimePropertiesTranslator.GetDesignTimeProperties(context, packageNode);

                // DesignTimeProperties keeps its existing value when the translator returns null.
                if (designTimeProperties != null)
                {
                    ssisPackage.DesignTimeProperties = designTimeProperties;
                }

                return ssisPackage;
            }
            finally
            {
                // Ends the log event whether the build returns or throws.
                le.LogEnd();
            }
        }
    }
}
