/*
 * Carries the per-run settings for SSIS emission: target folder, SSIS version and deployment
 * model, encryption password, external column query timeout, the runnable context and the Biml
 * root node. It also resolves the embedded resource set for the chosen SSIS version. The
 * constructor fills everything it can from its arguments. DataflowManager and CurrentSsisProject
 * are left null by the constructor and are only assigned through their setters.
 * ConnectionParameters starts as an empty map for callers to fill. ProjectManager reads TargetPath
 * from this object when it places project folders.
 */
namespace Ixvatro.Biml.SsisEmitter.IR
{
    using System;
    using System.Collections.Generic;
    using System.Resources;
    using Flow.FlowFramework.Engine.Kernel;
    using Languages.Biml;
    using Languages.Biml.Platform;
    using Model;
    using Model.Interfaces.ControlFlow;
    using Properties;
    using Ixvatro.Utility.Extensions;

    public class Context
    {
        /// <summary>
        /// Any SsisVersion outside the eight listed cases throws ArgumentOutOfRangeException naming
        /// ssisVersion, after the other properties have already been assigned.
        /// </summary>
        public Context(string targetPath, SsisVersion ssisVersion, SsisDeploymentModel ssisDeploymentModel, string ssisEncryptionPassword, int? externalColumnsQueryTimeout, RunnableContext runnableContext, bool cleanOutputFolder, string packageConfigPath, AstRootNode astRootNode)
        {
            this.AstRootNode = astRootNode;
            this.PackageConfigurationPath = packageConfigPath;

            // If the IsNullOrWhiteSpace extension judges the given path blank, it is replaced by
            // DefaultSsisConfigurationPath from the application settings.
            if (packageConfigPath.IsNullOrWhiteSpace())
            {
                this.PackageConfigurationPath = Settings.Default.DefaultSsisConfigurationPath;
            }

            this.ConnectionParameters = new Dictionary<IConnectionManager, string>();
            this.RunnableContext = runnableContext;
            this.CleanOutputFolder = cleanOutputFolder;
            this.TargetPath = targetPath;
            this.SsisVersion = ssisVersion;
            this.SsisDeploymentModel = ssisDeploymentModel;
            this.SsisEncryptionPassword = ssisEncryptionPassword;
            this.ExternalColumnsQueryTimeout = externalColumnsQueryTimeout;

            // Each version builds a ResourceManager over the executing assembly, with a base name
            // that ends in the version, for example Ssis2012 reads resources under
            // Ixvatro.Biml.SsisEmitter.Content.Ssis2012. A ResourceManager loads resources lazily,
            // so a missing resource set surfaces on the first lookup rather than here.
            switch (ssisVersion)
            {
                case SsisVersion.Ssis2005:
                this.VersionResource = new ResourceManager("Ixvatro.Biml.SsisEmitter.Content.Ssis2005", System.Reflection.Assembly.GetExecutingAssembly());
                    break;
                case SsisVersion.Ssis2008:
                this.VersionResource = new ResourceManager("Ixvatro.Biml.SsisEmitter.Content.Ssis2008", System.Reflection.Assembly.GetExecutingAssembly());
                    break;
                case SsisVersion.Ssis2008R2:
                this.VersionResource = new ResourceManager("Ixvatro.Biml.SsisEmitter.Content.Ssis2008R2", System.Reflection.Assembly.GetExecutingAssembly());
                    break;
                case SsisVersion.Ssis2012:
                this.VersionResource = new ResourceManager("Ixvatro.Biml.SsisEmitter.Content.Ssis2012", System.Reflection.Assembly.GetExecutingAssembly());
                    break;
                case SsisVersion.Ssis2014:
                this.VersionResource = new ResourceManager("Ixvatro.Biml.SsisEmitter.Content.Ssis2014", System.Reflection.Assembly.GetExecutingAssembly());
                    break;
                case SsisVersion.Ssis2016:
                    this.VersionResource = new ResourceManager("Ixvatro.Biml.SsisEmitter.Content.Ssis2016", System.Reflection.Assembly.GetExecutingAssembly());
                    break;
                case SsisVersion.Ssis2017:
                    this.VersionResource = new ResourceManager("Ixvatro.Biml.SsisEmitter.Content.Ssis2017", System.Reflection.Assembly.GetExecutingAssembly());
                    break;
                case SsisVersion.Ssis2019:
                    this.VersionResource = new ResourceManager("Ixvatro.Biml.SsisEmitter.Content.Ssis2019", System.Reflection.Assembly.GetExecutingAssembly());
                    break;
                default:
                    throw new ArgumentOutOfRangeException("ssisVersion");
            }
        }

        public SsisVersion SsisVersion { get; set; }

        public SsisDeploymentModel SsisDeploymentModel { get; private set; }
        public string TargetPath { get; private set; }
        public ResourceManager VersionResource { get; private set; }
        /// <summary>
        /// The setter is internal and the constructor does not assign this property, so it stays
        /// null until code in this assembly sets it.
        /// </summary>
        public DataflowIdGenerator DataflowManager { get; internal set; }
        public RunnableContext RunnableContext { get; private set; }
        public bool CleanOutputFolder { get; set; }
        public string PackageConfigurationPath { get; private set; }
        /// <summary>
        /// Not assigned by the constructor, so it is null until a caller sets it.
        /// </summary>
        public SsisProject CurrentSsisProject { get; set; }
        public AstRootNode AstRootNode { get; set; }
        public string SsisEncryptionPassword { get; set; }
        public int? ExternalColumnsQueryTimeout { get; set; }
        /// <summary>
        /// Starts empty and is keyed by connection manager instance, one string per manager.
        /// </summary>
        public Dictionary<IConnectionManager, string> ConnectionParameters { get; private set; }

        /// <summary>
        /// Target releases by package version, as the maintenance task translators compare them.
        /// </summary>
        public static class PackageVersion
        {
            public const SsisVersion Ssis2014 = SsisVersion.Ssis2014;
        }
    }
}
