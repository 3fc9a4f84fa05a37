/*
 * Bundles several actions into one undoable unit with an optional description. Reversing the group
 * reverses every child in the opposite order. The shown text falls back from the description to
 * the first child's text, then to a fixed label.
 */
using System;
using System.Security;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Engine.Actions
{
    public class AstEngineGroupAction : AstEngineAction
    {
        public Collection<AstEngineAction> GroupItems { get; private set; }

        public string Description { get; set; }

        public AstEngineGroupAction() : base(ActionType.ActionGroup)
        {
            this.GroupItems = new Collection<AstEngineAction>();
        }

        public AstEngineGroupAction(string description) : this()
        {
            this.Description = description;
        }

        public override AstEngineAction Reverse()
        {
            var groupAction = new AstEngineGroupAction();
            // Walking backwards makes the last change undone first: children A, B, C give a group
            // of C', B', A'. The new group is built without a description, so its text comes from
            // its first child.
            for(int i = GroupItems.Count - 1; i >= 0 ; i--)
            {
                groupAction.GroupItems.Add(this.GroupItems[i].Reverse());
            }

            return groupAction;
        }

        public override string ToString()
        {
            if (!String.IsNullOrEmpty(Description))
            {
                return Description;
            }
            else if(GroupItems.Count > 0)
            {
                return GroupItems[0].ToString();
            }

            return"Group Action";
        }
    }
}
