using System;

namespace Ixvatro.Languages.Biml.Task
{
    /// <summary>
    /// How an SCD column mapping treats a column: changing, fixed or historical.
    /// </summary>
    public enum ScdColumnMappingType
    {
        ChangingAttribute,
        FixedAttribute,
        Historical
    }
}
