/*
 * Keeps an MSBuild project text in step with an editable model in both directions. The model holds
 * build event command lines, a framework file path, wildcard paths and pre- and post-configuration
 * entries. Assigning Text parses it and rebuilds the model from the property and item groups whose
 * Condition is true. UpdateTextFromModel replaces those groups from the model and assigns the
 * result back to Text. A shared guard flag keeps each direction from triggering the other, and
 * Save writes the text to disk as UTF-8.
 */
using Microsoft.Build.Construction;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Ixvatro.Utility.Files;
using Ixvatro.Windows.Controls;

namespace Ixvatro.Flow.FlowFramework.Files
{
	public class ConfigurationFile : FileBase, ITextFile
	{
		/// <summary>
		/// Every field starts non-null. Assigning Text here goes through its setter, which marks
		/// the file dirty unless it is read-only, but parses nothing because the text is empty.
		/// </summary>
		public ConfigurationFile()
		{
			FilePath = string.Empty;
			Text = string.Empty;
			BimlWildcardPaths = new ObservableCollection<BimlWildcardPath>();
			PostConfigurationFilePaths = new ObservableCollection<PostConfigurationFilePath>();
			PreConfigurationFilePaths = new ObservableCollection<PreConfigurationFilePath>();
			PostBuildEventCommandLine = string.Empty;
			PreBuildEventCommandLine = string.Empty;
		}

		/// <summary>
		/// Chains to the parameterless constructor first so the collections exist before Load fills
		/// them from disk or from the initial template.
		/// </summary>
		public ConfigurationFile (string path) : this()
		{
			FilePath = path;

			Load();
		}

		public BundleFile ParentBundleFile { get; set; }

		public ObservableCollection<BimlWildcardPath> BimlWildcardPaths { get; private set; }

		public ObservableCollection<PostConfigurationFilePath> PostConfigurationFilePaths { get; private set; }
		
		public ObservableCollection<PreConfigurationFilePath> PreConfigurationFilePaths { get; private set; }

		/// <summary>
		/// A value stored in the text with the $(MSBuildProjectDirectory)\ prefix is resolved
		/// against FilePath on read. On write it is made relative with that prefix when possible.
		/// </summary>
		private string _bimlFrameworkFilePath;
		public string BimlFrameworkFilePath
		{
			get
			{
				return _bimlFrameworkFilePath;
			}
			set
			{
				if (_bimlFrameworkFilePath != value)
				{
					var oldValue = _bimlFrameworkFilePath;
					_bimlFrameworkFilePath = value;
					VulcanOnPropertyChanged("BimlFrameworkFilePath", oldValue, value);
				}
			}
		}
		
		private bool _isDirty;
		public bool IsDirty {
			get {
				return _isDirty;
			}
			set {
				if (_isDirty != value) {
					bool oldValue = _isDirty;
					_isDirty = value;
					VulcanOnPropertyChanged ("IsDirty", oldValue, value);
				}
			}
		}
		
		private string _postBuildEventCommandLine;
		public string PostBuildEventCommandLine {
			get {
				return _postBuildEventCommandLine;
			}
			set {
				if (_postBuildEventCommandLine != value) {
					var oldValue = _postBuildEventCommandLine;
					_postBuildEventCommandLine = value;
					VulcanOnPropertyChanged("PostBuildEventCommandLine", oldValue, _postBuildEventCommandLine);
				}
			}
		}
		
		private string _preBuildEventCommandLine;
		public string PreBuildEventCommandLine {
			get {
				return _preBuildEventCommandLine;
			}
			set {
				if (_preBuildEventCommandLine != value) {
					var oldValue = _preBuildEventCommandLine;
					_preBuildEventCommandLine = value;
					VulcanOnPropertyChanged("PreBuildEventCommandLine", oldValue, _preBuildEventCommandLine);
				}
			}
		}
		
		private string _text;
		public string Text {
			get { 
				return _text;
			}
			set {
				// Changes are ignored while read-only. IsDirty is set and the model rebuilt before
				// the change event, so handlers already see a model that matches the new text.
				if (_text != value && !IsReadOnly) {
					IsDirty = true;
					var oldValue = _text;
					_text = value;
					UpdateModelFromText();
					VulcanOnPropertyChanged ("Text", oldValue, _text);
				}
			}
		}

		/// <summary>
		/// Marks the groups and the import that the designer owns. Only elements whose Condition
		/// equals this exact string are read back or replaced.
		/// </summary>
		public const string AutogenerateCondition = "true";
		public const string PathDelimiter = ";";
		private const string InitialCommentString = 
		"<!-- \r\n  Any changes outside of the auto-generated ItemGroup and PropertyGroup tags \r\n  will be ignored by the Configuration designer.\r\n  Any content within the auto-generated ItemGroup and PropertyGroup tags can be overwritten by the Configuration designer. \r\n  -->";

		/// <summary>
		/// Builds the starting text: an empty ToolsVersion 4.0 project with one conditional import,
		/// saved to a string. The designer comment is inserted just before the closing Project tag
		/// so it lands inside the project element.
		/// </summary>
		public static string GetInitialText()
		{
			var result = new StringBuilder();

			var projectRootElement = ProjectRootElement.Create();
			projectRootElement.ToolsVersion = "4.0";

			AddImportProject(projectRootElement);
			
			projectRootElement.Save(new StringWriter(result, CultureInfo.CurrentCulture));
			
			var insertIndex = result.ToString().IndexOf("</Project>", StringComparison.CurrentCulture);

			result.Insert(insertIndex, "  " + InitialCommentString + Environment.NewLine);

			ReplaceMsBuildEncoding(result);

			return result.ToString();
		}

		/// <summary>
		/// Shared by both sync directions and by InitializeText. While it is set, the others return
		/// at once, so the Text setter and UpdateTextFromModel cannot re-enter each other.
		/// </summary>
		bool _isUpdating;

		private void InitializeText()
		{
			if (_isUpdating)
			{
				return;
			}
			_isUpdating = true;
			Text = GetInitialText();
			_isUpdating = false; 
		}

		private void Load()
		{
			if (File.Exists(FilePath))
			{
				Text = File.ReadAllText(FilePath);
			}
			else
			{
				InitializeText();
			}
			// Clears the dirty flag the Text setter just raised, so a freshly loaded file counts
			// as unchanged.
			IsDirty = false;
		}

		/// <summary>
		/// When the file is missing, the current text and model are kept before the base reload
		/// runs.
		/// </summary>
		public override void Reload()
		{
			if (File.Exists(FilePath))
			{
				Text = File.ReadAllText(FilePath);
				IsDirty = false;
			}
			
			base.Reload();
		}

		/// <summary>
		/// Replaces the utf-16 encoding declaration written by MSBuild with utf-8.
		/// </summary>
		public static void ReplaceMsBuildEncoding(StringBuilder stringBuilder)
		{
			stringBuilder.Replace("encoding=\"utf-16\"", "encoding=\"utf-8\"");
		}

		private void UpdateModelFromText()
		{
			if (_isUpdating)
			{
				return;
			}
			_isUpdating = true;

			// Null for blank or invalid project text, in which case the current model is left
			// untouched.
			ProjectRootElement projectRootElement = CreateProjectRootElement(Text);

			if (projectRootElement != null)
			{
				// The model is cleared first so anything absent from the text reads back as empty.
				// Removing from the end keeps indexes valid.
				PreBuildEventCommandLine = string.Empty;
				PostBuildEventCommandLine = string.Empty;
				BimlFrameworkFilePath = string.Empty;

				for (int i = BimlWildcardPaths.Count - 1; i >= 0; i--)
				{
					BimlWildcardPaths.RemoveAt(i);
				}
				for (int i = PreConfigurationFilePaths.Count - 1; i >= 0; i--)
				{
					PreConfigurationFilePaths.RemoveAt(i);
				}
				for (int i = PostConfigurationFilePaths.Count - 1; i >= 0; i--)
				{
					PostConfigurationFilePaths.RemoveAt(i);
				}

				// If several matching groups set the same property, the last one read wins.
				foreach (ProjectPropertyGroupElement propertyGroup in projectRootElement.PropertyGroups.Where(item => item.Condition == AutogenerateCondition))
				{
					foreach (ProjectPropertyElement propertyElement in propertyGroup.Properties)
					{
						switch (propertyElement.Name)
						{
							case "PreBuildEvent":
								PreBuildEventCommandLine = propertyElement.Value;
								break;
							case "PostBuildEvent":
								PostBuildEventCommandLine = propertyElement.Value;
								break;
							case "BimlFrameworkFilePath":
								// Example: for $(MSBuildProjectDirectory)\Framework\a.biml the
								// prefix is removed and Framework\a.biml is passed with FilePath
								// to MakePathAbsoluteFrom. Values without the prefix are kept
								// verbatim.
								if (propertyElement.Value.StartsWith(@"$(MSBuildProjectDirectory)\"))
								{
									BimlFrameworkFilePath = PathFunctions.MakePathAbsoluteFrom(FilePath, propertyElement.Value.Substring(@"$(MSBuildProjectDirectory)\".Length));
								}
								else 
								{
									BimlFrameworkFilePath = propertyElement.Value;
								}
								break;
						}
					}
				}
				foreach (
					ProjectItemGroupElement propertyGroup in
						projectRootElement.ItemGroups.Where(item => item.Condition == AutogenerateCondition))
				{
					foreach (ProjectItemElement itemElement in propertyGroup.Items)
					{
						if (itemElement.ItemType == "Sources" || itemElement.ItemType == "Includes" ||
						    itemElement.ItemType == "Templates")
						{
							// An Include of a.biml;b\*.biml yields two entries of this item type.
							// A trailing delimiter yields an extra empty entry, because Split
							// keeps empty segments.
							foreach (string itemPath in itemElement.Include.Split(PathDelimiter.ToCharArray()))
							{
								var bimlWildcardPath = new BimlWildcardPath(itemElement.ItemType, itemPath);

								BimlWildcardPaths.Add(bimlWildcardPath);
							}
						}
						if (itemElement.ItemType == "PreConfiguration")
						{
							// Each item becomes one entry, and the first Targets metadata, if any,
							// is copied onto it.
							var preBimlCompilerPath = new PreConfigurationFilePath(itemElement.Include);
							PreConfigurationFilePaths.Add(preBimlCompilerPath);

							var optionMetaData = itemElement.Metadata.FirstOrDefault(metaItem => metaItem.Name == "Targets");
							if (optionMetaData != null)
							{
								preBimlCompilerPath.Targets = optionMetaData.Value;
							}
						}
						if (itemElement.ItemType == "PostConfiguration")
						{
							var postBimlCompilerPath = new PostConfigurationFilePath(itemElement.Include);
							PostConfigurationFilePaths.Add(postBimlCompilerPath);

							var optionMetaData = itemElement.Metadata.FirstOrDefault(metaItem => metaItem.Name == "Targets");
							if (optionMetaData != null)
							{
								postBimlCompilerPath.Targets = optionMetaData.Value;
							}
						}
					}
				}
			}
			_isUpdating = false;
		}

		/// <summary>
		/// Reparses the current Text, drops every designer-owned group and writes new ones, so
		/// edits elsewhere in the project survive. The final Text assignment runs with the guard
		/// set, so the model is not reparsed, but the file is still marked dirty. Unparsable text
		/// leaves everything unchanged.
		/// </summary>
		public void UpdateTextFromModel()
		{
			if (_isUpdating)
			{
				return;
			}
			_isUpdating = true;

			ProjectRootElement projectRootElement = CreateProjectRootElement(Text);

			if (projectRootElement != null)
			{
				// ToList copies the matches first because RemoveChild changes the collection being
				// enumerated.
				foreach (ProjectPropertyGroupElement propertyGroup in projectRootElement.PropertyGroups.Where(item => item.Condition == AutogenerateCondition).ToList())
				{
					projectRootElement.RemoveChild(propertyGroup);
				}

				AddBuildProperties(projectRootElement);

				foreach (
					ProjectItemGroupElement propertyGroup in
						projectRootElement.ItemGroups.Where(item => item.Condition == AutogenerateCondition).ToList())
				{
					projectRootElement.RemoveChild(propertyGroup);
				}

				AddBimlWildcardPaths(projectRootElement);
				AddPreBimlCompilerPaths(projectRootElement);
				AddPostBimlCompilerPaths(projectRootElement);

				var stringBuilder = new StringBuilder();
				projectRootElement.Save(new StringWriter(stringBuilder, CultureInfo.CurrentCulture));

				ReplaceMsBuildEncoding(stringBuilder);

				Text = stringBuilder.ToString();
			}
			_isUpdating = false;
			return;
		}

		/// <summary>
		/// Sorts entries by EmitType into one item per kind, joined with the delimiter. For
		/// example, Source entries a.biml and b.biml become one Sources item with Include
		/// a.biml;b.biml. Other EmitType values are skipped.
		/// </summary>
		private void AddBimlWildcardPaths(ProjectRootElement projectRootElement)
		{
			var frameworkPaths = new List<string>();
			var includePaths = new List<string>();
			var sourcePaths = new List<string>();

			foreach (var bimlWildcardPath in BimlWildcardPaths)
			{
				switch (bimlWildcardPath.EmitType)
				{
					case XmlIRDocumentType.Include:
						includePaths.Add(bimlWildcardPath.WildcardPath);
						break;
					case XmlIRDocumentType.Source:
						sourcePaths.Add(bimlWildcardPath.WildcardPath);
						break;
					case XmlIRDocumentType.Template:
						frameworkPaths.Add(bimlWildcardPath.WildcardPath);
						break;
				}
			}
			if (includePaths.Count <= 0 && sourcePaths.Count <= 0 && frameworkPaths.Count <= 0)
			{
				return;
			}

			var itemGroupElement = projectRootElement.AddItemGroup();
			itemGroupElement.Condition = AutogenerateCondition;
			if (includePaths.Count > 0)
			{
				var path = string.Join(PathDelimiter, includePaths);
				// A lone empty path joins to an empty string and produces no item.
				if (path.Length > 0)
				{
					itemGroupElement.AddItem("Includes", path);
				}
			}
			if (sourcePaths.Count > 0)
			{
				var path = string.Join(PathDelimiter, sourcePaths);
				if (path.Length > 0)
				{
					itemGroupElement.AddItem("Sources", path);
				}
			}
			if (frameworkPaths.Count > 0)
			{
				var path = string.Join(PathDelimiter, frameworkPaths);
				if (path.Length > 0)
				{
					itemGroupElement.AddItem("Templates", path);
				}
			}
		}

		private void AddBuildProperties(ProjectRootElement projectRootElement)
		{
			// The group is added only when at least one value is non-blank. Blank values are left
			// out, so they read back as empty.
			if (!string.IsNullOrWhiteSpace(PreBuildEventCommandLine) || !string.IsNullOrWhiteSpace(PostBuildEventCommandLine) ||
			    !string.IsNullOrWhiteSpace(BimlFrameworkFilePath))
			{
				var propertyGroupElement = projectRootElement.AddPropertyGroup();
				propertyGroupElement.Condition = AutogenerateCondition;

				if (!string.IsNullOrWhiteSpace(PreBuildEventCommandLine))
				{
					propertyGroupElement.AddProperty("PreBuildEvent", PreBuildEventCommandLine);
				}

				if (!string.IsNullOrWhiteSpace(PostBuildEventCommandLine))
				{
					propertyGroupElement.AddProperty("PostBuildEvent", PostBuildEventCommandLine);
				}

				if (!string.IsNullOrWhiteSpace(BimlFrameworkFilePath))
				{
					var bimlFrameworkFilePath = PathFunctions.TryMakePathRelativeTo(FilePath, BimlFrameworkFilePath);
					// A changed result is treated as relative and given the project directory
					// prefix, mirroring the read in UpdateModelFromText. An unchanged path is
					// written as is.
					if (bimlFrameworkFilePath != BimlFrameworkFilePath)
					{
						bimlFrameworkFilePath = @"$(MSBuildProjectDirectory)\" + bimlFrameworkFilePath;
					}
					propertyGroupElement.AddProperty("BimlFrameworkFilePath", bimlFrameworkFilePath);
				}
			}
		}

		private static void AddImportProject(ProjectRootElement projectRootElement)
		{
			const string flowFrameworkTargetFile = @"$(AssemblyPath)\Ixvatro.Biml.targets";

			// The import carries the same condition, but UpdateTextFromModel removes only property
			// and item groups, so the import stays.
			var importItem = projectRootElement.AddImport(flowFrameworkTargetFile);
			importItem.Condition = AutogenerateCondition;
		}

		private void AddPreBimlCompilerPaths(ProjectRootElement projectRootElement)
		{
			if (PreConfigurationFilePaths.Count <= 0) return;

			var itemGroupElement = projectRootElement.AddItemGroup();
			itemGroupElement.Condition = AutogenerateCondition;

			foreach (var preBimlCompilerFilePath in PreConfigurationFilePaths)
			{
				// A blank FilePath is written as a single space so the item still has an Include.
				// Targets metadata is always added, even when empty.
				itemGroupElement.AddItem("PreConfiguration",
					string.IsNullOrWhiteSpace(preBimlCompilerFilePath.FilePath) ? " " : preBimlCompilerFilePath.FilePath)
					.AddMetadata("Targets", preBimlCompilerFilePath.Targets);
			}
		}

		private void AddPostBimlCompilerPaths(ProjectRootElement projectRootElement)
		{
			if (PostConfigurationFilePaths.Count <= 0) return;

			var itemGroupElement = projectRootElement.AddItemGroup();
			itemGroupElement.Condition = AutogenerateCondition;

			foreach (var bimlCompilerFilePath in PostConfigurationFilePaths)
			{
				itemGroupElement.AddItem("PostConfiguration",
					string.IsNullOrWhiteSpace(bimlCompilerFilePath.FilePath) ? " " : bimlCompilerFilePath.FilePath)
											.AddMetadata("Targets", bimlCompilerFilePath.Targets);
			}
		}

		/// <summary>
		/// Parses with external XML resolution turned off and sets ToolsVersion to 4.0. Blank text
		/// or an InvalidProjectFileException gives null.
		/// </summary>
		public static ProjectRootElement CreateProjectRootElement(string initialText)
		{
			ProjectRootElement projectRootElement = null;
			if (!string.IsNullOrWhiteSpace(initialText))
			{
				try
				{
					using (var xmlReader = new XmlTextReader(new StringReader(initialText)) { XmlResolver = null })
					{
						projectRootElement = ProjectRootElement.Create(xmlReader);
						projectRootElement.ToolsVersion = "4.0";
					}
				}
				catch (Microsoft.Build.Exceptions.InvalidProjectFileException)
				{
					// can't do anything, just return null
				}
			}
			return projectRootElement;
		}

		/// <summary>
		/// Writes only when FilePath is set and the file already exists. For a path with no file,
		/// it just clears the dirty flag without writing. A failed write is swallowed: IsDirty
		/// stays set and IsSaving is reset.
		/// </summary>
		public void Save()
        {
            if (!string.IsNullOrEmpty(FilePath)) 
			{
                if (File.Exists(FilePath))
				{
                    try
                    {
                        IsSaving = true;
						File.WriteAllText(FilePath, Text, Encoding.UTF8);
                        IsDirty = false;
                    }
                    catch (Exception)
                    {
                        IsSaving = false;
                    }
                }
				else
                {
                    IsDirty = false;
                }
            }				
        }
	}
}
