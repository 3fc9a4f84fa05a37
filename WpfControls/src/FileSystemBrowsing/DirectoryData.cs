/*
 * Wraps one directory for binding, exposing its name, shell icon and subdirectories, each child
 * wrapped the same way. Children and icon are built on first read and then cached, so a tree bound
 * to Directories lists a folder's subfolders only when that level is first asked for.
 */
using System;
using System.IO;
using System.Windows.Media;
using ActiproSoftware.Windows;
using ActiproSoftware.Windows.Controls;
using Ixvatro.Windows.Controls.WindowsShell;

namespace Ixvatro.Windows.Controls.FileSystemBrowsing
{
    /// <summary>
    /// Summary description for DirectoryData.
    /// </summary>
    public class DirectoryData
    {
        #region Fields

        private DeferrableObservableCollection<DirectoryData> _directories;
        private ImageSource _imageSource;
        private readonly DirectoryInfo _directoryInfo;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryData"/> class.
        /// </summary>
        /// <param name="directoryInfo">The directory info.</param>
        public DirectoryData(DirectoryInfo directoryInfo)
        {
            // Every DirectoryData holds a directory; null is rejected here.
            if (directoryInfo == null)
                throw new ArgumentNullException("directoryInfo");

            this._directoryInfo = directoryInfo;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the directories.
        /// </summary>
        /// <value>The directories.</value>
        public DeferrableObservableCollection<DirectoryData> Directories
        {
            get
            {
                if (this._directories == null)
                {
                    // The collection is stored before it is filled, so if listing fails partway,
                    // the subfolders added so far stay cached and the listing is not retried.
                    this._directories = new DeferrableObservableCollection<DirectoryData>();

                    try
                    {
                        // A missing, unreadable or inaccessible directory leaves the collection
                        // empty or partial instead of throwing.
                        foreach (DirectoryInfo i in this.DirectoryInfo.GetDirectories())
                            this._directories.Add(new DirectoryData(i));
                    }
                    catch(DirectoryNotFoundException)
                    {
                    }
                    catch(IOException)
                    {
                    }
                    catch(UnauthorizedAccessException)
                    {
                    }
                }
                return this._directories;
            }
        }
        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public ImageSource ImageSource
        {
            get
            {
                // Fetched from the shell by full path on first read; a null icon is requested
                // again on the next read.
                if (this._imageSource == null)
                    this._imageSource = ShellFileInfo.GetShellFileInfo(this.DirectoryInfo.FullName).SmallIcon;
                return this._imageSource;
            }
        }
        /// <summary>
        /// Gets the directory path.
        /// </summary>
        /// <value>The directory path.</value>
        public DirectoryInfo DirectoryInfo
        {
            get
            {
                return this._directoryInfo;
            }
        }
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return this.DirectoryInfo.Name;
            }
        }

        #endregion
    }
}
