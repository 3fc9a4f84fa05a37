/*
 * Sends both tuple-use hooks of TupleSequence, add and remove, to their NoUpdate counterparts,
 * passing the tuple, the use and, on add, the index through unchanged.
 */
using System;
using Ixvatro.Flow.FlowFramework.Dataflow.Tuples;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Flow.FlowFramework.Dataflow.Tuples
{
    public class PhiTupleSequence : TupleSequence
    {
        protected override void OnAddTupleUse(Tuple tuple, Use use, int indexOfTuple)
        {
            this.NoUpdateOnAddTupleUse(tuple, use, indexOfTuple);
        }

        protected override void OnRemoveTupleUse(Tuple tuple, Use use)
        {
            this.NoUpdateOnRemoveTupleUse(tuple, use);
        }
    }
}
