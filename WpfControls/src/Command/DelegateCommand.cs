/*
 * Wraps delegates as WPF ICommand objects so bindings can run methods: the plain class takes
 * parameterless delegates, and the generic class casts the command parameter to T before passing
 * it on. Neither class keeps its own listener list. CanExecuteChanged subscriptions go straight to
 * CommandManager.RequerySuggested, so WPF re-queries CanExecute whenever the command manager
 * suggests it. Without a can-execute delegate the command is always enabled.
 */
using System;
using System.Windows.Input;

namespace Ixvatro.Windows.Controls.Command
{
    /// <summary>
    /// A command that runs a delegate, optionally guarded by a can-execute delegate.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        /// <summary>
        /// Optional; when null, CanExecute returns true.
        /// </summary>
        private readonly Func<bool> _canExecute;

        public DelegateCommand(Action execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            // Rejected at construction so that Execute can call the delegate without a null check.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Raised when the command manager asks the commands to re-query their state.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // A change seen only by _canExecute raises nothing by itself; bound controls update on
            // the next RequerySuggested, which CommandManager.InvalidateRequerySuggested can
            // force.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }

    /// <summary>
    /// A command that runs a delegate with its parameter cast to <typeparamref name="T"/>.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // The parameter is cast, not converted, so a parameter of another type throws
            // InvalidCastException here and in Execute.
            return _canExecute == null || _canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }
}
