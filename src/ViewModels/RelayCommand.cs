/*
 * Adapts an async delegate to WPF's ICommand. Execute awaits the delegate, and CanExecute is true
 * unless a predicate was supplied. CanExecuteChanged forwards to CommandManager.RequerySuggested,
 * so WPF rechecks availability whenever it requeries commands.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;

namespace League_and_Elo_Tracker.ViewModels
{
    public class RelayCommand : ICommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool>? _canExecute;

        public RelayCommand(Func<Task> execute, Func<bool>? canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object? parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public async void Execute(object? parameter)
        {
            await _execute();
        }
    }
}
