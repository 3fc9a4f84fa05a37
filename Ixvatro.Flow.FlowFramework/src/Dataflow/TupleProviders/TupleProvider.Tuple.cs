namespace Ixvatro.Flow.FlowFramework.Dataflow.TupleProviders
{
	#region Using Directives

	using System;
	using Ixvatro.Flow.FlowFramework.Dataflow.Tuples;

    #endregion

    /// <summary>
    /// Implementations need a public constructor taking their mapped item type.
    /// </summary>
    public abstract partial class TupleProvider
	{
		/// <summary>
		/// Returns the tuple.
		/// </summary>
		public abstract TupleSequence Tuple { get; }
	}
}
