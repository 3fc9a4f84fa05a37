/*
 * Reduces a phase's input IRs to the single IR it runs on, reporting an error against the calling
 * phase when that cannot be done.
 */
using System.Collections.ObjectModel;

using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Flow.FlowFramework.Properties;
using Ixvatro.Flow.FlowFramework.Phases;

namespace Ixvatro.Flow.FlowFramework.Utility
{
    public static class IRUtility
    {
        public static readonly string NamespaceSeparator = Resources.NamespaceSeparator;

        /// <summary>
        /// Exactly one input is returned as is. Nothing is merged: an empty list or one with two or
        /// more entries reports an error naming the caller phase and returns null, so callers must
        /// check for null.
        /// </summary>
        public static IIR MergeIRList(RunnableContext runnableContext, string callerPhaseName, Collection<IIR> list)
        {
            if (list.Count == 0)
            {
                runnableContext.ValidationReporter.Report(callerPhaseName, Severity.Error,
                                                          Resources.ErrorPhaseInputIRListEmpty, callerPhaseName);
                return null;
            }

            if (list.Count > 1)
            {
                runnableContext.ValidationReporter.Report(callerPhaseName, Severity.Error,
                                                          Resources.ErrorIRMergingNotYetSupported, callerPhaseName);
                return null;
            }

            return list[0];
        }
    }
}
