/*
 * Records one change to a collection-valued property of a framework item: the items removed and
 * added, and the index where each group started, so the change can be undone or shown. Reverse
 * builds the inverse action by changing the action type and swapping the old and new sides.
 * ToString renders a short line such as "Add 1 item on Columns", with the item in front when it is
 * referenceable.
 */
using System;
using System.Text;
using System.Security;
using System.Globalization;
using System.Linq;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Engine.Actions
{
    public class AstEngineCollectionAction : AstEnginePropertyAction
    {
        public Collection<object> OldItems { get; private set; }

        public Collection<object> NewItems { get; private set; }

        public int OldStartingIndex { get; private set; }

        public int NewStartingIndex { get; private set; }

        public AstEngineCollectionAction(ActionType actionType, IFrameworkItem frameworkItem, string propertyName, Collection<object> oldItems, Collection<object> newItems, int oldStartingIndex, int newStartingIndex) : base(actionType, frameworkItem, propertyName)
        {
            this.OldItems = oldItems;
            this.NewItems = newItems;
            this.OldStartingIndex = oldStartingIndex;
            this.NewStartingIndex = newStartingIndex;
        }

        /// <summary>
        /// Maps each collection action to the one that undoes it once the old and new sides are
        /// swapped. Add and Remove trade places, and Clear turns into an Add of the cleared items.
        /// Move and Replace keep their type, because swapping the items and indexes already inverts
        /// them. Any other type, such as a property change, throws NotSupportedException.
        /// </summary>
        public override AstEngineAction Reverse()
        {
            ActionType newAction;
            switch(this.ActionType)
            {
                case ActionType.CollectionAdd:
                    newAction =  ActionType.CollectionRemove;
                    break;
                case ActionType.CollectionClear:
                    newAction = ActionType.CollectionAdd;
                    break;
                case ActionType.CollectionMove:
                    newAction = ActionType.CollectionMove;
                    break;
                case ActionType.CollectionRemove:
                    newAction = ActionType.CollectionAdd;
                    break;
                case ActionType.CollectionReplace:
                    newAction = ActionType.CollectionReplace;
                    break;
                default:
                    throw new NotSupportedException("Not a supported Collection Action Type");
            }

            // Example: an Add with no old items, new item X and new index 3 reverses into a Remove
            // whose OldItems hold X at OldStartingIndex 3.
            return new AstEngineCollectionAction(newAction, FrameworkItem, PropertyName, NewItems, OldItems, NewStartingIndex, OldStartingIndex);
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            IReferenceableItem refItem = FrameworkItem as IReferenceableItem;
            if (refItem != null)
            {
                result.AppendFormat(CultureInfo.InvariantCulture, "{0}: ", refItem);
            }

            string action;
            switch (this.ActionType)
            {
                case ActionType.CollectionAdd:
                    action = "Add";
                    break;
                case ActionType.CollectionClear:
                    action = "Clear";
                    break;
                case ActionType.CollectionMove:
                    action = "Move";
                    break;
                case ActionType.CollectionRemove:
                    action = "Remove";
                    break;
                case ActionType.CollectionReplace:
                    action = "Replace";
                    break;
                default:
                    action = "Unknown";
                    break;
            }


            // Both collections are read here, so both must be non-null. A Replace of 2 items by 3
            // reports "3 items", and a count of exactly 1 drops the plural s.
            var numItems = Math.Max(OldItems.Count, NewItems.Count);
            string plural = numItems == 1 ? string.Empty : "s";
            result.AppendFormat(CultureInfo.CurrentCulture, "{0} {1} item{2} on {3}", action, numItems, plural, PropertyName);
            return result.ToString();
        }
    }
}
