/*
 * Provides a progress window's view model and the command behind its abort button.
 * ProgressViewModel holds the log entries, and the optional paths passed to its constructor decide
 * whether the output folder and log file buttons show. AbortCommand defaults to
 * AlwaysEnabledCommand, which acts on the static AddinLicense.ActiveProgress rather than on the
 * view model. A press changes that window's button caption and sets its CancelRequested flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using App.Core;
using Licensing;
using Resources;
using GardaTra.DataModels;


namespace GardaTra.ViewModels
{
    public class ProgressViewModel : ObservableBase
    {
        // fields for bindable properties
        private ObservableCollection<LogEntry> _logCollection;

        public ObservableCollection<LogEntry> LogCollection
        {
            get { return _logCollection;}
            set
            {
                if (value != _logCollection)
                {
                    _logCollection = value;
                    OnPropertyChanged();
                }
            }
        }


        // field for the command
        private ICommand mUpdater;

        public ICommand AbortCommand
        {
            get
            {
                // Created on first read; a command assigned before then is kept instead.
                if (mUpdater == null)
                    mUpdater = new AlwaysEnabledCommand();

                return mUpdater;
            }

            set
            {
                mUpdater = value;
            }
        }

        // fields for the controls
        public Visibility OutputFolderButtonVisibility { get; set; }
        public Visibility ViewLogFileButtonVisibility { get; set; }

        // constructor
        public ProgressViewModel(string outputFolderPath = null, string logFilePath = null)
        {
            // object initialization
            LogCollection = new ObservableCollection<LogEntry>();

            // set display for accessory buttons
            OutputFolderButtonVisibility = outputFolderPath != null ? Visibility.Visible : Visibility.Collapsed;
            // A null path collapses its button; any other value, even an empty string, shows it.
            ViewLogFileButtonVisibility = logFilePath != null ? Visibility.Visible : Visibility.Collapsed;
        }

    }
}

namespace App.Core
{
    internal class AlwaysEnabledCommand : ICommand
    {

        #region CanExecute
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged
        {
            // Hooking RequerySuggested lets WPF requery this command along with its other
            // commands, although CanExecute returns true every time.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
        #endregion CanExecute

        public void Execute(object parameter)
        {
            string btnContent = AddinLicense.ActiveProgress.cancelToggle.Content.ToString();
            // If the caption already equals CancelText, the press does nothing, so repeated clicks
            // change no state.
            if (btnContent == AddinLicense.ActiveProgress.CancelText)
                return;

            AddinLicense.ActiveProgress.cancelToggle.Content = StringTable.Lookup113();
            // The command only sets this flag; stopping the work is left to whoever reads it.
            AddinLicense.ActiveProgress.CancelRequested = true;
        }
    }
}
