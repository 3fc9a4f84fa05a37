using System;

namespace Ixvatro.Languages.Biml.Task
{
    /// <summary>
    /// What a transfer does when the object already exists: fail, overwrite or skip.
    /// </summary>
    public enum TransferTaskObjectExistsOption
    {
        Fail,
        Overwrite,
        Skip
    }
}
