using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Languages.Biml.Task
{
    /// <summary>
    /// What the SSIS emitter writes out for a package file: its name, protection, configurations
    /// and the files that go beside it.
    /// </summary>
    public interface ISsisPackageFragment : Ixvatro.Flow.FlowFramework.Model.IFrameworkItem
    {
        VulcanCollection<AstPackageConfigurationNode> PackageConfigurations { get; }

        string PackageFileName { get; }

        string PackagePassword { get; }

        ProtectionLevel ProtectionLevel { get; }

        VulcanCollection<AstAttachedFileNode> RelatedFiles { get; }
    }

    public partial class AstPackageNode : ISsisPackageFragment
    {
    }
}
