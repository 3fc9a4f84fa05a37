/*
 * Orders the children of a logical display folder for a sorted view: folder groups come before
 * every other item, and two items of the same kind sort by Name using an invariant-culture string
 * comparison.
 */
using System;
using System.Collections;

namespace Ixvatro.Windows.Controls.ViewModel
{
    class LogicalDisplayFolderChildSorter : IComparer
    {
        #region Singleton Instance Retriever

        private static LogicalDisplayFolderChildSorter _logicalDisplayFolderChildSorter;
        /// <summary>
        /// Builds the shared instance on the first call and returns it afterwards; the protected
        /// constructor leaves this as the way outside code obtains a sorter.
        /// </summary>
        public static LogicalDisplayFolderChildSorter GetInstance()
        {
            if (_logicalDisplayFolderChildSorter is null)
            {
                _logicalDisplayFolderChildSorter = new LogicalDisplayFolderChildSorter();
            }
            return _logicalDisplayFolderChildSorter;
        }

        #endregion

        protected LogicalDisplayFolderChildSorter() { }

        #region IComparer Members

        public int Compare(object x, object y)
        {
            LogicalDisplayFolderGroupViewModel x1 = x as LogicalDisplayFolderGroupViewModel;
            LogicalDisplayFolderGroupViewModel y1 = y as LogicalDisplayFolderGroupViewModel;

            if (x1 != null && y1 != null)
            {
                return String.Compare(x1.Name, y1.Name, StringComparison.InvariantCulture);
            }

            IReferenceableViewModel x2 = x as IReferenceableViewModel;
            IReferenceableViewModel y2 = y as IReferenceableViewModel;

            if (x2 != null && y2 != null)
            {
                return String.Compare(x2.Name, y2.Name, StringComparison.InvariantCulture);
            }

            // Reached when the two items are neither both groups nor both referenceable: a
            // non-group x against a group y returns 1, so x sorts after it; a group x returns -1;
            // two non-groups compare equal.
            if (x1 is null)
            {
                if (y1 is null)
                {
                    return 0;
                }
                return 1;
            }
            return -1;
        }

        #endregion
    }
}
