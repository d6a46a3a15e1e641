using System;
using System.Windows.Input;

namespace galreRia.Revit.Commands
{
    /// <summary>
    /// Runs the execute delegate; with no canExecute delegate the command is always executable.
    /// CanExecuteChanged follows CommandManager.RequerySuggested, so bound buttons re-check it.
    /// </summary>
    public class BaseCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public BaseCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);
    }
}
