using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Interop;
using System.Windows.Threading;
using App.WindowHosting;
using ProgressDialogs;
using Resources;

namespace App.Windowing
{
    /// <summary>
    /// Runs the progress and result windows each on its own STA thread; all state is static, so
    /// every instance shares the same windows.
    /// </summary>
    public class WindowHost
    {
        #region Variables
        private static int progressMax;  // progress bar (total) maximum value
        private static int progressValue;  // progress bar current value
        // Monitor progress bar
        private static int resultLimit;
        private static int resultCounter;
        private static string subText;  // Subtext
        private static string lastStatus;
        private static SimpleProgressWindow progressWindow;
        private static ProgressWindow resultWindow;
        private static EventWaitHandle progressReady;
        private static EventWaitHandle resultReady;
        private static nint ownerHandle;
        #endregion


        internal WindowHost(nint hWndRevit)
        {
            ownerHandle = hWndRevit;
        }


        // -----------------------------
        // START Public Access Methods
        // -----------------------------
        #region Public acess

        /// <summary>
        /// Description: to create main progress bar
        /// </summary>
        /// <param name="text">subtext</param>
        /// <param name="total">total objects</param>
        public void ShowProgress(string text, int total)
        {
            // Only one window may be open at a time; a second call while either one exists is
            // ignored.
            if (progressWindow != null || resultWindow != null) return;

            progressValue = 0;
            progressMax = total;

            // The handle is disposed once WaitOne returns, which is safe because the thread calls
            // Set only once, before that point.
            using (progressReady = new EventWaitHandle(false, EventResetMode.AutoReset))
            {
                var p = new WindowStartInfo
                {
                    Text = text,
                    Count = total,
                    OwnerHandle = ownerHandle
                };

                // A dedicated STA thread with its own dispatcher keeps the window responsive while
                // the caller's thread is busy.
                var thread = new Thread(catcher =>
                {

                    // Create our context, and install it:
                    SynchronizationContext.SetSynchronizationContext(
                        new DispatcherSynchronizationContext(
                            Dispatcher.CurrentDispatcher));

                    progressWindow = new SimpleProgressWindow(catcher as WindowStartInfo);

                    // Ends this thread's dispatcher loop when the window closes, which lets the
                    // thread exit.
                    progressWindow.Closed += delegate
                    {
                        Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                    };

                    progressWindow.Closed += delegate
                    {
                        progressWindow = null;
                    };

                    // Sets the native owner so the window stays above the host window and is
                    // minimized with it.
                    WindowInteropHelper mainWindow = new WindowInteropHelper(progressWindow)
                    {
                        Owner = (catcher as WindowStartInfo).OwnerHandle
                    };

                    // Show the window (modeless)
                    progressWindow.Show();

                    // When the window is initialized...
                    progressReady.Set();

                    // Initialize the dispatcher:
                    Dispatcher.Run();
                });

                thread.SetApartmentState(ApartmentState.STA);
                // A background thread does not keep the process alive at shutdown.
                thread.IsBackground = true;
                thread.Start(p);

                // Wait for window to be initialized before returning control to the calling function.
                progressReady.WaitOne();
            }
        }


        /// <summary>
        /// Returns true when the user requested cancel.
        /// </summary>
        public bool UpdateProgress(string text, int current, int total)
        {
            // Read once: the window thread nulls the field when the user closes the window.
            var window = progressWindow;
            if (window == null) return false;

            progressMax = total;
            progressValue = current;
            subText = text;

            // Returns bool for cancellation state (bAbort = false/true)
            window.Update(text, progressValue, progressMax);
            return IsProgressCanceled();
        }

        /// <summary>
        /// Description: to Close window
        /// </summary>
        public void CloseProgress()
        {
            if (progressWindow != null)
            {
                // Only hands over the owner handle and forgets the window; closing it is left to
                // SetOwnerHandle.
                progressWindow.SetOwnerHandle(ownerHandle);
                progressWindow = null;
            }
        }


        /* Monitor */
        /// <summary>
        /// Creates progress bar for monitor
        /// </summary>
        /// <param name="text"></param>
        /// <param name="total"></param>
        /// <param name="limit"></param>
        public void ShowResult(string text, int total, int limit)
        {
            if (progressWindow != null || resultWindow != null) return;

            progressValue = 0;
            progressMax = total;
            resultCounter = 0;
            resultLimit = limit;

            using (resultReady = new EventWaitHandle(false, EventResetMode.AutoReset))
            {
                var p = new WindowStartInfo
                {
                    Text = text,
                    Count = total,
                    Limit = limit,
                    OwnerHandle = ownerHandle
                };

                var thread = new Thread(catcher =>
                {
                    // Create our context, and install it:
                    SynchronizationContext.SetSynchronizationContext(
                        new DispatcherSynchronizationContext(
                            Dispatcher.CurrentDispatcher));

                    resultWindow = new ProgressWindow(catcher as WindowStartInfo);

                    resultWindow.Closed += delegate
                    {
                        Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                    };

                    resultWindow.Closed += delegate
                    {
                        resultWindow = null;
                    };

                    WindowInteropHelper mainWindow = new WindowInteropHelper(resultWindow)
                    {
                        Owner = (catcher as WindowStartInfo).OwnerHandle
                    };

                    // Show the window (modeless)
                    resultWindow.Show();

                    // When the window is initialized...
                    resultReady.Set();

                    // Initialize the dispatcher:
                    Dispatcher.Run();
                });

                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start(p);

                // Wait for window to be initialized before returning control to the calling function.
                resultReady.WaitOne();
            }

        }
        /// <summary>
        /// Adds one step to the result counter and redraws using the last stored progress values.
        /// </summary>
        public bool AdvanceResult()
        {
            Debug.WriteLine(StringTable.Lookup115());

            var window = resultWindow;
            if (window == null) return false;
            resultCounter++;

            window.UpdateProgress(subText, resultLimit, resultCounter, progressMax, progressValue);
            return IsResultCanceled();
        }


        /// <summary>
        /// Description: updates the monitor progress bar.
        /// </summary>
        /// <param name="text">subtext</param>
        /// <param name="current">current value</param>
        /// <param name="total">total objects</param>
        /// <param name="updateSubText">also pass the subtext to the window</param>
        public bool UpdateResult(string text, int current, int total, bool updateSubText = true)
        {
            var window = resultWindow;
            if (window == null) return false;

            // Do not update just everytime, improves performance
            if (total < 300 || current % (total / 100) == 0)
            {
                progressMax = total;
                progressValue = current;
                subText = text;

                window.UpdateProgress(subText, resultLimit, resultCounter, progressMax, progressValue);

            }

            // optional status update
            if(updateSubText)
                SetResultSubText(text);

            // Returns bool for cancellation state (bAbort = false/true)
            return IsResultCanceled();
        }


        /// <summary>
        /// Description: to pass a status text to the monitor window.
        /// </summary>
        /// <param name="text"></param>
        public void SetResultSubText(string text)
        {
            // Skips repeated text, but lastStatus is never assigned here, so only a null text is
            // filtered out.
            var window = resultWindow;
            if (window == null || text == lastStatus) return;

            window.SetStatus(text);
        }


        public void RefreshResult()
        {
            var window = resultWindow;
            if (window != null)
            {
                window.ShowCompleted();
            }
        }

        /// <summary>
        /// Description: to Close window
        /// </summary>
        public void CloseResult()
        {
            if (resultWindow != null)
            {
                resultWindow.RequestClose(ownerHandle);
                resultWindow = null;
            }
        }

        #endregion
        // -----------------------------
        // END Public Access Methods
        // -----------------------------


        // ---------------------
        // Private methods
        // ---------------------
        #region Private methods

        private bool IsProgressCanceled()
        {
            // Pumps the calling thread's queue first so pending input is handled before the cancel
            // flag is read.
            DoEvents();

            // A window closed meanwhile (the field is then null) asks for no cancel.
            var window = progressWindow;
            if (window != null && window.CancelRequested)
            {
                window.RefreshCancelLabel();
                return true;
            }
            return false;
        }


        private bool IsResultCanceled()
        {
            DoEvents();

            var window = resultWindow;
            if (window != null && window.ViewModel.IsDone)
            {
                window.ShowToggleLabel();
                return true;
            }
            return false;
        }


        /// <summary>
        /// Runs a nested dispatcher loop until all queued work above Background priority is done,
        /// then returns.
        /// </summary>
        private static void DoEvents()
        {

            // HACK this allows processing to other threads. 
            // Prior to this method when user clicks the button/closes/moves the progress window,
            // executions freeze until process gets completed.
            DispatcherFrame frame = new DispatcherFrame();
            // The Background-priority callback runs last and ends the frame, so PushFrame returns
            // once higher-priority work is processed.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(TerminateFrame), frame);

            Dispatcher.PushFrame(frame);
        }

        private static object TerminateFrame(Object arg)
        {
            ((DispatcherFrame)arg).Continue = false;
            return null;
        }
    }
    #endregion
}
