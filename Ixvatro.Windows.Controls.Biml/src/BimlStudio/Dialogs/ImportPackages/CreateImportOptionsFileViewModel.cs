using System.IO;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.Dialogs.ImportPackages
{
    public class CreateImportOptionsFileViewModel : ViewModelBase
    {
        private string _bimlOutputPath;
        private string _ssisOptionsPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateImportOptionsFileViewModel"/> class.
        /// </summary>
        /// <param name="outputDirectory">The output directory.</param>
        /// <param name="outputFileName">Name of the output file.</param>
        public CreateImportOptionsFileViewModel(string outputDirectory, string outputFileName)
            : base(null)
        {
            // Both files go in the same directory, and the options file name is fixed. For
            // example, directory C:\Out and file Import.biml give C:\Out\Import.biml and
            // C:\Out\SsisOptions.json. A rooted file name replaces the directory, and null
            // arguments make Path.Combine throw.
            BimlOutputPath = Path.Combine(outputDirectory, outputFileName);
            SsisOptionsPath = Path.Combine(outputDirectory, "SsisOptions.json");
        }

        /// <summary>
        /// Gets or sets the biml output path.
        /// </summary>
        /// <value>
        /// The biml output path.
        /// </value>
        public string BimlOutputPath
        {
            get { return _bimlOutputPath; }
            set
            {
                // PropertyChanged is raised only when the value actually changes, using ordinal
                // string equality.
                if (_bimlOutputPath != value)
                {
                    _bimlOutputPath = value;
                    OnPropertyChanged("BimlOutputPath");
                }
            }
        }

        public string SsisOptionsPath
        {
            get { return _ssisOptionsPath; }
            set
            {
                if (_ssisOptionsPath != value)
                {
                    _ssisOptionsPath = value;
                    OnPropertyChanged("SsisOptionsPath");
                }
            }
        }
    }
}
