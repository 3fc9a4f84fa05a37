/*
 * Configuration entry written as a PostConfiguration item. Its constructors default a missing path
 * or Targets value to empty strings.
 */
namespace Ixvatro.Flow.FlowFramework.Files
{
	public class PostConfigurationFilePath : ConfigurationFilePath
	{
		public PostConfigurationFilePath()
			: this(string.Empty, string.Empty)
		{ }

		public PostConfigurationFilePath(string filePath, string targets) : base(filePath, targets) {}

		public PostConfigurationFilePath(string filePath) : this(filePath, string.Empty) {}
	}
}
