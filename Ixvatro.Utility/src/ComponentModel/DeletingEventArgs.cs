/*
 * Event data for a deleting event; it adds no members to EventArgs.
 */
using System;
namespace Ixvatro.Utility.ComponentModel
{
    public class DeletingEventArgs : EventArgs
    {
        public DeletingEventArgs()
        {
        }
    }
}
