using System;

namespace Ixvatro.Languages.Biml.Task
{
    /// <summary>
    /// Protection levels for package content, from not saving sensitive data to server storage;
    /// DontSaveSensitive is zero.
    /// </summary>
    public enum ProtectionLevel
    {
        DontSaveSensitive,
        EncryptSensitiveWithUserKey,
        EncryptSensitiveWithPassword,
        EncryptAllWithPassword,
        EncryptAllWithUserKey,
        ServerStorage
    }
}
