using System;
using System.Text;

using Ixvatro.Utility.Gac.ComInterfaces;
using Ixvatro.Utility.Gac.NativeData;

using System.Runtime.InteropServices;

namespace Ixvatro.Utility.Gac
{
    public class AssemblyInfo
    {


        #region Fields

        IAssemblyName _assemblyName;


        string _name;
        string _displayName;
        string _version;
        string _deepVersion;
        string _alias;

        #endregion

        #region Constructor

        internal AssemblyInfo(IAssemblyName assemblyName)
        {
            _assemblyName = assemblyName;
        }

        #endregion

        #region Public Properties

        public string Name
        {
            get
            {
                if (_name == null)
                {
                    StringBuilder builder = new StringBuilder(1024);
                    Int32 size = 1024;

                    _assemblyName.GetName(ref size, builder);
                    _name = builder.ToString();
                }

                return _name;
            }
        }

        /// <summary>
        /// GetDisplayName returns an assembly's display name, which includes public key and culture.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (_displayName == null)
                {
                    StringBuilder builder = new StringBuilder(1024);
                    Int32 size = 1024;
                    _assemblyName.GetDisplayName(builder, ref size, 191);
                    _displayName = builder.ToString();
                }

                return _displayName;
            }
        }
        
        /// <summary>
        /// Indicates the assembly version. 
        /// 
        /// The version is in the format w.x
        /// </summary>
        public string Version
        {
            get
            {
                if (_version == null)
                {
                	int versionLowPart;
                	int versionHighPart;
                    _assemblyName.GetVersion(out versionHighPart, out versionLowPart);
                    _version = ((versionHighPart >> 16) & 0xFFFF).ToString() + "." + (versionHighPart & 0xFFFF).ToString();
                }

                return _version;
            }                 
        }

        /// <summary>
        /// Indicates the assembly version. 
        /// 
        /// The version is in the format w.x.y.z
        /// </summary>
        public string DeepVersion
        {
            get
            {
                if (_deepVersion == null)
                {
                    UInt32 major = ReadUInt16(AssemblyNameProperty.MajorVersion);
                    UInt32 minor = ReadUInt16(AssemblyNameProperty.MinorVersion);
                    UInt32 build = ReadUInt16(AssemblyNameProperty.BuildNumber);
                    UInt32 revision = ReadUInt16(AssemblyNameProperty.RevisionNumber);

                    _deepVersion = major.ToString() + "." 
                                 + minor.ToString() + "." 
                                 + build.ToString() + "."
                                 + revision.ToString();
                }

                return _deepVersion;
            }                 
        }

        public string Alias
        {
            get
            {
                if (_alias == null)
                {
                    _alias = ReadString(AssemblyNameProperty.Alias);
                }

                return _alias;
            }
        }
       
        #endregion

        #region Private Methods

        private string ReadString(AssemblyNameProperty assemblyNameProperty)
        {
            Int32 len = 0;

            // Ignore return value since we're just getting the property size
            _assemblyName.GetProperty((Int32)assemblyNameProperty, System.IntPtr.Zero, ref len);

            if (len == 0 || len > 32767)
            {
                return String.Empty;
            }

            IntPtr ptr = Marshal.AllocHGlobal(len);

            _assemblyName.GetProperty((Int32)assemblyNameProperty, ptr, ref len);

            string result = Marshal.PtrToStringUni(ptr);

            Marshal.FreeHGlobal(ptr);

            return result;
        }

        private UInt16 ReadUInt16(AssemblyNameProperty assemblyNameProperty)
        {
            Int32 len = 0;

            // Ignore return value since we're just getting the property size
            _assemblyName.GetProperty((Int32)assemblyNameProperty, System.IntPtr.Zero, ref len);

            IntPtr ptr = Marshal.AllocHGlobal(len);

            _assemblyName.GetProperty((Int32)assemblyNameProperty, ptr, ref len);

            UInt16 result = (UInt16)Marshal.ReadInt16(ptr);


            Marshal.FreeHGlobal(ptr);

            return result;
        }

        #endregion

    }
}
