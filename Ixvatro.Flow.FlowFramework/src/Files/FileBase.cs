using System;
using System.IO;
using System.Security.Cryptography;

namespace Ixvatro.Flow.FlowFramework.Files
{
    /// <summary>
    /// A project file on disk (or held in memory by a bundle): its path, a content hash, and a
    /// watcher that reports changes made outside the program.
    /// </summary>
    public abstract class FileBase : ExplorerItem, IDisposable
    {
        private string _filePath;
        private string _name;
        protected byte[] _sha1Hash;
        private FileSystemWatcher _fileSystemWatcher;

        protected FileBase()
        {
        }

        protected FileBase(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary>
        /// Raised when the watched file is changed, renamed or deleted on disk.
        /// </summary>
        public event EventHandler<FileSystemEventArgs> FileChangedOnDisk;

        /// <summary>
        /// Set while the program writes the file itself, so the watcher does not report that write
        /// as an outside change. The watcher clears it when the write arrives.
        /// </summary>
        public bool IsSaving { get; set; }

        public string FilePath
        {
            get { return _filePath; }
            set
            {
                if (_filePath != value)
                {
                    string oldValue = _filePath;
                    _filePath = value;
                    VulcanOnPropertyChanged("FilePath", oldValue, _filePath);
                    OnFilePathChanged();
                }
            }
        }

        /// <summary>
        /// The name given to the file, or else the file name part of FilePath.
        /// </summary>
        public override string Name
        {
            get { return _name ?? (string.IsNullOrEmpty(FilePath) ? FilePath : Path.GetFileName(FilePath)); }
            set
            {
                string oldValue = Name;
                _name = value;
                VulcanOnPropertyChanged("Name", oldValue, Name);
            }
        }

        /// <summary>
        /// The SHA-1 hash of the content, computed on first use and again after Reload or a change of the path or the text.
        /// </summary>
        public byte[] Sha1Hash
        {
            get { return _sha1Hash ?? (_sha1Hash = CalculateSha1Hash()); }
        }

        /// <summary>
        /// Sha1Hash as lowercase hexadecimal text.
        /// </summary>
        public string GetChecksum()
        {
            return BitConverter.ToString(Sha1Hash).Replace("-", string.Empty).ToLowerInvariant();
        }

        public virtual void OnFilePathChanged()
        {
            _sha1Hash = null;
            VulcanOnPropertyChanged("Name", null, Name);
            if (_fileSystemWatcher != null)
            {
                TryInitializeFileWatcher();
            }
        }

        /// <summary>
        /// Reads the file again; the base drops the cached hash so it follows the new content.
        /// </summary>
        public virtual void Reload()
        {
            _sha1Hash = null;
        }

        /// <summary>
        /// Hashes the file on disk, or gives an empty array when it cannot be read.
        /// </summary>
        protected virtual byte[] CalculateSha1Hash()
        {
            try
            {
                if (!string.IsNullOrEmpty(FilePath) && File.Exists(FilePath))
                {
                    using (var stream = File.OpenRead(FilePath))
                    using (var sha1 = SHA1.Create())
                    {
                        return sha1.ComputeHash(stream);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }

            return new byte[0];
        }

        /// <summary>
        /// Watches the file when it exists on disk; returns whether a watcher is in place.
        /// </summary>
        public bool TryInitializeFileWatcher()
        {
            DisposeFileWatcher();
            try
            {
                if (string.IsNullOrEmpty(FilePath) || !File.Exists(FilePath))
                {
                    return false;
                }

                string fullPath = Path.GetFullPath(FilePath);
                _fileSystemWatcher = new FileSystemWatcher(Path.GetDirectoryName(fullPath), Path.GetFileName(fullPath))
                {
                    NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size
                };
                _fileSystemWatcher.Changed += OnFileSystemWatcherEvent;
                _fileSystemWatcher.Deleted += OnFileSystemWatcherEvent;
                _fileSystemWatcher.Renamed += OnFileSystemWatcherEvent;
                _fileSystemWatcher.EnableRaisingEvents = true;
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            DisposeFileWatcher();
        }

        private void OnFileSystemWatcherEvent(object sender, FileSystemEventArgs e)
        {
            if (IsSaving && e.ChangeType == WatcherChangeTypes.Changed)
            {
                IsSaving = false;
                return;
            }

            FileChangedOnDisk?.Invoke(this, e);
        }

        private void DisposeFileWatcher()
        {
            if (_fileSystemWatcher != null)
            {
                _fileSystemWatcher.EnableRaisingEvents = false;
                _fileSystemWatcher.Dispose();
                _fileSystemWatcher = null;
            }
        }
    }
}
