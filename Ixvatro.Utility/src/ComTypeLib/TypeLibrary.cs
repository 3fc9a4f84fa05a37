/*
 * Holds one registered COM type library version: its identity, names, flags and help directory,
 * plus the file entries collected for it.
 */
using System;
using System.Collections.Generic;

namespace Ixvatro.Utility.ComTypeLib
{
    public class TypeLibrary
    {
        public Guid Guid { get; set; }

        public string FullName { get; set; }

        public string Version { get; set; }

        public string PrimaryInteropAssemblyName { get; set; }

        public IList<TypeLibraryFile> Files { get; private set; }

        public string FirstFileName
        {
            // Returns the path of the first file entry added, or null when there are no file
            // entries.
            get { return Files.Count > 0 ? Files[0].File : null; }
        }

        public string FlagsText { get; set; }

        public string HelpDir { get; set; }

        public TypeLibrary()
        {
            Files = new List<TypeLibraryFile>();
        }
    }
}
