/*
 * Keeps the bindable state of a log view: a status text, a buffer of log entries and a command
 * that marks the run as done. StartLogging can be called from any thread and queues each add on
 * the scheduler captured in the constructor. The command runs Cancel, which swaps the status text
 * and sets IsDone for callers to read.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using App.WpfUtilities;
using Resources;
using GardaTra.DataModels;

namespace App.Core
{
    public class LogRunViewModel : ObservableBase
    {
        // fields for bindable properties
        private ICommand _runCommand;
        private string _statusText;
        private ObservableBuffer<LogEntry> _logs;
        private readonly TaskScheduler uiScheduler;

        public ICommand RunCommand
        {
            get => _runCommand;
            set
            {
                _runCommand = value;
                OnPropertyChanged();
            }
        }

        public string StatusText
        {
            get => _statusText;
            set
            {
                _statusText = value;
                OnPropertyChanged();
            }
        }

        public ObservableBuffer<LogEntry> Logs
        {
            get => _logs;
            set
            {
                if (value != _logs)
                    _logs = value;
            }
        }

        /// <summary>
        /// Only Cancel sets this, and nothing here clears it, so once the command has run the view
        /// model stays done.
        /// </summary>
        public bool IsDone { get; set; } = false;

        // constructor
        public LogRunViewModel()
        {
            // The scheduler of the creating (UI) thread, which StartLogging posts to from any thread.
            uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            StatusText = StringTable.Lookup286();
            RunCommand = new DelegateCommand(new Action(Cancel));
            Logs = new ObservableBuffer<LogEntry>();
        }

        // adds the message to the log on the thread that created this view model
        public void StartLogging(string message)
        {
            // StartNew returns at once and the add runs later on the captured scheduler, so the
            // caller never waits for the entry to appear.
            Task.Factory.StartNew(
                () => Logs.Add(new LogEntry { Message = message }),
                CancellationToken.None,
                TaskCreationOptions.None,
                uiScheduler);
        }

        private void Cancel()
        {
            StatusText = StringTable.Lookup287();
            IsDone = true;
        }
    }
}
