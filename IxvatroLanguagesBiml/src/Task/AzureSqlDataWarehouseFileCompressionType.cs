/*
 * Compression formats for Azure SQL Data Warehouse files; Deflate holds value zero.
 */
using System;

namespace Ixvatro.Languages.Biml.Task
{
    public enum AzureSqlDataWarehouseFileCompressionType
    {
        Deflate,
        GZip,
        None
    }
}
