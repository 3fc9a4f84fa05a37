using System;

namespace Ixvatro.Languages.Biml.Task
{
    /// <summary>
    /// Parameter directions, with Input at zero as the default.
    /// </summary>
    public enum ParameterDirection
    {
        Input,
        Output,
        InputOutput,
        ReturnValue
    }
}
