/*
 * Wraps an async delegate taking a T as a WPF ICommand: Execute casts the parameter to T and
 * awaits the delegate, CanExecute asks the optional predicate, and change notices come from
 * CommandManager.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace League_and_Elo_Tracker.ViewModels
{
    /// <summary>
    /// Simple async command implementation for WPF binding
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool>? _canExecute;

        public RelayCommand(Func<T, Task> execute, Func<T, bool>? canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged
        {
            // Subscribers join CommandManager.RequerySuggested, so WPF re-queries CanExecute on
            // its own input events.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object? parameter)
        {
            // With no predicate, the command is always enabled.
            return _canExecute == null || _canExecute((T)parameter!);
        }

        public async void Execute(object? parameter)
        {
            await _execute((T)parameter!);
        }
    }
}
