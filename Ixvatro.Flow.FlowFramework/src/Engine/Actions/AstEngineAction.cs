using System.Security;
using System.Runtime.CompilerServices;
using Ixvatro.Utility.ComponentModel;

namespace Ixvatro.Flow.FlowFramework.Engine.Actions
{
    /// <summary>
    /// Base of every undoable edit. The action type is fixed at construction and has a private
    /// setter, so an undo is always a new action object built by Reverse rather than this one being
    /// altered.
    /// </summary>
    public abstract class AstEngineAction : VulcanNotifyPropertyChanged
    {
        /// <summary>
        /// The type of action the action represents
        /// </summary>
        public ActionType ActionType { get; private set; }

        /// <summary>
        /// Abstract constructor needs to be called with specific action type
        /// This forces derived classes to use the correct internal enum as part of the base constructor
        /// </summary>
        protected AstEngineAction(ActionType actionType)
        {
            this.ActionType = actionType;
        }

        /// <summary>
        /// Needs to be implemented by the derived class to return a new AstEngineAction object which is equivalent to the existing one reversed
        ///
        /// This is basically here just as a guarantee that when this guy is being created that someone has figured out what it's reverse implementation should look like
        /// </summary>
        public abstract AstEngineAction Reverse();
    }
}
