using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace App.Core
{
    /// <summary>
    /// Command that always runs the given action.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;

        public DelegateCommand(Action execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute();
    }

    /// <summary>
    /// Collection of log entries that notifies bound lists of every Add.
    /// </summary>
    public class ObservableBuffer<T> : ObservableCollection<T>
    {
    }
}
