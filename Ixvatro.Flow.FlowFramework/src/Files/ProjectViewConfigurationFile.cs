/*
 * ConfigurationFile subtype that adds nothing; its constructor loads no file.
 */
namespace Ixvatro.Flow.FlowFramework.Files
{
	public class ProjectViewConfigurationFile : ConfigurationFile
	{
		public ProjectViewConfigurationFile() : base(){}
	}
}
