/*
 * Delivers the IndexChanged event of GraphEdgeAnchor instances to weakly held listeners through
 * WPF's WeakEventManager. AddListener and RemoveListener resolve the manager with CurrentManager,
 * creating and storing it the first time. The base class calls StartListening when an anchor gets
 * its first listener, which subscribes OnHandler to that anchor, and calls StopListening when the
 * last listener is removed.
 */
using System;
using System.Windows;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Graph;

namespace Ixvatro.Utility.EventManager
{
    public class IndexChangedEventManager : WeakEventManager
    {
        #region Methods

        public static void AddListener(GraphEdgeAnchor source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(GraphEdgeAnchor source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }


        #endregion

        #region Private Methods
        /// <summary>
        /// Arguments are passed on unchanged as plain EventArgs, so listeners receive whatever the
        /// anchor raised.
        /// </summary>
        private void OnHandler(object sender, EventArgs args)
        {
            DeliverEvent(sender, args);
        }

        #region WeakEventManager implementation
        protected override void StartListening(object source)
        {
            // Properly cast the source and attach
            var c = (GraphEdgeAnchor)source;
            // The cast above cannot fail for sources added through AddListener, which only accepts
            // GraphEdgeAnchor.
            c.IndexChanged += OnHandler;
        }

        protected override void StopListening(object source)
        {
            // Properly cast the source and detach
            var c = (GraphEdgeAnchor)source;
            c.IndexChanged -= OnHandler;
        }

        // Gets the manager instance, or creates one if none is found.
        private static IndexChangedEventManager CurrentManager
        {
            get
            {
                var managerType = typeof(IndexChangedEventManager);
                var manager = (IndexChangedEventManager)GetCurrentManager(managerType);
                if (manager == null)
                {
                    manager = new IndexChangedEventManager();
                    SetCurrentManager(managerType, manager);
                }
                return manager;
            }
        }
        #endregion
        #endregion
    }
}
