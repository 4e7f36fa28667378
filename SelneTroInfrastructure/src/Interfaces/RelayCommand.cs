/*
 * Adapts a delegate to WPF's ICommand: Execute passes its parameter to the stored action,
 * CanExecute always returns true, and CanExecuteChanged subscriptions are forwarded to
 * CommandManager.RequerySuggested.
 */
using System;
using System.Windows.Input;

namespace SelneTro.Infrastructure.Interfaces
{
    public class RelayCommand : ICommand
    {
        private Action<Object> _action = null;
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {

            return true;
        }

        public void Execute(object parameter)
        {
            _action(parameter);
        }

        public RelayCommand(Action<object> action)
        {
            _action = action;
        }
    }

}
