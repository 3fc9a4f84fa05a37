/*
 * Selects how AstAzureDataLakeStoreConnectionNode authenticates; ServicePrincipal is zero, so the
 * default.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum AzureDataLakeStoreAuthentication
    {
        ServicePrincipal,
        UsernamePassword
    }
}
