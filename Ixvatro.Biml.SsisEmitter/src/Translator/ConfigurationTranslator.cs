/*
 * Builds SSIS package configuration objects from Biml package-configuration nodes and attaches
 * them to their package. Every public entry point follows the same sequence. It creates an empty
 * Configuration under the parent item and fills in its standard properties through the shared
 * CreateConfiguraton helper. It then switches on the owning package's EnableConfig property, using
 * a version-dependent value. CreateConfiguration chooses the configuration type and location
 * string from the runtime type of the node's Target. For SQL Server tables it can also register
 * the needed OLE DB connection manager on the project or the package.
 */
using System;
using System.Globalization;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Properties;
using System.IO;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml;

namespace Ixvatro.Biml.SsisEmitter.Translator
{
    /// <summary>
    /// Stateless; every method works only on the Context, nodes and framework items passed in.
    /// </summary>
    internal static class ConfigurationTranslator
    {
        /// <summary>
        /// Create a parent variable configuration
        /// </summary>
        /// <param name="context"></param>
        /// <param name="packageConfiguration"></param>
        /// <param name="parentItem"></param>
        /// <param name="name">The name of the parent variable</param>
        /// <param name="configurationLocation">The qualified parent package id path.
        /// This is composed of the package pointer (such as "\Package").  "\Package\Container[1]\Variable Host"</param>
        /// <param name="configurationVariable">The fully qualified variable object id path.
        ///  This is composed of the package pointer (such as "\Package"), the container id (such as "\Container[1]"), and the variable id (such as "\MyStringVariable").  "\Package\Container[1]\MyStringVariable"</param>
        /// <returns>A Parent Variable configuration for a given parent variable.</returns>
        public static Configuration CreateParentVariableConfiguration(Context context,
            AstPackageConfigurationNode packageConfiguration, IFrameworkItem parentItem, string name,
            string configurationLocation, string configurationVariable)
        {
            // The configuration is created as a child of parentItem before any properties are
            // added, so CreateConfiguraton can pass it as the owner of each new property.
            var ccon = Configuration.CreateConfiguration(parentItem, context);
            // packageConfiguration may be null here; the helper then writes an empty Description
            // instead of reading annotations.
            CreateConfiguraton(context, packageConfiguration, ccon, configurationLocation, configurationVariable, name, SsisConfigurationType.ParentVariable);

            // The nearest IPackage at or above parentItem receives the EnableConfig switch, so
            // parentItem must sit inside a package.
            var package = parentItem.FirstThisOrParent<IPackage>();
            // SSIS 2012 and later take the boolean text "True", while earlier formats take the
            // invariant string "-1".
            if (context.SsisVersion >= SsisVersion.Ssis2012)
            {
                package.GetPropertyByName("EnableConfig").Value = bool.TrueString;
            }
            else
            {
                package.GetPropertyByName("EnableConfig").Value =
                (-1).ToString(CultureInfo.InvariantCulture);
            }

            return ccon;
        }

        /// <summary>
        /// Writes the seven fixed properties that every configuration carries, in the same order
        /// each time: type code, location string, variable path, an empty CreationName,
        /// description, a fresh DTSID and the object name.
        /// </summary>
        private static void CreateConfiguraton(Context context, AstPackageConfigurationNode packageConfigurationNode,
                Configuration configuration, string configurationLocation, string configurationVariable, string name, SsisConfigurationType ssisConfigurationType)
        {
            // The enum is cast to int, so the stored ConfigurationType is the numeric code rather
            // than the enum name.
            configuration.Properties.Add(Utility.CreateProperty(context, configuration, "ConfigurationType", (int)ssisConfigurationType));
            configuration.Properties.Add(Utility.CreateProperty(context, configuration, "ConfigurationString", configurationLocation));
            configuration.Properties.Add(Utility.CreateProperty(context, configuration, "ConfigurationVariable", configurationVariable));
            configuration.Properties.Add(Utility.CreateProperty(context, configuration, "CreationName", string.Empty));
            // Documentation annotations on the node become the Description; a null node yields an
            // empty string.
            configuration.Properties.Add(Utility.CreateProperty(context, configuration, "Description", packageConfigurationNode == null ? string.Empty : packageConfigurationNode.CombineAnnotations(AnnotationType.Documentation)));
            // A new GUID is generated on every call, so translating the same node twice gives two
            // different DTSIDs.
            configuration.Properties.Add(Utility.CreateProperty(context, configuration, "DTSID", Utility.CreateSsisFormattedGuid()));
            configuration.Properties.Add(Utility.CreateProperty(context, configuration, "ObjectName", name));
        }

        public static Configuration CreateConfiguration(AstPackageConfigurationNode packageConfiguration,
            IFrameworkItem parentItem, Context context)
        {
            // If no branch below matches the Target, this configuration is returned with no
            // properties, but EnableConfig is still set on the package.
            var ccon = Configuration.CreateConfiguration(parentItem, context);

            var package = parentItem.FirstThisOrParent<IPackage>();
            // ConfigFile is the default type and stays in effect for the external-file, no-target
            // and file-resource branches.
            SsisConfigurationType type = SsisConfigurationType.ConfigFile;

            string configurationLocation;

            // Each cast yields null unless Target is of that type; the else-if chain below picks
            // the first match in this order.
            var fileResource = packageConfiguration.Target as AstExternalFileResourceNode;
            var fileTask = packageConfiguration.Target as AstFileResourceNode;
            var tableResource = packageConfiguration.Target as AstTableResourceNode;
            var tableTask = packageConfiguration.Target as AstUnmanagedTableResourceNode;
            var consoleResource = packageConfiguration.Target as AstEnvironmentVariableResourceNode;
            var indirectFileResource = packageConfiguration.Target as AstIndirectFileResourceNode;
            var indirectSqlTable = packageConfiguration.Target as AstIndirectSqlServerResourceNode;

            // An external file uses its path directly as the location, with no configuration
            // variable.
            if (fileResource != null)
            {
                CreateConfiguraton(context, packageConfiguration, ccon, fileResource.ExternalFilePath, 
                    string.Empty, packageConfiguration.SsisSafeName, type);
            }
            else if (packageConfiguration.Target == null)
            {
                // With no Target, the file name is the configuration Name plus the resource
                // extension, joined to the context's configuration folder; for example, name
                // "Main" gives PackageConfigurationPath combined with "Main." and that extension.
                configurationLocation = Path.Combine(context.PackageConfigurationPath, string.Format(CultureInfo.InvariantCulture, "{0}.{1}",
                    packageConfiguration.Name, Properties.Resources.ExtensionSssisConfigurationFile));

                CreateConfiguraton(context, packageConfiguration, ccon, configurationLocation, string.Empty, 
                    packageConfiguration.SsisSafeName, type);
            }
            else if (fileTask != null)
            {
                // A file resource without a FileConnection produces a validation error and leaves
                // the configuration without properties.
                if (fileTask.FileConnection != null)
                {
                    configurationLocation = fileTask.FileConnection.FilePath;
                    CreateConfiguraton(context, packageConfiguration, ccon, configurationLocation,
                        string.Empty, packageConfiguration.SsisSafeName, type);
                }
                else
                {
                    context.RunnableContext.ValidationReporter.Report(packageConfiguration, Flow.FlowFramework.Severity.Error, "Package Configuration File TaskResource was not set.");
                }
            }
            else if (tableResource != null || tableTask != null)
            {
                // Both table kinds produce a SqlServer configuration, which needs an OLE DB
                // connection named in its location string.
                type = SsisConfigurationType.SqlServer;

                // An explicit Connection on the configuration node takes precedence over the
                // table's own connection.
                AstOleDbConnectionNode connection = packageConfiguration.Connection;

                string configTable;

                if (tableResource != null)
                {
                    // The table's connection is used only when the node has none and that
                    // connection is OLE DB; any other kind is reported with its name and type.
                    if (packageConfiguration.Connection == null)
                    {
                        var connTest = tableResource.Table.Connection as AstOleDbConnectionNode;
                        if (connTest != null)
                        {
                            connection = connTest;
                        }
                        else
                        {
                            context.RunnableContext.ValidationReporter.Report(packageConfiguration, Flow.FlowFramework.Severity.Error, "Package Configurations stored in SQL Server requires an OLEDB Connection. Table {0} is using a {1} connection. Please use the PackageConfiguration Connection property with an OleDb Connection or use the ExternalTable.", tableResource.Table.Name, tableResource.Table.Connection.GetType());
                        }
                        
                    }

                    // Managed tables give their schema-qualified name, while unmanaged ones give
                    // the raw Table string as written.
                    configTable = tableResource.Table.SchemaQualifiedName;
                }
                else
                {
                    configTable = tableTask.Table;
                }

                // With no usable connection, whether from the error above or an unmanaged table
                // without Connection, no properties are added to the configuration.
                if (connection != null)
                {
                    // Under the project deployment model, a connection marked CreateInProject is
                    // registered once per name on the project; all other connections are added to
                    // the package, again only if that name is not already present.
                    if (context.SsisDeploymentModel == SsisDeploymentModel.Project && connection.CreateInProject == true)
                    {
                        if (!context.CurrentSsisProject.ConnectionManagerExists(connection.Name))
                        {
                            // A temporary reference node with no parent wraps the connection so
                            // the ordinary connection translator can lower it, carrying over
                            // RetainSameConnection.
                            var connectionReferenceNode = new AstConnectionReferenceNode(null)
                            {
                                Connection = connection,
                                RetainSameConnection = connection.RetainSameConnection
                            };

                            context.CurrentSsisProject.AddConnectionManager(context, ConnectionManagerTranslator.ToSsisModel(connectionReferenceNode,
                                package, context) as ConnectionManager);
                        }
                    }
                    else
                    {
                        if (!package.ConnectionManagerExists(context, connection.Name))
                        {
                            var connectionReferenceNode = new AstConnectionReferenceNode(null)
                            {
                                Connection = connection,
                                RetainSameConnection = connection.RetainSameConnection
                            };
                            package.ConnectionManagers.Add(ConnectionManagerTranslator.ToSsisModel(connectionReferenceNode, package, context) as ConnectionManager
                                );
                        }
                    }

                    // Each part is quoted and followed by a semicolon; for connection "Cfg", table
                    // "[dbo].[SsisConfig]" and name "Main" the result is
                    // "Cfg";"[dbo].[SsisConfig]";"Main"; with those quotes.
                    configurationLocation = String.Format(CultureInfo.InvariantCulture, "\"{0}\";\"{1}\";\"{2}\";",
                        connection.Name, configTable, packageConfiguration.Name);

                    CreateConfiguraton(context, packageConfiguration, ccon, configurationLocation, string.Empty, 
                        packageConfiguration.SsisSafeName, type);
                }
            }
            else if (consoleResource != null && indirectFileResource == null && indirectSqlTable == null)
            {
                //is not paired with another configuration
                if (packageConfiguration.ConfigurationValues.Count == 1)
                {
                    // An environment-variable configuration holds exactly one value; that value's
                    // PropertyPath becomes ConfigurationVariable, and the variable name becomes
                    // the location.
                    CreateConfiguraton(context, packageConfiguration, ccon, consoleResource.EnvironmentVariable, packageConfiguration.ConfigurationValues[0].PropertyPath, 
                        packageConfiguration.SsisSafeName, SsisConfigurationType.EnvVariable);
                }
                else
                {
                    // Zero values also land here, even though the message speaks of more than one.
                    context.RunnableContext.ValidationReporter.Report(packageConfiguration, Flow.FlowFramework.Severity.Error, "Internal Compiler Error: Package Configuration EnvironmentVariable had more than one ConfigurationValues. Please contact support@toolvendor.example");
                }
            }
            else if (indirectFileResource != null)
            {
                // Indirect configurations store only the name of the environment variable that
                // holds the real location.
                type = SsisConfigurationType.IConfigFile;
                CreateConfiguraton(context, packageConfiguration, ccon, indirectFileResource.EnvironmentVariable,
                    string.Empty, packageConfiguration.SsisSafeName, type);
            }
            else if (indirectSqlTable != null)
            {
                type = SsisConfigurationType.ISqlServer;
                CreateConfiguraton(context, packageConfiguration, ccon, indirectSqlTable.EnvironmentVariable,
                    string.Empty, packageConfiguration.SsisSafeName, type);
            }

            // The same version-dependent EnableConfig switch as in
            // CreateParentVariableConfiguration, applied whichever branch ran.
            if (context.SsisVersion >= SsisVersion.Ssis2012)
            {
                package.GetPropertyByName("EnableConfig").Value = bool.TrueString;
            }
            else
            {
                package.GetPropertyByName("EnableConfig").Value =
                (-1).ToString(CultureInfo.InvariantCulture);
            }

            return ccon;
        }
    }
}
