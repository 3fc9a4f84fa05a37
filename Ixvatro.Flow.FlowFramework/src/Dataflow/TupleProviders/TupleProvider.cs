/*
 * Holds the prologue, inline and epilogue tuple sequences a graph node reads from a provider, each
 * created empty by the protected constructor; only the inline one can be replaced, and only by a
 * subclass, as PhiTupleProvider does.
 */
using Ixvatro.Flow.FlowFramework.Dataflow.Tuples;

namespace Ixvatro.Flow.FlowFramework.Dataflow.TupleProviders
{
    /// <summary>
    /// Abstract base class that TupleDataflowGraphNodes interface with regarding their implicit and explicit tuples.
    /// </summary>
    public abstract partial class TupleProvider
    {
        #region Implicit/Explicit TupleSequences

        public TupleSequence PrologueTupleSequence { get; private set; }
        public TupleSequence InlineTupleSequence { get; protected set; }
        public TupleSequence EpilogueTupleSequence { get; private set; }

        #endregion
        #region Constructors

        protected TupleProvider()
        {
            PrologueTupleSequence = new TupleSequence();
            InlineTupleSequence = new TupleSequence();
            EpilogueTupleSequence = new TupleSequence();
        }

        #endregion
    }
}
