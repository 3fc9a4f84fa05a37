using System;
using System.Windows;
using System.Windows.Media;

namespace Ixvatro.Windows.Controls.BackgroundVisuals
{
    /// <summary>
    /// VisualTargetPresentationSource is a custom PresentationSource class 
    ///	that represents the source of visual available through a VisualTarget property.
    /// </summary>
    public class VisualTargetPresentationSource : PresentationSource, IDisposable
    {
        /// <summary>
        /// The VisualTarget connects this source to the HostVisual; it is set to null on disposal
        /// and never recreated.
        /// </summary>
        private VisualTarget _visualTarget;
        private bool _disposed;
        /// <summary>
        /// VisualTargetPresentationSource contructor.
        /// </summary>
        /// <param name="hostVisual">Host visual container used for rendering.</param>
        public VisualTargetPresentationSource(HostVisual hostVisual)
        {
            // VisualTarget is a DispatcherObject, so the thread that runs this constructor owns
            // it; set RootVisual from that same thread.
            _visualTarget = new VisualTarget(hostVisual);
            // ISSUE: This PresentationSource must be added to the 
            //        presentation source collection so that it can
            //        support interactive scenarios. For example it
            //        supports mouse position/hittesting.
            AddSource();
        }

        /// <summary>
        /// Gets the size of the root visual.
        /// </summary>
        public Size DesiredSize { get; private set; }

        /// <summary>
        /// Root visual that is the pseudo interface element visual.
        /// </summary>
        public override Visual RootVisual
        {
            get
            {
                return _visualTarget.RootVisual;
            }
            set
            {
                // The old root is captured before it is overwritten, because RootChanged needs
                // both the old and the new root.
                Visual oldRoot = _visualTarget.RootVisual;

                // Set the root visual of the VisualTarget.  This visual will
                // now be used to visually compose the scene.
                _visualTarget.RootVisual = value;

                // Tell the PresentationSource that the root visual has
                // changed.  This kicks off a bunch of stuff like the
                // Loaded event.
                RootChanged(oldRoot, value);

                // Kickoff layout...
                if (value is UIElement rootElement)
                {
                    // Layout...
                    rootElement.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    // Measuring with infinite space and arranging at the result gives the root its
                    // natural size, e.g. a root that measures 120x40 is arranged at (0,0,120,40).
                    rootElement.Arrange(new Rect(rootElement.DesiredSize));

                    DesiredSize = rootElement.DesiredSize;
                }
                else
                {
                    // A null or non-UIElement root gets no layout, so DesiredSize reports zero.
                    DesiredSize = new Size(0.0, 0.0);
                }
            }
        }

        /// <summary>
        ///     Returns the composition target of this source.
        /// </summary>
        protected override CompositionTarget GetCompositionTargetCore()
        {
            return _visualTarget;
        }

        /// <summary>
        /// Set once by Dispose and never reset.
        /// </summary>
        public override bool IsDisposed
        {
            get
            {
                return _disposed;
            }
        }

        ///<summary>
        /// Releases the resources held by this object.
        ///</summary>
        ///<remarks>
        /// Must call RemoveSource() to prevent leaking and 
        /// stale pointers in the static collection.  
        ///</remarks>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Remove this PresentationSource from the 
                    // presentation source collection that can
                    // support interactive scenarios. For example it
                    // supports mouse position/hittesting.
                    RemoveSource();

                    // Release the allocated resources.
                    if (_visualTarget != null)
                    {
                        _visualTarget.Dispose();
                    }
                }

                // The field is cleared on both paths, so after disposal RootVisual must not be
                // read.
                _visualTarget = null;

                _disposed = true;
            }
        }

        ///<summary>
        /// Implement IDisposable.
        /// Do not make this method virtual.
        /// A derived class should not be able to override this method.
        ///</summary>
        public void Dispose()
        {
            Dispose(true);
            // No finalizer is declared here; suppressing it matters only for a derived class that
            // adds one.
            GC.SuppressFinalize(this);
        }
    }
}
