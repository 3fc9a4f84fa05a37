/*
 * Configuration entry written as a PreConfiguration item. Its constructors default a missing path
 * or Targets value to empty strings.
 */
namespace Ixvatro.Flow.FlowFramework.Files
{
	public class PreConfigurationFilePath : ConfigurationFilePath
	{
		public PreConfigurationFilePath()
			: this(string.Empty, string.Empty)
		{ }

		public PreConfigurationFilePath(string filePath, string targets) : base(filePath, targets) {}

		public PreConfigurationFilePath(string filePath) : this(filePath, string.Empty) {}
	}
}
