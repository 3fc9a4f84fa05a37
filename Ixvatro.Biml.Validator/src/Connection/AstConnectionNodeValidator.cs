/*
 * Checks a database connection node in two independent passes: connection string syntax and then
 * Analysis Services metadata. The string pass repeatedly replaces the earliest quoted value with a
 * placeholder until no quotes remain, stopping at the first unmatched quote. It then splits what
 * is left on semicolons and fails if any non-empty segment lacks an equals sign. Each failure path
 * returns right after logging, so a node gets at most one connection string error. The metadata
 * pass can add an isolation level error and an impersonation warning on top of that.
 */
using System.Collections.Concurrent;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Task;

namespace Ixvatro.Biml.Validator.Validators.Connection {
    using System;
    using System.Linq;
    using Ixvatro.Utility.Extensions;

    internal static class AstConnectionNodeValidator
    {
        public static void Validate(ValidationReporter validationReporter, AstDbConnectionNode astDbConnectionNode)
        {
            ValidateConnectionString(validationReporter, astDbConnectionNode);
            ValidateAnalysisServicesConnectionInformation(validationReporter, astDbConnectionNode);
        }

        private static void ValidateConnectionString(ValidationReporter validationReporter, AstDbConnectionNode astDbConnectionNode)
        {
            //verify connection string
            var connectionString = astDbConnectionNode.ConnectionString;
            // A missing or empty connection string is not reported by this check; it simply
            // passes.
            if (String.IsNullOrEmpty(connectionString))
                return;

            int singleQuote;
            int doubleQuote;

            // Each iteration handles only the earliest quote, because the two branch conditions
            // exclude each other. The loop test uses positions found before that iteration's
            // replacement, so one extra pass runs after the last pair is removed. For example,
            // "a='x;y';b=2" becomes "a=XXX;b=2", and the next pass finds no quotes and exits.
            do
            {
                singleQuote = connectionString.IndexOf('\'');
                doubleQuote = connectionString.IndexOf('\"');

                // A single quote is handled first only when it comes before any double quote, so a
                // double quote inside a single-quoted value is swallowed with it.
                if (singleQuote > -1 && (doubleQuote == -1 || singleQuote < doubleQuote))
                {
                    // A quote in the final position can never be closed, so it is treated as an
                    // unterminated value.
                    if (singleQuote + 1 < connectionString.Length)
                    {
                        var closingPos = connectionString.IndexOf('\'', singleQuote + 1);
                        if (closingPos <= -1)
                        {
                            LogConnectionStringError(astDbConnectionNode, validationReporter);
                            return;
                        }
                        else
                        {
                            // The placeholder holds no quotes, semicolons or equals signs. Quoted
                            // semicolons therefore cannot split segments, and each pass removes
                            // two quote characters, which ensures the loop ends.
                            connectionString = RemoveQuotedConnectionStringValue(connectionString, singleQuote, closingPos);
                        }
                    }
                    else
                    {
                        //a quote is open and it goes to the end
                        LogConnectionStringError(astDbConnectionNode, validationReporter);
                        return;
                    }
                }

                if (doubleQuote > -1 && (singleQuote == -1 || doubleQuote < singleQuote))
                {
                    if (doubleQuote + 1 < connectionString.Length)
                    {
                        var closingPos = connectionString.IndexOf('\"', doubleQuote + 1);
                        if (closingPos > -1)
                        {
                            connectionString = RemoveQuotedConnectionStringValue(connectionString, doubleQuote, closingPos);
                        }
                        else
                        {
                            LogConnectionStringError(astDbConnectionNode, validationReporter);
                            return;
                        }
                    }
                    else
                    {
                        //double quote is open and it goes to the end
                        LogConnectionStringError(astDbConnectionNode, validationReporter);
                        return;
                    }
                }

            } while (singleQuote > -1 || doubleQuote > -1);

            // Empty segments from a trailing or doubled semicolon are skipped, but a segment of
            // only spaces is non-empty and lacks '=', so it fails.
            var tupleList = from m in connectionString.Split(';')
                           where (!String.IsNullOrEmpty(m))
                                 && (!m.Contains('='))
                                   select m;
              
            if (tupleList.Any())
            {
                LogConnectionStringError(astDbConnectionNode, validationReporter);
                return;
            }
        }

        /// <summary>
        /// All connection string failures share this one message and suggestion, reported against
        /// the node's ConnectionString property.
        /// </summary>
        private static void LogConnectionStringError(AstDbConnectionNode astDbConnectionNode, ValidationReporter validationReporter)
        {
            var errorMessage = string.Format(
                global::System.Globalization.CultureInfo.CurrentCulture,
                "The connection string format for Connection {0} is not valid.",
                astDbConnectionNode.Name);

            validationReporter.Report(
                astDbConnectionNode,
                "ConnectionString",
                Severity.Error,
                ValidationCode.Biml,
                errorMessage,
                "Please supply one or more components of the form X=Y, separated by semicolons.");
        }

        /// <summary>
        /// Both quote characters are dropped along with the value between them. For "a='x'", the
        /// start is 2 and the end is 4; the length 5 is not greater than 5, so the result is
        /// "a=XXX".
        /// </summary>
        private static string RemoveQuotedConnectionStringValue(string connectionString, int startQuotedIndex, int endQuotedIndex)
        {
            if (connectionString.Length > endQuotedIndex + 1)
            {
                return connectionString.Substring(0, startQuotedIndex) + "XXX" + connectionString.Substring(endQuotedIndex + 1);
            }
            else
            {
                return connectionString.Substring(0, startQuotedIndex) + "XXX";
            }
        }


        /// <summary>
        /// Nothing is checked when the node has no Analysis Services metadata.
        /// </summary>
        private static void ValidateAnalysisServicesConnectionInformation(ValidationReporter validationReporter, AstDbConnectionNode astDbConnectionNode)
        {
            //Analysis services is not allowed to have this level, so error. 
            if (astDbConnectionNode.AnalysisMetadata != null)
            {
                // Any isolation level other than ReadCommitted or Snapshot is an error, reported
                // against the metadata object itself.
                if (astDbConnectionNode.AnalysisMetadata.IsolationLevel != IsolationLevel.ReadCommitted && astDbConnectionNode.AnalysisMetadata.IsolationLevel != IsolationLevel.Snapshot)
                {
                    validationReporter.Report(
                        astDbConnectionNode.AnalysisMetadata,
                        "IsolationLevel",
                        Severity.Error,
                        ValidationCode.Biml,
                        "Analysis Services connections only support ReadCommitted and Snapshot settings for IsolationLevel.",
                        "Please supply one the supported values.");
                }
                // This is only a warning, and it is independent of the isolation check, so both
                // can be reported for the same node.
                if (!StringChecker.IsNullOrWhiteSpace(astDbConnectionNode.AnalysisMetadata.AccountToImpersonate) && astDbConnectionNode.AnalysisMetadata.ImpersonationMode != SsasImpersonationMode.ImpersonateAccount)
                {
                    validationReporter.Report(
                            astDbConnectionNode.AnalysisMetadata,
                            "AccountToImpersonate",
                            Severity.Warning,
                            ValidationCode.AnalysisServices,
                            "AccountToImpersonate is ignored when ImpersonationLevel is set to any value other than ImpersonateAccount.",
                            "Please clear the AccountToImpersonate property or set ImpersonationLevel to ImpersonateAccount.");
                }
            }
        }
    }
}
