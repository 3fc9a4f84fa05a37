using System;
using System.IO;
using System.Windows.Media;
using ActiproSoftware.Windows;
using Ixvatro.Windows.Controls.WindowsShell;

namespace Ixvatro.Windows.Controls.FileSystemBrowsing
{
    /// <summary>
    /// A drive shown under My Computer, with its top-level directories.
    /// </summary>
    public class DriveData
    {
        #region Fields

        private DeferrableObservableCollection<DirectoryData> _directories;
        private ImageSource _imageSource;
        private readonly DriveInfo _driveInfo;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DriveData"/> class.
        /// </summary>
        /// <param name="driveInfo">The drive info.</param>
        public DriveData(DriveInfo driveInfo)
        {
            if (driveInfo == null)
                throw new ArgumentNullException("driveInfo");

            this._driveInfo = driveInfo;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the top-level directories, read on first use and cached. A drive that is not ready or is denied gives
        /// an empty collection.
        /// </summary>
        public DeferrableObservableCollection<DirectoryData> Directories
        {
            get
            {
                if (this._directories == null)
                {
                    this._directories = new DeferrableObservableCollection<DirectoryData>();

                    try
                    {
                        foreach (DirectoryInfo i in this.DriveInfo.RootDirectory.GetDirectories())
                            this._directories.Add(new DirectoryData(i));
                    }
                    catch (IOException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
                return this._directories;
            }
        }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                if (this._imageSource == null)
                    this._imageSource = ShellFileInfo.GetShellFileInfo(this.DriveInfo.Name).SmallIcon;
                return this._imageSource;
            }
        }

        /// <summary>
        /// Gets the drive info.
        /// </summary>
        public DriveInfo DriveInfo
        {
            get
            {
                return this._driveInfo;
            }
        }

        /// <summary>
        /// Gets the name, e.g. "C:\".
        /// </summary>
        public string Name
        {
            get
            {
                return this.DriveInfo.Name;
            }
        }

        #endregion
    }
}
