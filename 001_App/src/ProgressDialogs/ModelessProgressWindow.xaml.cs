/*
 * Shows a progress window with a status line, a log list and a cancel button on its own STA thread
 * with its own dispatcher loop, so the window stays responsive while a worker on another thread
 * reports progress. CreateAndShow blocks until that thread has built the window. The update
 * methods then store values in shared fields under updateLock and queue a UI-thread pass that
 * copies them to the controls. Each update returns CurrentPhase, which the cancel button sets to
 * LayoutKind.Fifth, so the worker learns of a stop request from the return value.
 */
using App.WpfUtilities;
using Codes;
using Licensing;
using Resources;
using GardaTra.ViewModels;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using GardaTra.DataModels;
using System.Windows.Interop;
using System.IO;


namespace ProgressDialogs
{
    /// <summary>
    /// Interaction logic for ModelessProgressWindow.xaml
    /// </summary>
    public partial class ModelessProgressWindow : Window
    {

        /// <summary>
        /// Created once per process, so every instance of this window saves and restores its
        /// position under the same key.
        /// </summary>
        private static Guid PositionGuid = Guid.NewGuid();
        private double _progressValue;
        private double _progressMax;
        private string _progressMessage;
        private string _logMessage;
        /// <summary>
        /// This window's own add-in context, which saves its position and owns its owner handle.
        /// </summary>
        public AddinLicense host;

        /// <summary>
        /// Set to LayoutKind.First at construction, in RequestClose and in MarkFinished, and to
        /// LayoutKind.Fifth by the cancel button; it is written on the UI thread and read by
        /// callers of the update methods.
        /// </summary>
        public LayoutKind CurrentPhase { get; private set; }

        public ModelessProgressWindow(AddinLicense commandData, string title, double progressMax, string progressMessage, string outputFolderPath = null, string logFilePath = null)
        {
            InitializeComponent();
            host = commandData;
            this.Title = title ?? StringTable.Lookup106();
            _progressMessage = progressMessage;
            _progressMax = progressMax;
            progressBar.Maximum = _progressMax;
            progressBar.Value = 0;
            CurrentPhase = LayoutKind.First;
            viewModel = new ModelessProgressViewModel(outputFolderPath, logFilePath);
            this.DataContext = viewModel;
            this.outputFolderPath = outputFolderPath;
            this.logFilePath = logFilePath;
        }

        public void RequestClose()
        {
            // Queued because the window lives on its own thread; the close runs there at
            // Background priority, after Background updates that were queued earlier.
            this.Dispatcher.BeginInvoke(new UiAction(UpdateProgress1), DispatcherPriority.Background);
        }

        

        public void MarkFinished()
        {
            // Fills the bar to its maximum and hides the cancel button, but leaves the window open
            // for the log and buttons.
            this.Dispatcher.BeginInvoke(new UiAction(UpdateProgress2), DispatcherPriority.Background);
        }

        private static Task<ModelessProgressWindow> ShowModelessProgressFormAsync(AddinLicense commandData, string title, int progressMax, string progressMessage, IntPtr parent = default, string outputFolderPath = null, string logFilePath = null)
        {
            var tcs = new TaskCompletionSource<ModelessProgressWindow>();
            // The window must be created, shown and pumped on one thread, so its whole lifetime
            // runs inside this thread's Dispatcher.Run.
            var thread = new Thread(() =>
            {
                var form = new ModelessProgressWindow(commandData, title, progressMax, progressMessage, outputFolderPath, logFilePath);
                if (parent != IntPtr.Zero)
                {
                    System.Windows.Interop.WindowInteropHelper wih = new System.Windows.Interop.WindowInteropHelper(form);
                    wih.Owner = parent;
                }

                // When the window is closed, shut down the dispatcher
                form.Closed += (s, e) => System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);

                // The result is set before Show, so CreateAndShow can return before the window
                // appears; calls queued on its dispatcher wait for the loop started below.
                tcs.SetResult(form);
                form.Show();
                System.Windows.Threading.Dispatcher.Run();
            });

            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            return tcs.Task;
        }

        public static ModelessProgressWindow CreateAndShow(AddinLicense commandData, string title, int progressMax, string progressMessage, IntPtr parent = default, string outputFolderPath = null, string logFilePath = null)
        {
            // Blocks only until the new thread has built the window; it does not wait for the
            // window to close.
            return ShowModelessProgressFormAsync(commandData, title, progressMax, progressMessage, parent, outputFolderPath, logFilePath).GetAwaiter().GetResult();
        }

        public LayoutKind UpdateProgress(string progressMessage = null)
        {
            // A value of -1 advances the bar by one step, for example from 3 to 4, and keeps the
            // maximum.
            UpdateProgressOnUiThread(-1, -1, progressMessage, null);
            return CurrentPhase;
        }
        public LayoutKind UpdateProgress(double progressValue, double progressMax, string progressMessage = null)
        {
            UpdateProgressOnUiThread(progressValue, progressMax, progressMessage, null);
            return CurrentPhase;
        }

        public LayoutKind UpdateProgress(int progressValue, string progressMessage, string logMessage)
        {
            // Reads _progressValue under updateLock, so concurrent steps each add to the latest
            // value.
            lock (updateLock)
            {
                // The step is relative: at 10, a step of 5 gives 15 and a step of -20 gives Max(0,
                // -10) = 0, so the -1 sentinel is never passed; the nested lock below re-enters on
                // the same thread.
                var logValue = Math.Max(0, _progressValue + progressValue);
                UpdateProgressOnUiThread(logValue, -1, progressMessage, logMessage);
            }
            return CurrentPhase;
        }

        private void UpdateProgress1()
        {
            Close();
            CurrentPhase = LayoutKind.First;
        }

        private void UpdateProgress2()
        {
            progressBar.Value = _progressMax;
            CurrentPhase = LayoutKind.First;
            cancelButton.Visibility = Visibility.Collapsed;
        }

        private readonly object updateLock = new object();

        /// <summary>
        /// A value or maximum of -1 means "keep as is": -1 for the value advances it by one and -1
        /// for the maximum keeps the old maximum. The lock guards the shared fields against
        /// concurrent callers and the UI thread, which takes and clears the messages under it.
        /// </summary>
        private void UpdateProgressOnUiThread(double progressValue, double progressMax = -1, string progressMessage = null, string logMessage = null)
        {
            lock (updateLock)
            {
                if (progressValue == -1) progressValue = _progressValue + 1;
                if (progressMax == -1) progressMax = _progressMax;

                _progressValue = progressValue;
                _progressMax = progressMax;

                if (progressMessage != null)
                    _progressMessage = progressMessage;
                // The log line defaults to the progress message, so a status change also lands in
                // the log unless a separate log message is given.
                if (logMessage != null)
                    _logMessage = logMessage;
                else if (progressMessage != null)
                    _logMessage = progressMessage;
            }

            // Updates coalesce: several calls made before this queued pass runs leave only the
            // latest values and messages for it to show.
            this.Dispatcher.BeginInvoke(new UiAction(UpdateProgressOnUiThread), DispatcherPriority.Background);

            // Pumps the calling thread's own dispatcher, not the window's, until the Background
            // callback ends the frame.
            ProcessUiUpdates();
        }

        private void ProcessUiUpdates()
        {
            var dFrame = new DispatcherFrame();
            // Low-priority background operation to finish layout and then exit
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(exitFrameOperation), dFrame);
            Dispatcher.PushFrame(dFrame);
        }

        private object exitFrameOperation(object obj)
        {
            ((DispatcherFrame)obj).Continue = false;
            return null;
        }

        private void UpdateProgressOnUiThread()
        {
            lock (updateLock)
            {
                progressBar.Value = _progressValue;
                progressBar.Maximum = _progressMax;

                if (_progressMessage != null)
                {
                    statusText.Text = _progressMessage;
                    // Cleared after display, so later passes without a new message leave the text
                    // as it is.
                    _progressMessage = null;
                }

                // Only consecutive repeats are dropped: logging "Copying" twice in a row adds one
                // entry, while "Copying", "Done", "Copying" adds three.
                if (_logMessage != null && _logMessage != this.lastLogMessage)
                {
                    var logEntry = new LogEntry { Message = _logMessage };
                    this.viewModel.LogCollection.Add(logEntry);

                    this.lastLogMessage = _logMessage; // Update the last log message

                    _logMessage = null;
                }

                // Cancel is disabled only on an exact match, for example 100 of 100.
                if(_progressValue == _progressMax)
                    cancelButton.IsEnabled = false;
            }
        }

        private void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            // btnStop relabels and disables the button and sets LayoutKind.Fifth, which the worker
            // sees as the return value of its next UpdateProgress call.
            this.Dispatcher.BeginInvoke(new Action(btnStop), DispatcherPriority.Background);
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            host.SaveWindowToken(this, PositionGuid);
            try
            {
                // Any exception from closing the owner handle is ignored, so this window's close
                // goes on.
                WindowCloser.CloseWindow(host.OwnerHandle);
            }
            catch (Exception)
            {

            }
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            host.RestoreWindowToken(this, PositionGuid);
        }
        
        private void OpenFolderButton_Click(object sender, RoutedEventArgs e)
        {
            if (Directory.Exists(outputFolderPath))
                FolderLauncher.OpenLocation(outputFolderPath);
        }

        private void ViewLogButton_Click(object sender, RoutedEventArgs e)
        {
            // When a path is given, it is wrapped in quotes so a path containing spaces stays a
            // single argument.
            if (logFilePath == null)
            {
                MessageBox.Show(StringTable.Lookup107());
            }
            else Process.Start(StringTable.Lookup108(), "\"" + logFilePath + "\"");
        }

        public ModelessProgressViewModel viewModel;
        public string lastLogMessage;
        private string outputFolderPath;
        private string logFilePath;

        private void btnStop()
        {
            cancelButton.Content = StringTable.Lookup110();
            cancelButton.IsEnabled = false;
            CurrentPhase = LayoutKind.Fifth;
        }

        private delegate void UiAction();
    }
}
