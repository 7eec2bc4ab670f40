/*
 * Wraps one modeless progress window for a run tied to a license object. Open shows the window and
 * sets the license's display mode. The GetStatus overloads forward progress to the window and
 * return its reply, and Finish or Release ends the run. When any reply is LayoutKind.Fifth, the
 * session latches as canceled and keeps returning Fifth without calling the window, until
 * ResetState clears the latch.
 */
using App.WpfUtilities;
using Codes;
using Licensing;
using ProgressDialogs;

namespace App.Windowing
{
    public class DialogSession
    {
        private ModelessProgressWindow progressWindow;
        private AddinLicense currentLicense;
        private nint ownerHandle;
        private bool canceled = false;

        internal DialogSession(nint handle)
        {
            ownerHandle = handle;
        }

        public void Open(AddinLicense license, string title, int total, string text = "", string outputFolderPath = null, string logFilePath = null)
        {
            progressWindow = ModelessProgressWindow.CreateAndShow(license, title, total, text, ownerHandle, outputFolderPath, logFilePath);
            currentLicense = license;
            currentLicense.DisplayMode = ViewMode.Third;
        }

        public LayoutKind GetStatus(string message = null)
        {
            // Before Open, or after Release, the result is LayoutKind.First and the window is not
            // touched.
            if (progressWindow == null) return LayoutKind.First;
            if (canceled) return LayoutKind.Fifth;

            var r = progressWindow.UpdateProgress(message);
            // A single Fifth reply is enough to latch; later calls return early at the check
            // above.
            canceled = r == LayoutKind.Fifth;
            return r;
        }

        public LayoutKind GetStatus(double current, double total, string message = null)
        {
            if (progressWindow == null) return LayoutKind.First;
            if (canceled) return LayoutKind.Fifth;

            var r = progressWindow.UpdateProgress(current, total, message);
            canceled = r == LayoutKind.Fifth;
            return r;
        }

        public LayoutKind GetStatus(int value, string text, string subText)
        {
            if (progressWindow == null) return LayoutKind.First;
            if (canceled) return LayoutKind.Fifth;

            var r = progressWindow.UpdateProgress(value, text, subText);
            canceled = r == LayoutKind.Fifth;
            return r;
        }

        public void Finish()
        {
            // Finish keeps the window reference, so a later Release can still ask the window to
            // close.
            if (progressWindow != null) progressWindow.MarkFinished();
            ResetState();
        }

        public void Release()
        {
            if (progressWindow != null)
            {
                progressWindow.RequestClose();
                progressWindow = null;
            }
            ResetState();
        }

        /// <summary>
        /// True only while a cancel is latched; Finish and Release both clear the latch, so it
        /// reads false after either one.
        /// </summary>
        public bool HasFinished()
        {
            return canceled;
        }

        private void ResetState()
        {
            // The display mode records the outcome: Second after a canceled run, First otherwise.
            // ResultViewModel chooses its text and image by whether the mode is First.
            if (currentLicense != null)
            {
                if (canceled) currentLicense.DisplayMode = ViewMode.Second;
                else currentLicense.DisplayMode = ViewMode.First;
            }
            canceled = false;
        }
    }
}
