/*
 * Lazily parses a package description from the in-memory StaticText or, when there is none, from
 * the file at FilePath, and caches the resulting BspcapRoot. Later reads return the cached object
 * without touching the file again.
 */
using System.IO;
using Ixvatro.Flow.FlowFramework.BimlScriptPrecompiledAssemblyPackages;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Utility.Files;

namespace Ixvatro.Flow.FlowFramework.Files
{
	public class BimlScriptPrecompiledAssemblyPackageFile : GenericFile
	{
	    private BspcapRoot _bspcapRoot;
		public BspcapRoot BspcapRoot
		{
		    get
		    {
		        if (_bspcapRoot == null)
		        {
		            string xmlText = null;
		            if (HasStaticText)
		            {
		                xmlText = StaticText;
		            }
		            else if (File.Exists(FilePath))
		            {
		                xmlText = File.ReadAllText(FilePath);
		            }

		            // Blank or missing text leaves the cache null, so the next read tries again.
		            if (!string.IsNullOrWhiteSpace(xmlText))
		            {
		                _bspcapRoot =
		                    AstParser.Parse(xmlText, "http://schemas.ixvatro.com/Bspcap.xsd", typeof(BspcapRoot), true) as
		                        BspcapRoot;
		            }
		        }

		        return _bspcapRoot;
		    }
		}

		public BimlScriptPrecompiledAssemblyPackageFile(string filePath) : base(filePath)
		{ }
	}
}
