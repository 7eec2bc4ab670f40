using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace App.Core
{
    /// <summary>
    /// Command that runs the given action; without a predicate it can always run.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public DelegateCommand(Action execute) : this(o => execute(), null)
        {
        }

        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter);

        public void Execute(object parameter) => execute(parameter);
    }

    /// <summary>
    /// Collection of log entries that notifies bound lists of every Add.
    /// </summary>
    public class ObservableBuffer<T> : ObservableCollection<T>
    {
    }
}
