/*
 * Supplies binding data for the modeless progress window: a log collection that starts empty, and
 * visibility flags for the output-folder and view-log buttons, fixed at construction by whether
 * each path was given.
 */
using App.Core;
using Resources;
using GardaTra.DataModels;
using System.Collections.ObjectModel;
using System.Windows;

namespace GardaTra.ViewModels
{

    public class ModelessProgressViewModel : ObservableBase
    {
        private ObservableCollection<LogEntry> _logCollection;

        public ObservableCollection<LogEntry> LogCollection { get => _logCollection; set { if(value != _logCollection) { _logCollection = value; OnPropertyChanged(StringTable.Lookup283()); } } }
        public Visibility OutputFolderButtonVisibility { get; set; }
        public Visibility ViewLogFileButtonVisibility { get; set; }

        public ModelessProgressViewModel(string outputFolderPath = null, string logFilePath = null)
        {
            this.LogCollection = new ObservableCollection<LogEntry>();
            // A null path collapses the button so it takes no layout space; any non-null string,
            // even an empty one, shows it.
            this.OutputFolderButtonVisibility = outputFolderPath != null ? Visibility.Visible : Visibility.Collapsed;
            this.ViewLogFileButtonVisibility = logFilePath != null ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
