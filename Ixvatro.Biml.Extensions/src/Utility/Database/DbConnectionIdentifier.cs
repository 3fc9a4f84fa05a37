/*
 * Describes one known pairing of an ADO.NET identifier prefix, an optional OLE DB provider prefix
 * and a provider mode, and scores how closely a caller's values fit it. A score of zero means no
 * fit, and larger scores mean closer fits.
 */
using System;
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Utility.Database
{
    internal class DbConnectionIdentifier
    {
        public DbConnectionIdentifier(string adoNetIdentifier, string oleDbProvider, ProviderType providerMode)
        {
            this.AdoNetIdentifier = adoNetIdentifier;
            this.OleDbProvider = oleDbProvider;
            this.OleDbProviderRequired = !oleDbProvider.IsNullOrWhiteSpace();
            this.ProviderMode = providerMode;
        }

        public string AdoNetIdentifier { get; private set; }
        public string OleDbProvider { get; private set; }
        public bool OleDbProviderRequired { get; private set; }
        public ProviderType ProviderMode { get; private set; }

        /// <summary>
        /// The score is the length of the matched ADO.NET prefix. When a provider is required, it
        /// adds the provider prefix length plus a bonus of 10000 for an equal mode, or 5000 when
        /// this entry is Generic. A required provider that is missing or mismatched resets the
        /// score to 0. For example, ("System.Data.OleDb", "SQLNCLI", Generic) checked against
        /// ("System.Data.OleDb.OleDbConnection", "SQLNCLI11", another mode) gives 17 + 7 + 5000 =
        /// 5024.
        /// </summary>
        public int ScoreMatch(string adoNetIdentifier, string oleDbProvider, ProviderType providerType)
        {
            int score = 0;
            bool providerSpecified = !oleDbProvider.IsNullOrWhiteSpace();

            if (!String.IsNullOrEmpty(adoNetIdentifier) && adoNetIdentifier.StartsWith(this.AdoNetIdentifier, StringComparison.OrdinalIgnoreCase))
            {
                score += this.AdoNetIdentifier.Length;

                if (this.OleDbProviderRequired)
                {
                    if (providerSpecified)
                    {
                        if (oleDbProvider.StartsWith(this.OleDbProvider, StringComparison.OrdinalIgnoreCase))
                        {
                            score += this.OleDbProvider.Length;

                            if (providerType == this.ProviderMode)
                            {
                                score += 10000;
                            }
                            else if (this.ProviderMode == ProviderType.Generic)
                            {
                                score += 5000;
                            }
                        }
                        else
                        {
                            score = 0;
                        }
                    }
                    else
                    {
                        score = 0;
                    }
                }
            }


            return score;
        }
    }
}
