/*
 * Records a change to a single-valued property as an old and a new value. Reverse swaps the two,
 * and ConcatValueSpan folds an earlier change to the same property into this one so that
 * consecutive edits collapse into one step.
 */
using System.Text;
using System.Security;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Engine.Actions
{
    public class AstEngineSingletonAction : AstEnginePropertyAction
    {
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }

        public AstEngineSingletonAction(IFrameworkItem frameworkItem, string propertyName, object oldValue, object newValue) : base(ActionType.PropertyChange, frameworkItem, propertyName)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public override AstEngineAction Reverse()
        {
            return new AstEngineSingletonAction(FrameworkItem, PropertyName, NewValue, OldValue);
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            IReferenceableItem refItem = FrameworkItem as IReferenceableItem;
            if (refItem != null)
            {
                result.AppendFormat(CultureInfo.InvariantCulture, "{0}: ", refItem);
            }

            result.AppendFormat(CultureInfo.CurrentCulture, "Change {0} from {1} to {2}", PropertyName, OldValue, NewValue);
            return result.ToString();
        }

        /// <summary>
        /// Merges when the previous action targets the same item and property and its new value is
        /// this action's old value. For example, a previous change of 1 to 2 and this change of 2
        /// to 3 become one change of 1 to 3, and the method returns true. The values are compared
        /// with == on object, which is reference equality. When it returns false, nothing is
        /// changed.
        /// </summary>
        public bool ConcatValueSpan(AstEngineSingletonAction previousSingletonAction)
        {
            if (previousSingletonAction != null && Equals(previousSingletonAction) && OldValue == previousSingletonAction.NewValue)
            {
                this.OldValue = previousSingletonAction.OldValue;
                return true;
            }

            return false;
        }
    }
}
