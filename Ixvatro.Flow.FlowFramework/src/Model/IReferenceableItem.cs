/*
 * Adds naming, reference tracking and symbol definition to IFrameworkItem and holds no logic of
 * its own. Every method here except the two scope-boundary notifications returns a bool.
 */
using System;
using System.Collections.Generic;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Utility.ComponentModel;

namespace Ixvatro.Flow.FlowFramework.Model
{
    /// <summary>
    /// A named item that is defined in a symbol table and that other items can reference by its
    /// scoped name.
    /// </summary>
    public interface IReferenceableItem : IFrameworkItem
    {
        string Name { get; set; }

        string ScopedName { get; }

        string ScopedNamePrefix { get; }

        /// <summary>
        /// References is a HashSet, so it holds no duplicate FrameworkItemReference entries;
        /// ReferenceCount is declared as a separate member.
        /// </summary>
        HashSet<FrameworkItemReference> References { get; }

        int ReferenceCount { get; }

        event EventHandler<VulcanPropertyChangedEventArgs> ScopedNameChanged;

        event EventHandler<VulcanPropertyChangedEventArgs> ItemLabelChanged;

        event EventHandler<VulcanPropertyChangedEventArgs> NameChanging;

        event EventHandler<VulcanPropertyChangedEventArgs> NameChanged;

        /// <summary>
        /// Reference and Unreference pair an item with a property name; the second Unreference
        /// overload takes only the item.
        /// </summary>
        bool Reference(IFrameworkItem frameworkItem, string propertyName);

        bool Unreference(IFrameworkItem frameworkItem, string propertyName);

        bool Unreference(IFrameworkItem frameworkItem);

        bool DefineSymbol();

        bool Undefine();

        void NotifyScopeBoundaryScopedNameChanged(string oldScopedName, string newScopedName);

        void NotifyScopeBoundaryItemLabelChanged(string oldItemLabel, string newItemLabel);
    }
}
