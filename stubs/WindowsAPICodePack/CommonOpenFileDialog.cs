// Plain stand-in for Microsoft.WindowsAPICodePack.Dialogs (the Windows shell folder dialog).
// Only the members the project calls. No shell dialog exists off Windows: ShowDialog shows
// nothing and answers Cancel, as a person closing the dialog would.
using System;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    public class CommonOpenFileDialog : IDisposable
    {
        public string Title { get; set; }
        public bool IsFolderPicker { get; set; }
        public string InitialDirectory { get; set; }
        public bool AddToMostRecentlyUsedList { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public string DefaultDirectory { get; set; }
        public bool EnsureFileExists { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureReadOnly { get; set; }
        public bool EnsureValidNames { get; set; }
        public bool Multiselect { get; set; }
        public bool ShowPlacesList { get; set; }
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog() => CommonFileDialogResult.Cancel;

        public void Dispose()
        {
        }
    }
}
