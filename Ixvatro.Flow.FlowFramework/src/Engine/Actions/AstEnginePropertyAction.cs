/*
 * Base for actions that change one named property on one framework item, supplying the equality
 * that the merging of consecutive actions relies on.
 */
using System;
using System.Security;
using System.Runtime.CompilerServices;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Engine.Actions
{
    public abstract class AstEnginePropertyAction : AstEngineAction
    {
        public IFrameworkItem FrameworkItem { get; private set; }
        public string PropertyName { get; private set; }

        protected AstEnginePropertyAction(ActionType actionType, IFrameworkItem frameworkItem, string propertyName) : base(actionType)
        {
            this.FrameworkItem = frameworkItem;
            this.PropertyName = propertyName;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AstEnginePropertyAction);
        }

        public bool Equals(AstEnginePropertyAction propertyAction)
        {
            // Two actions match when their type, item and property name agree. The item is
            // compared by reference and the name by ordinal string equality; old and new values
            // are not compared. PropertyName must be non-null on this side.
            return propertyAction != null &&
                   ActionType == propertyAction.ActionType &&
                   FrameworkItem == propertyAction.FrameworkItem &&
                   PropertyName.Equals(propertyAction.PropertyName);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
