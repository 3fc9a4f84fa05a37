/*
 * Compression levels for Azure SQL Data Warehouse files; Fastest is the zero default.
 */
using System;

namespace Ixvatro.Languages.Biml.Task
{
    public enum AzureSqlDataWarehouseFileCompressionLevel
    {
        Fastest,
        None,
        Optimal
    }
}
