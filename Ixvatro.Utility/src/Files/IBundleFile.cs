using System.Reflection;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Utility.Files
{
    /// <summary>
    /// A bundle: a file that carries other files, keyed by full paths under its own FilePath, and
    /// the precompiled assembly built from it.
    /// </summary>
    public interface IBundleFile
    {
        string FilePath { get; }

        string Name { get; }

        VulcanCollection<ITextFile> Files { get; }

        Assembly BspcapAssembly { get; }
    }
}
