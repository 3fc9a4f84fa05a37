/*
 * Abstract file-backed library that sorts its member files into typed observable collections, one
 * per kind of file. The protected constructor creates all of them empty, and only code inside the
 * class can replace them. Subclasses supply BimlFiles. Initialize starts the file watcher through
 * the base TryInitializeFileWatcher and is virtual so subclasses can extend it.
 */
using System.Collections.ObjectModel;
using Ixvatro.Utility.Files;

namespace Ixvatro.Flow.FlowFramework.Files
{
	public abstract class LibraryBase : FileBase
	{
        public ObservableCollection<ConfigurationFile> ConfigurationFiles { get; private set; }

        public ObservableCollection<GenericFile> FrameworkFiles { get; private set; }

        public ObservableCollection<GenericFile> CodeFiles { get; private set; }

	    public ObservableCollection<GenericFile> OtherFiles { get; private set; }

        public ObservableCollection<GenericFile> BimlDocSettingsFiles { get; private set; }

        public ObservableCollection<GenericFile> BimlDocTemplateFiles { get; private set; }

        public ObservableCollection<GenericFile> BimlDocSnapshotFiles { get; private set; }

        public ObservableCollection<BimlScriptPrecompiledAssemblyPackageFile> BimlScriptPrecompiledAssemblyPackageFiles { get; private set; }

		public abstract ObservableCollection<BimlFile> BimlFiles { get; }

		protected LibraryBase()
		{
			ConfigurationFiles = new ObservableCollection<ConfigurationFile>();
            FrameworkFiles = new ObservableCollection<GenericFile>();
			CodeFiles = new ObservableCollection<GenericFile>();
			OtherFiles = new ObservableCollection<GenericFile>();
            BimlDocSettingsFiles = new ObservableCollection<GenericFile>();
            BimlDocTemplateFiles = new ObservableCollection<GenericFile>();
			BimlDocSnapshotFiles = new ObservableCollection<GenericFile>();
			BimlScriptPrecompiledAssemblyPackageFiles = new ObservableCollection<BimlScriptPrecompiledAssemblyPackageFile>();

		}

		/// <summary>
		/// Chains to the parameterless constructor so every collection exists before FilePath is
		/// set.
		/// </summary>
		public LibraryBase(string filePath)
			: this()
		{
			FilePath = filePath;
		}

		public virtual void Initialize()
		{
			TryInitializeFileWatcher();
		}
	}
}
