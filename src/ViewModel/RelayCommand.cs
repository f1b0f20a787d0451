/*
 * Wraps delegates as a WPF ICommand: Execute calls the action, CanExecute calls the optional
 * predicate and is true without one, and CanExecuteChanged subscribes to
 * CommandManager.RequerySuggested so WPF re-queries on input changes.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace DorsaLor.ViewModel
{
   public class RelayCommand:ICommand
    {
        readonly Action<object> _action;
        readonly Predicate<object> _predicate;
        public RelayCommand(Action<object> execute) : this(execute, null) { }
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // Rejecting null here means Execute never calls a null delegate.
            if (execute == null) throw new ArgumentNullException("execute");
            _action = execute;
            _predicate = canExecute;
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter) { return _predicate == null || _predicate(parameter); }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter) { _action(parameter); }

    }
}
