using System;
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Utility.Graph
{
    //====================================================================================================
    // BasicBlock
    //
    // The BasicBlock class represents a maximal sequence of instructions such that there is no branch in,
    // or branch out from the middle of the sequence. A maximal block is defined by a leader, a last, and
    // zero or more middle instructions.
    //
    // The BasicBlock inherits from VulcanCollection<T> and consequently has (at a minimum)
    // the same public members
    //====================================================================================================
    public class BasicBlock<T> : VulcanCollection<T>
    {
        //----------------------------------------------------------------------------------------------------
        // Private & Protected Fields
        //----------------------------------------------------------------------------------------------------
        private Guid _guid;

        //----------------------------------------------------------------------------------------------------
        // Properties
        //----------------------------------------------------------------------------------------------------
        public T Leader
        {
            get
            {
                // A block must always contain at least one element...
                if (Count > 0) {
                    // When the block holds one element, Leader and Last return the same item.
                    return this[0];
                }

                // Someone deleted entire block (bad!) ...
                return default;
            }
        }

        public T Last
        {
            get
            {
                // A block must always contain at least one element...
                if (Count > 0) {
                    return this[Count - 1];
                }

                // Someone deleted entire block (bad!) ...
                return default;
            }
        }

        /// <summary>
        /// Builds a new block from this block's items. The clone gets its own guid, so its ToString
        /// never matches the original's.
        /// </summary>
        public BasicBlock<T> Clone()
        {
            return new BasicBlock<T>(this);
        }

        //----------------------------------------------------------------------------------------------------
        // Construction/Destruction
        //----------------------------------------------------------------------------------------------------
        public BasicBlock()
        {
            // A fresh random guid per instance makes ToString unique, even for blocks with
            // identical contents.
            _guid = Guid.NewGuid();
        }

        public BasicBlock(IEnumerable<T> items) : base(items)
        {
            _guid = Guid.NewGuid();
        }

        /// <summary>
        /// This overload makes a List&lt;T&gt; argument bind here rather than to the
        /// IEnumerable&lt;T&gt; overload, passing the list to the matching base constructor.
        /// </summary>
        public BasicBlock(List<T> items) : base(items)
        {
            _guid = Guid.NewGuid();
        }

        public override string ToString()
        {
            return _guid.ToString();
        }
    }
}
