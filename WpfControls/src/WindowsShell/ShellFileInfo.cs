/*
 * Wraps a file-system path and lazily asks the Windows shell, through SHGetFileInfo, for its
 * display name, type name and small and large icons. Each property keeps its first successful
 * result in a field, while a failed lookup leaves the field null so the next read asks the shell
 * again. Instances are shared per path through a static cache that GetShellFileInfo fills on
 * demand.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ixvatro.Windows.Controls.WindowsShell
{
    public class ShellFileInfo
    {
        private string _displayName;
		public string DisplayName
		{
		    get
		    {
		        // Null means not yet fetched or the last lookup failed; exceptions from
		        // GetFileInfo are swallowed, so the property returns null rather than throwing.
		        if (_displayName is null)
		        {
		            try
		            {
		                SHFILEINFO shfi = GetFileInfo(NativeMethods.SHGFI_DISPLAYNAME);
		                _displayName = shfi.szDisplayName;
		            }
		            catch (Exception)
		            {
		            }
		        }
		        return _displayName;
		    }
		}

        private string _typeName;
		public string TypeName
		{
		    get
		    {
		        if (_typeName is null)
		        {
		            try
		            {
		                SHFILEINFO shfi = GetFileInfo(NativeMethods.SHGFI_TYPENAME);
		                _typeName = shfi.szTypeName;
		            }
		            catch (Exception)
		            {
		            }
		        }
		        return _typeName;
		    }
		}

        private ImageSource _largeIcon;
		public ImageSource LargeIcon
		{
		    get
		    {
		         if (_largeIcon is null)
		         {
		             try
		             {
		                 // SHGFI_ICON makes the shell allocate an icon handle; it is copied into a
		                 // WPF bitmap and then released with DestroyIcon so the handle is not
		                 // kept.
		                 SHFILEINFO shfi = GetFileInfo(NativeMethods.SHGFI_ICON | NativeMethods.SHGFI_LARGEICON);
		                 _largeIcon = Imaging.CreateBitmapSourceFromHIcon(shfi.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
		                 NativeMethods.DestroyIcon(shfi.hIcon);
		             }
		             catch (Exception)
		             {
		             }
		         }
		        return _largeIcon;
		    }
		}

        private ImageSource _smallIcon;
		public ImageSource SmallIcon
		{
            get
            {
                if (_smallIcon is null)
                {
                    try
                    {
                        SHFILEINFO shfi = GetFileInfo(NativeMethods.SHGFI_ICON | NativeMethods.SHGFI_SMALLICON);
                        _smallIcon = Imaging.CreateBitmapSourceFromHIcon(shfi.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                        NativeMethods.DestroyIcon(shfi.hIcon);
                    }
                    catch (Exception)
                    {
                    }
                }
                return _smallIcon;
            }
        }
		
		private SHFILEINFO GetFileInfo(uint flags)
        {
            SHFILEINFO shfi = new SHFILEINFO();
            // SHGetFileInfo returns zero on failure. The second attempt adds
            // SHGFI_USEFILEATTRIBUTES with zero attributes, letting the shell answer from the name
            // and extension alone, for example for a path that does not exist on disk.
            if ((int)NativeMethods.SHGetFileInfo(Path, 0, ref shfi, (uint)Marshal.SizeOf(shfi), flags) > 0)
            {
                return shfi;
            }

            // retry with SHGFI_USEFILEATTRIBUTES
            if ((int)NativeMethods.SHGetFileInfo(Path, 0, ref shfi, (uint)Marshal.SizeOf(shfi), flags | NativeMethods.SHGFI_USEFILEATTRIBUTES) > 0)
            {
                return shfi;
            }

            // Both attempts failed; the property getters catch this and leave their field null.
            throw new InvalidOperationException();
        }

        #region Static Members

        #region Fields (1)
        
        /// <summary>
        /// Keyed by the exact path string with the default case-sensitive comparer, so differently
        /// cased spellings of one path get separate entries; nothing here removes entries.
        /// </summary>
        private static readonly Dictionary<string, ShellFileInfo> Cache = new Dictionary<string, ShellFileInfo>();
        
        #endregion Fields
        
        #region Public Methods (1)

        /// <summary>
        /// On a miss, creates and stores a new instance; no shell query happens until one of its
        /// properties is read.
        /// </summary>
        public static ShellFileInfo GetShellFileInfo(string path)
        {
            if (Cache.TryGetValue(path, out ShellFileInfo info))
            {
                return info;
            }
            else
            {
                info = new ShellFileInfo(path);
                Cache[path] = info;
                return info;
            }
        }

        #endregion Public Methods
        #endregion Static Members

        #region Constructors (1)
        
        public ShellFileInfo(string path)
        {
            this.Path = path;
        }

        #endregion Constructors

        #region Properties (1)
        
        public string Path { get; private set; }
        
        #endregion Properties
    }
}
