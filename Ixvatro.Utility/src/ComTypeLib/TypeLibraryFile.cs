/*
 * Pairs a type library file path with its platform and a number string; the parameterless
 * constructor leaves all three unset so they can be filled in with an object initializer.
 */
namespace Ixvatro.Utility.ComTypeLib
{
    public class TypeLibraryFile
    {
        public TypeLibraryPlatformType Platform { get; set; }

        public string File { get; set; }

        public string Number { get; set; }

        public TypeLibraryFile()
        {
        }

        public TypeLibraryFile(TypeLibraryPlatformType platform, string file, string number)
        {
            Platform = platform;
            File = file;
            Number = number;
        }
    }
}
