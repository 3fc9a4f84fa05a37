/*
 * Contract for a package, a container that also owns log providers, connection managers,
 * configurations and package variables. It holds package file, folder, path and project names, and
 * design-time properties as a string. Its lookups report whether a log provider or connection
 * manager exists and return its id or reference id. The connection-manager lookups take a Context,
 * and one id overload accepts a Biml named node instead of a name.
 */
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Biml.SsisEmitter.Model.Interfaces;

public interface IPackage : IContainer
{
    bool LogProviderExists(string name);
    string GetLogProviderId(string name);
    bool ConnectionManagerExists(Context context, string name);
    string GetConnectionManagerId(Context context, Languages.Biml.AstNamedNode connectionNode);
    string GetConnectionManagerRefId(Context context, string name);
    string GetConnectionManagerId(Context context, string name);
    string GetConnectionManagerId(Context context, string name, string connectionType);

    string PackagePath { get; }
    string PackageFileName { get; set; }
    string PackageFolder { get; set; }
    string ProjectFileName { get; set; }

    VulcanCollection<LogProvider> LogProviders { get; }
    VulcanCollection<ConnectionManager> ConnectionManagers { get; }
    VulcanCollection<Configuration> Configurations { get; }
    VulcanCollection<PackageVariable> PackageVariables { get; }

    string DesignTimeProperties { get; set; }
}
