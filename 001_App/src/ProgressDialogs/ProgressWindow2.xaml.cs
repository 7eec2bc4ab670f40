/*
 * Shows a progress bar, a status line and a log list, and lets worker code on another thread
 * update them. The update calls store values in fields on the calling thread and queue RefreshUi
 * at Background priority, which copies those values to the controls. Any close sets
 * CancelRequested, and callers poll that flag to learn they should stop.
 */
using App.WpfUtilities;
using Licensing;
using Resources;
using GardaTra.ViewModels;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using GardaTra.DataModels;
using System.Windows.Controls.Primitives;
using System.IO;

namespace ProgressDialogs
{
    /// <summary>
    /// Interaction logic for ProgressWindow2.xaml
    /// </summary>
    public partial class ProgressWindow2 : Window
    {
        private int progressValue = 0;
        /// <summary>
        /// The window starts at 0 of 1000 until the first UpdateProgress sets both values.
        /// </summary>
        private int progressMax = 1000;
        private string statusMessage;
        /// <summary>
        /// The text appears on the cancel button only after RefreshCancelLabel, so set this
        /// property first and then call it.
        /// </summary>
        public string CancelText { get; set; } = StringTable.Lookup012();
        private static Guid PositionGuid = Guid.NewGuid();
        /// <summary>
        /// This window's own add-in context, which saves its position and owns its owner handle.
        /// </summary>
        public AddinLicense host;

        public bool CancelRequested { get; set; }//強制中止

        public ProgressViewModel viewModel;
        public string pendingLogMessage;
        /// <summary>
        /// Gives outside code access to the same cancel button control.
        /// </summary>
        public ToggleButton cancelToggle;
        private string InputfilePath;
        private string logFilePath;


        public ProgressWindow2(AddinLicense commandData, string inputfilePath = null, string logFilePath = null)
        {
            InitializeComponent();

            host = commandData;

            viewModel = new ProgressViewModel(inputfilePath, logFilePath);
            DataContext = viewModel;

            cancelToggle = cancelButton;
            this.InputfilePath = inputfilePath;
            this.logFilePath = logFilePath;
        }

        /// <summary>
        /// Values are absolute; a null status message keeps the previous one, while a null log
        /// message adds no log line. Each log message goes with its own RefreshUi, so a later call
        /// does not overwrite it before it is shown.
        /// </summary>
        public void UpdateProgress(string newProgressMessage, int progressValue, string newLogMessage, int progressMax)
        {
            this.progressMax = progressMax;
            this.progressValue = progressValue;
            if (newProgressMessage != null)
                statusMessage = newProgressMessage;
            // Only the log message is captured in the queued lambda; the bar values and status are
            // read from the fields when it runs, so they show the latest call's values.
            this.Dispatcher.BeginInvoke(new ProgressUpdateAction(() => { pendingLogMessage = newLogMessage; RefreshUi(); }), DispatcherPriority.Background);
        }

        public void UpdateStatus(string newLogMessage)
        {
            // Adds a log line without changing the bar or status; RefreshUi re-applies those from
            // the current fields.
            this.Dispatcher.BeginInvoke(new ProgressUpdateAction(() => { pendingLogMessage = newLogMessage; RefreshUi(); }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Touches controls, so it must run on the window's UI thread; the public update methods
        /// queue it there.
        /// </summary>
        public void RefreshUi()
        {
            progressBar.Maximum = progressMax;
            progressBar.Value = progressValue;
            statusLabel.Text = statusMessage;
            if (pendingLogMessage != null)
                viewModel.LogCollection.Add(new LogEntry() { Message = pendingLogMessage });
            // Cleared so that a later RefreshUi without a new message adds nothing.
            pendingLogMessage = null;
        }

        public void RefreshCancelLabel()
        {
            this.Dispatcher.BeginInvoke(new ProgressUpdateAction(ApplyCancelLabel), DispatcherPriority.Background);
        }

        public void ApplyCancelLabel()
        {
            cancelButton.Content = CancelText;
        }

        public void HideCancelButton()
        {
            this.Dispatcher.BeginInvoke(new ProgressUpdateAction(CollapseCancelButton), DispatcherPriority.Background);
        }

        public void BeginClose()
        {
            // Has the same effect as RequestClose: both queue a Close on the UI thread at
            // Background priority.
            this.Dispatcher.BeginInvoke(new ProgressUpdateAction(CloseFromDispatcher), DispatcherPriority.Background);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Set on every close, so a worker polling CancelRequested stops even when the window
            // was closed normally.
            CancelRequested = true;
            host.SaveWindowToken(this, PositionGuid);
            try
            {
                // Errors from closing the owner handle are ignored, so the close goes on.
                WindowCloser.CloseWindow(host.OwnerHandle);
            }
            catch (Exception)
            {

            }
        }

        public void RequestClose()
        {
            this.Dispatcher.BeginInvoke(new ProgressUpdateAction(CloseOnUiThread), DispatcherPriority.Background);
        }

        public void CloseOnUiThread()
        {
            Close();
        }

        private void CompleteOpenFolderButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens only a directory that exists; a null or missing path does nothing.
            if (Directory.Exists(InputfilePath))
                FolderLauncher.OpenLocation(InputfilePath);
        }

        private void ViewLogFileButton_Click(object sender, RoutedEventArgs e)
        {
            if (logFilePath == null)
            {
                MessageBox.Show(StringTable.Lookup107());
            }
            else Process.Start(StringTable.Lookup108(), "\"" + logFilePath + "\"");
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            // Restores the position saved under PositionGuid when an earlier instance closed in
            // this process.
            host.RestoreWindowToken(this, PositionGuid);
        }

        private void CollapseCancelButton()
        {
            cancelButton.Visibility = Visibility.Collapsed;
        }

        private void CloseFromDispatcher()
        {
            Close();
        }

        private delegate void ProgressUpdateAction();
    }
}
