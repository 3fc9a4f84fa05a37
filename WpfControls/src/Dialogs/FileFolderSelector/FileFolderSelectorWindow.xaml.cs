using System.Collections.Generic;
using System.Windows;

namespace Ixvatro.Windows.Controls.Dialogs.FileFolderSelector
{
	/// <summary>
	/// Interaction logic for FileFolderSelectorWindow.xaml
	/// </summary>
	public partial class FileFolderSelectorWindow : Dialog
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FileFolderSelectorWindow"/> class.
		/// </summary>
		public FileFolderSelectorWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Gets the filers.
		/// </summary>
		public ICollection<string> Filters
		{
			get
			{
				// Adding to this collection does not rebuild the tree. Only assigning a new
				// collection to the control's Filters raises the change callback.
				return fileFolderSelectorControl.Filters;
			}
		}

		/// <summary>
		/// Gets the selected file paths.
		/// </summary>
		public ICollection<string> SelectedFilePaths
		{
			get
			{
				// A new list on each read, reflecting the ticks at the moment of the call.
				return fileFolderSelectorControl.SelectedItemNames;
			}
		}

		/// <summary>
		/// Expands to path in the <see cref="FileFolderSelectorControl"/> control.
		/// </summary>
		/// <param name="path">The path.</param>
		public void ExpandToPath(string path)
		{
			fileFolderSelectorControl.ExpandToPath(path);
		}

		/// <summary>
		/// Populates the selected item paths.
		/// </summary>
		/// <param name="names">The names.</param>
		public void PopulateSelectedItemNames(IEnumerable<string> names)
		{
			// Paths must use the same separator and case as the tree item names, or they are
			// skipped.
			fileFolderSelectorControl.PopulateSelectedItemNames(names);
		}
	}
}
