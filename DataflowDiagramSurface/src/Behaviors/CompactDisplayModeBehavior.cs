/*
 * Attached behavior on a DataflowSurface that switches between compact and normal graph display.
 * On each change it first saves the current layout under the old mode. It then swaps in the
 * matching template selector resource and copies its layout constants into the graph view model.
 * Finally it tries to load a layout saved for the new mode, and runs AutoLayout if none is
 * available. The save and load steps are skipped when the surface has no persisted layout manager.
 */
using System.Windows;

namespace DataflowDiagramSurface.Behaviors
{
    public static class CompactDisplayModeBehavior
    {
        #region IsEnabled Attached Property

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        #endregion

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(CompactDisplayModeBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));

        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var listBox = obj as DataflowSurface;
            if (listBox == null)
                return;

            if (!(e.NewValue is bool))
                return;

            if ((bool)e.NewValue)
            {
                if (listBox.PersistedGraphLayoutManager != null)
                {
                    // The old value identifies which mode the layout on screen belongs to. Saving
                    // it before the selector is swapped keeps compact and normal layouts stored
                    // separately.
                    listBox.PersistedGraphLayoutManager.StoreGraphLayout((bool)e.OldValue, listBox.GraphViewModel);
                }

                // FindResource throws if the key cannot be resolved, so both selector resources
                // must be reachable from the surface.
                listBox.GraphTemplateSelector = (GraphTemplateSelector) listBox.FindResource("compactGraphTemplateSelector");
                if (listBox.GraphViewModel != null)
                {
                    // The root layout constants are updated to match the new selector before the
                    // layout is loaded, so whatever layout follows uses the new mode's
                    // measurements.
                    listBox.GraphViewModel.RootLayoutConstants = listBox.GraphTemplateSelector.LayoutConstants;
                }
            }
            else
            {
                if (listBox.PersistedGraphLayoutManager != null)
                {
                    listBox.PersistedGraphLayoutManager.StoreGraphLayout((bool)e.OldValue, listBox.GraphViewModel);
                }

                listBox.GraphTemplateSelector = (GraphTemplateSelector)listBox.FindResource("graphTemplateSelector");
                if (listBox.GraphViewModel != null)
                {
                    listBox.GraphViewModel.RootLayoutConstants = listBox.GraphTemplateSelector.LayoutConstants;
                }
            }

            if (listBox.PersistedGraphLayoutManager != null && listBox.GraphViewModel != null)
            {
                // The new value is passed here, so the layout comes from the store for the mode
                // being entered.
                bool graphLayoutLoaded = listBox.PersistedGraphLayoutManager.LoadGraphLayout((bool) e.NewValue,
                    listBox.GraphViewModel);

                if (!graphLayoutLoaded)
                {
                    // If nothing was saved for this mode, the graph is laid out automatically
                    // rather than keeping positions meant for the other mode.
                    listBox.GraphViewModel.AutoLayout.Execute(null);
                }
            }
        }
    }
}
