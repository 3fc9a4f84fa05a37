/*
 * Two upload table distribution choices, with RoundRobin as the zero value.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum AzureSqlDataWarehouseUploadTableDistribution
    {
        RoundRobin,
        Hash
    }
}
