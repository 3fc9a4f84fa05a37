/*
 * Builds the code-access permission sets for the engine and for user code. The engine set grants
 * everything and is created once, then reused. Each UserCode call builds a fresh, narrow set
 * starting from nothing.
 */
using System;
using System.Security;
using System.Security.Permissions;
using Microsoft.Data.SqlClient;
using Microsoft.Data.SqlClient.Server;

namespace Ixvatro.Utility.AppDomain
{
    public static class CommonPermissionSets
    {
        private static PermissionSet _bimlEngine;
        public static PermissionSet BimlEngine
        {
            get
            {
                return _bimlEngine ?? (_bimlEngine = new PermissionSet(PermissionState.Unrestricted));
            }
        }

        public static PermissionSet UserCode(string tempDirPath)
        {
            // Create PermissionSet object and add permissions.
            PermissionSet permSet = new PermissionSet(PermissionState.None);
            permSet.AddPermission(new SecurityPermission(SecurityPermissionFlag.Execution));
            // When RelativeSearchPath is null, combining with an empty string leaves just the base
            // directory, so read access falls back to it.
            permSet.AddPermission((new FileIOPermission(FileIOPermissionAccess.Read | FileIOPermissionAccess.PathDiscovery,
                System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, System.AppDomain.CurrentDomain.RelativeSearchPath ?? string.Empty))));
            permSet.AddPermission((new FileIOPermission(FileIOPermissionAccess.Read | FileIOPermissionAccess.PathDiscovery,
                System.AppDomain.CurrentDomain.DynamicDirectory ?? System.AppDomain.CurrentDomain.BaseDirectory)));
            // The temp directory is the only path given full file access. Environment variables
            // and SQL client connections are unrestricted.
            permSet.AddPermission((new FileIOPermission(FileIOPermissionAccess.AllAccess, tempDirPath)));
            permSet.AddPermission(new EnvironmentPermission(PermissionState.Unrestricted));
            permSet.AddPermission(new SqlClientPermission(PermissionState.Unrestricted));

            return permSet;
        }
    }
}
