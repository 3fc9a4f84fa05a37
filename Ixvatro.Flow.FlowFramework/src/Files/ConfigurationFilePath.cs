/*
 * Base for configuration entries, each holding a file path and a Targets string that
 * ConfigurationFile exchanges with item metadata.
 */
namespace Ixvatro.Flow.FlowFramework.Files
{
	public abstract class ConfigurationFilePath
	{
		protected ConfigurationFilePath ()
		{
			FilePath = string.Empty;
			Targets = string.Empty;
		}
		protected ConfigurationFilePath (string filePath, string targets) {
            FilePath = filePath;
			Targets = targets;
		}

		public string FilePath { get; set; }
		public string Targets { get; set; }
	}
}
