/*
 * Explorer item contract that adds setting a cached name and deleting a whole selection to
 * IEditableObject editing and naming.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Ixvatro.Utility.Naming;

namespace Ixvatro.Windows.Controls.ViewModel
{
    public interface IExplorerItemViewModel : IEditableObject, INamedObject
    {
        void SetCachedName(string cachedName);
        void DeleteItemList(IList selectedItems);
    }
}
