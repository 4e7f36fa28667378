using System;
using System.Windows.Input;

namespace SelneTro.Models.Base
{
    /// <summary>
    /// ICommand over a delegate; without a predicate it can always execute.
    /// </summary>
    public class CommandBase : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public CommandBase(Action<object> execute)
            : this(execute, null)
        {
        }

        public CommandBase(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Handlers go to CommandManager.RequerySuggested, so bound controls re-ask CanExecute on
        /// WPF's requery passes; nothing subscribes outside WPF.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute?.Invoke(parameter);
        }
    }
}
