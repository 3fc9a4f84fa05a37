/*
 * Keeps back and forward navigation history for a bindable Path value, and exposes Back and
 * Forward commands plus two flags a UI can bind to enable its buttons. Whenever Path changes from
 * a non-null value, the change callback pushes the old value onto the back stack and clears the
 * forward stack, as a browser does. OnBack and OnForward move Path between the two stacks and
 * assign Path themselves. They set a shared reentrancy flag first, so the change callback that
 * assignment fires does not record it as a new navigation.
 */
namespace Ixvatro.Windows.Controls.FileSystemBrowsing
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using Command;

    public class BrowsingManager : DependencyObject
    {
        /// <summary>
        /// Binds two-way by default, so edits made through a bound control flow back here and reach
        /// OnPathChanged, which records the history entry.
        /// </summary>
        public static readonly DependencyProperty PathProperty =
            DependencyProperty.Register("Path", typeof(string), typeof(BrowsingManager),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                              OnPathChanged, null));

        /// <summary>
        /// Stored and bound two-way only; no code in this class reads it.
        /// </summary>
        public static readonly DependencyProperty SearchPatternProperty =
            DependencyProperty.Register("SearchPattern", typeof(string), typeof(BrowsingManager),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, null));

        public static readonly DependencyProperty HasBackPathsProperty =
            DependencyProperty.Register("HasBackPaths", typeof(bool), typeof(BrowsingManager));

        public static readonly DependencyProperty HasForwardPathsProperty =
            DependencyProperty.Register("HasForwardPaths", typeof(bool), typeof(BrowsingManager));

        /// <summary>
        /// True while a history operation runs; OnNavigate checks it so that the Path assignments
        /// made by OnBack or OnForward neither push onto the back stack nor wipe the forward stack.
        /// </summary>
        private bool _isInNavigationAction;
        /// <summary>
        /// The most recently left path sits on top; OnBack pops from here and OnForward pushes the
        /// current path here.
        /// </summary>
        private readonly Stack<string> _backPaths;
        private readonly Stack<string> _forwardPaths;

        public BrowsingManager()
        {
            _backPaths = new Stack<string>();
            _forwardPaths = new Stack<string>();
            Back = new DelegateCommand(OnBack);
            Forward = new DelegateCommand(OnForward);
        }

        public string Path
        {
            get
            {
                return (string)GetValue(PathProperty);
            }
            set
            {
                SetValue(PathProperty, value);
            }
        }

        public string SearchPattern
        {
            get
            {
                return (string)GetValue(SearchPatternProperty);
            }
            set
            {
                SetValue(SearchPatternProperty, value);
            }
        }

        public bool HasBackPaths
        {
            get
            {
                return (bool)GetValue(HasBackPathsProperty);
            }
            private set
            {
                SetValue(HasBackPathsProperty, value);
            }
        }

        public bool HasForwardPaths
        {
            get
            {
                return (bool)GetValue(HasForwardPathsProperty);
            }
            private set
            {
                SetValue(HasForwardPathsProperty, value);
            }
        }

        /// <summary>
        /// The first assignment away from the null default has no old value, so it adds no history
        /// entry.
        /// </summary>
        private static void OnPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var browsingManager = d as BrowsingManager;
            var oldPath = e.OldValue as string;
            if (browsingManager != null && oldPath != null)
            {
                browsingManager.OnNavigate(oldPath);
            }
        }

        /// <summary>
        /// Example: going from "C:\" to "C:\Temp" pushes "C:\", empties the forward stack, sets
        /// HasBackPaths to true and sets HasForwardPaths to false.
        /// </summary>
        private void OnNavigate(string oldPath)
        {
            if (!_isInNavigationAction && oldPath != null)
            {
                _isInNavigationAction = true;

                _backPaths.Push(oldPath);
                _forwardPaths.Clear();

                HasBackPaths = true;
                HasForwardPaths = false;

                _isInNavigationAction = false;
            }
        }

        public ICommand Back { get; private set; }
        /// <summary>
        /// Example: with Path "C:\Temp" and back stack ["C:\"], this pops "C:\", pushes "C:\Temp"
        /// onto the forward stack, sets the flags to false and true, then makes "C:\" the Path.
        /// </summary>
        public void OnBack()
        {
            if (!_isInNavigationAction && _backPaths.Count > 0)
            {
                _isInNavigationAction = true;

                string path = _backPaths.Pop();

                if (Path != null)
                {
                    _forwardPaths.Push(Path);
                }

                // Both flags are updated before Path is assigned, so anything reacting to the Path
                // change already sees the new stack state.
                HasBackPaths = _backPaths.Count > 0;
                HasForwardPaths = _forwardPaths.Count > 0;

                // This assignment fires OnPathChanged, and the flag set above turns that callback
                // into a no-op.
                Path = path;
                _isInNavigationAction = false;
            }
        }

        public ICommand Forward { get; private set; }
        public void OnForward()
        {
            if (!_isInNavigationAction && _forwardPaths.Count > 0)
            {
                 _isInNavigationAction = true;

                // Mirrors OnBack: the current path goes onto the back stack and the top forward
                // entry becomes Path.
                string navigatingTo = _forwardPaths.Pop();

                if (Path != null)
                {
                    _backPaths.Push(Path);
                }

                HasBackPaths = _backPaths.Count > 0;
                HasForwardPaths = _forwardPaths.Count > 0;

                Path = navigatingTo;
                 _isInNavigationAction = false;
            }
        }
    }
}
