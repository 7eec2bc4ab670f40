/*
 * Holds a replaceable collection of log entries for binding, and raises a property-change
 * notification only when a different collection instance is assigned.
 */
using Resources;
using GardaTra.DataModels;
using System.Collections.ObjectModel;

namespace App.Core
{
    public class LogCollectionViewModel : ObservableBase
    {
        private ObservableCollection<LogEntry> _entries;

        public ObservableCollection<LogEntry> Entries { get => _entries; set { if (value != _entries) { _entries = value; OnPropertyChanged(StringTable.Lookup284()); } } }
    }
}
