/*
 * Reads HKEY_CLASSES_ROOT\TypeLib from the Windows registry and builds one TypeLibrary for each
 * GUID and version subkey pair found there. The values on each version key supply the full name
 * and the primary interop assembly name. Its FLAGS and HELPDIR subkeys supply their default
 * values. Every other subkey is treated as a number whose child subkeys name platforms and hold
 * file paths in their default values. The whole tree is read before the list is returned.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;


namespace Ixvatro.Utility.ComTypeLib
{
    public static class TypeLibraryStore
    {
        /// <summary>
        /// Returns an empty list when the TypeLib root key cannot be opened; a key that fails to
        /// open at any lower level is skipped without error.
        /// </summary>
        public static IEnumerable<TypeLibrary> GetAllFromRegistry()
        {
            var typeLibraries = new List<TypeLibrary>();

            RegistryKey typeLibRootKey = Registry.ClassesRoot.OpenSubKey(@"TypeLib");
            if (typeLibRootKey != null)
            {
                foreach (string typeLibSubKeyName in typeLibRootKey.GetSubKeyNames())  // GUIDs
                {
                    RegistryKey typeLibSubKey = typeLibRootKey.OpenSubKey(typeLibSubKeyName);
                    if (typeLibSubKey != null)
                    {
                        foreach (string versionSubKeyName in typeLibSubKey.GetSubKeyNames()) // Version Numbers
                        {
                            RegistryKey versionSubKey = typeLibSubKey.OpenSubKey(versionSubKeyName);
                            if (versionSubKey != null)
                            {
                                // The Guid constructor throws FormatException when a subkey name
                                // is not in a GUID format, and that exception ends the whole scan.
                                var typeLibrary = new TypeLibrary { Guid = new Guid(typeLibSubKeyName), Version = versionSubKeyName };
                                // Every value not named PrimaryInteropAssemblyName, including the
                                // default value, overwrites FullName, so when several exist the
                                // last one enumerated wins; values that are not strings become
                                // null through the as cast.
                                foreach (string versionValueName in versionSubKey.GetValueNames()) // name or PIA subkey value
                                {
                                    if (versionValueName == @"PrimaryInteropAssemblyName")
                                        typeLibrary.PrimaryInteropAssemblyName = versionSubKey.GetValue(versionValueName) as string;
                                    else
                                        typeLibrary.FullName = versionSubKey.GetValue(versionValueName) as string;
                                }
                                foreach (string versionSubKeyName2 in versionSubKey.GetSubKeyNames()) // platform subkeys
                                {
                                    RegistryKey versionSubKey2 = versionSubKey.OpenSubKey(versionSubKeyName2);
                                    if (versionSubKey2 != null)
                                    {
                                        // These name checks are ordinal and case-sensitive, unlike
                                        // the trimmed, case-insensitive platform checks below.
                                        if (versionSubKeyName2 == @"FLAGS")
                                            typeLibrary.FlagsText = versionSubKey2.GetValue(string.Empty) as string;
                                        else if (versionSubKeyName2 == @"HELPDIR")
                                            typeLibrary.HelpDir = versionSubKey2.GetValue(string.Empty) as string;
                                        else
                                        {
                                            // Example: a subkey "0" with a child "win32" gives a
                                            // file whose Number is "0" and whose Platform is
                                            // Win32; one TypeLibraryFile is added per child, even
                                            // when the child cannot be opened and File stays null.
                                            foreach (string versionSubKeySubKeyName2 in versionSubKey2.GetSubKeyNames())
                                            {
                                                var typeLibraryFile = new TypeLibraryFile { Number = versionSubKeyName2 };
                                                // Names are trimmed and compared ignoring case; any
                                                // name other than WIN16, WIN32 or WIN64 maps to
                                                // Unknown.
                                                if (@"WIN16".Equals(versionSubKeySubKeyName2.Trim(), StringComparison.OrdinalIgnoreCase))
                                                    typeLibraryFile.Platform = TypeLibraryPlatformType.Win16;
                                                else if (@"WIN32".Equals(versionSubKeySubKeyName2.Trim(), StringComparison.OrdinalIgnoreCase))
                                                    typeLibraryFile.Platform = TypeLibraryPlatformType.Win32;
                                                else if (@"WIN64".Equals(versionSubKeySubKeyName2.Trim(), StringComparison.OrdinalIgnoreCase))
                                                    typeLibraryFile.Platform = TypeLibraryPlatformType.Win64;
                                                else
                                                    typeLibraryFile.Platform = TypeLibraryPlatformType.Unknown;

                                                RegistryKey fileSubKey = versionSubKey2.OpenSubKey(versionSubKeySubKeyName2);
                                                if (fileSubKey != null)
                                                    typeLibraryFile.File = fileSubKey.GetValue(string.Empty) as string;

                                                typeLibrary.Files.Add(typeLibraryFile);
                                            }
                                        }
                                    }
                                }
                                // The library is added even when it has no name and no file
                                // entries.
                                typeLibraries.Add(typeLibrary);
                            }
                        }
                    }
                }
            }
            return typeLibraries;
        }
    }
}
