/*
 * Represents the root above all drives, with a fixed name and icon and a cached list of the
 * machine's drives as DriveData items.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Media.Imaging;
using ActiproSoftware.Windows;

namespace Ixvatro.Windows.Controls.FileSystemBrowsing
{
    /// <summary>
    /// Summary description for MyComputerData.
    /// </summary>
    public class MyComputerData
    {
        #region Fields

        private DeferrableObservableCollection<DriveData> _drives;
        private BitmapSource _imageSource;

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets the directories.
        /// </summary>
        /// <value>The directories.</value>
        public DeferrableObservableCollection<DriveData> Drives
        {
            get
            {
                // The cast holds because GetDrives always builds a
                // DeferrableObservableCollection<DriveData>; this property reads the drives once
                // and keeps them, whereas the static method lists them afresh on every call.
                if (this._drives == null)
                    this._drives = (DeferrableObservableCollection<DriveData>) GetDrives();
                return this._drives;
            }
        }
        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public BitmapSource ImageSource
        {
            get
            {
                // Relative URI resolved against the application; the image is created once.
                if (this._imageSource == null)
                    this._imageSource = new BitmapImage(new System.Uri("/Images/Computer.png", System.UriKind.Relative));
                return this._imageSource;
            }
        }
        /// <summary>
        /// Gets the root folder.
        /// </summary>
        /// <value>The root folder.</value>
        public string Name
        {
            get
            {
                // The same text that DirectoryBrowserDetailsControl compares its Path against to
                // list drives.
                return "My Computer";
            }
        }
        #endregion

        /// <summary>
        /// Gets the drives.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable GetDrives()
        {
            var result = new DeferrableObservableCollection<DriveData>();

            try
            {
                // If enumeration throws an IO or access error, the drives added before it are
                // still returned.
                foreach (DriveInfo info in DriveInfo.GetDrives())
                    result.Add(new DriveData(info));
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return result;
        }
    }
}
