namespace Ixvatro.Utility.ComTypeLib
{
    /// <summary>
    /// The platform subkey (win16, win32, win64) under which a type library file is registered.
    /// </summary>
    public enum TypeLibraryPlatformType
    {
        Unknown,
        Win16,
        Win32,
        Win64,
    }
}
