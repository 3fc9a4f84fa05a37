/*
 * Eleven column data types for a dataflow, String through Binary; String is zero, the default.
 */
using System;

namespace Ixvatro.Languages.Biml.DataFactory
{
    public enum AdfDataflowDataType
    {
        String,
        Integer,
        Long,
        Short,
        Double,
        Float,
        Decimal,
        Boolean,
        Date,
        Timestamp,
        Binary
    }
}
