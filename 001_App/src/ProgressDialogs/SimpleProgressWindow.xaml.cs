/*
 * Shows a titled progress bar with a status line and a cancel button. It can be updated from any
 * thread: each call queues a Background dispatcher pass that copies the stored fields onto the
 * controls.
 */
using App.Core;
using App.WindowHosting;
using App.WpfUtilities;
using Resources;
using System;
using System.Windows;
using System.Windows.Threading;

namespace ProgressDialogs
{
    /// <summary>
    /// Interaction logic for SimpleProgressWindow.xaml
    /// </summary>
    public partial class SimpleProgressWindow : Window
    {
        private int progressMax = 100;
        private int progressValue = 0;
        private string progressMessage;
        private string cancelText = StringTable.Lookup012();
        private IntPtr ownerHandle = default;

        public bool CancelRequested { get; set; }

        public LogRunViewModel ViewModel { get; set; }

        public SimpleProgressWindow(WindowStartInfo startInfo)
        {
            InitializeComponent();
            this.Title = startInfo.Text;
            ViewModel = new LogRunViewModel();
            this.DataContext = ViewModel;
        }

        public void Update(string message, int value, int maximum)
        {
            progressMax = maximum;
            progressValue = value;
            // A null message falls back to a string-table default; if several calls come before
            // the queued pass runs, only the last values are shown.
            progressMessage = message ?? StringTable.Lookup106();
            this.Dispatcher.BeginInvoke(new UiCallback(ApplyUpdate), DispatcherPriority.Background);
        }

        public void RefreshCancelLabel()
        {
            this.Dispatcher.BeginInvoke(new UiCallback(ApplyCancelLabel), DispatcherPriority.Background);
        }

        public void SetOwnerHandle(IntPtr handle)
        {
            ownerHandle = handle;
            // Besides storing the handle, this queues CancelAndClose, so calling it sets
            // CancelRequested, closes the owner window and then closes this one.
            this.Dispatcher.BeginInvoke(new UiCallback(CancelAndClose), DispatcherPriority.Background);
        }

        private void ApplyUpdate()
        {
            progressBar.Maximum = progressMax;
            progressBar.Value = progressValue;
            statusText.Text = progressMessage;
        }

        private void ApplyCancelLabel()
        {
            // cancelText is fixed at construction from the string table, so this re-applies the
            // same text each time.
            cancelButton.Content = cancelText;
        }

        private void CancelAndClose()
        {
            CancelRequested = true;
            try
            {
                // Exceptions here are ignored so that this window's own Close below still runs.
                WindowCloser.CloseWindow(ownerHandle);
            }
            catch (Exception)
            {

            }
            Close();
        }

        private delegate void UiCallback();
    }
}
