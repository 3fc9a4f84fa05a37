using System;

namespace Ixvatro.Languages.Biml.Task
{
    /// <summary>
    /// Transaction participation options with explicit values 0 to 2; NotSupported is the default.
    /// </summary>
    public enum TransactionOption
    {
        NotSupported = 0,
        Supported = 1,
        Required = 2
    }
}
