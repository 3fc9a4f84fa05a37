/*
 * Wraps an arbitrary item as one end of a graph edge and raises IndexChanged whenever
 * NotifyIndexChanged is called. Besides the plain event, it registers weak listeners for a given
 * source anchor with IndexChangedEventManager and keeps each one in a list, so a later removal can
 * find and hand back the same listener instance. The sink and source subclasses add no members and
 * differ only by type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Utility.EventListener;
using Ixvatro.Utility.EventManager;

namespace Ixvatro.Utility.Graph
{
    public class GraphEdgeAnchor
    {
        /// <summary>
        /// Each entry is keyed by its source and handler pair, so removal needs the same two
        /// references that were used when adding.
        /// </summary>
        private readonly List<WeakEventListener<GraphEdgeAnchor, EventArgs>> _indexChangedListeners =
            new List<WeakEventListener<GraphEdgeAnchor, EventArgs>>();

        public event EventHandler IndexChanged;

        public object Item { get; set; }

        public void NotifyIndexChanged()
        {
            OnIndexChanged();
        }

        protected void OnIndexChanged()
        {
            // With no subscribers the null-conditional call raises nothing.
            IndexChanged?.Invoke(this, new EventArgs());
        }

        public void AddIndexChangedEventListener(GraphEdgeAnchor source, EventHandler<EventArgs> handler)
        {
            var listener = new WeakEventListener<GraphEdgeAnchor, EventArgs>(source, handler);
            _indexChangedListeners.Add(listener);
            IndexChangedEventManager.AddListener(source, listener);
        }

        public void RemoveIndexChangedEventListener(GraphEdgeAnchor source, EventHandler<EventArgs> handler)
        {
            // LastOrDefault takes the newest match, so a pair added twice needs two remove calls;
            // if nothing matches, neither the list nor the manager is touched.
            var listener =
                _indexChangedListeners.LastOrDefault(
                    l => l.Source == source && l.Handler == handler);

            if (listener != null)
            {
                _indexChangedListeners.Remove(listener);
                IndexChangedEventManager.RemoveListener(source, listener);
            }
        }
    }

    public class GraphEdgeSinkAnchor : GraphEdgeAnchor
    {
    }

    public class GraphEdgeSourceAnchor : GraphEdgeAnchor
    {
    }
}
