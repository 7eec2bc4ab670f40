using System.Threading;
using System.Windows;

namespace App.WindowHosting
{
    // start parameters handed to a window created on its own thread
    public class WindowStartInfo
    {
        /// <summary>
        /// Start values handed to the new window thread as the Thread.Start argument.
        /// </summary>
        internal string Text { get; set; }
        internal int Count { get; set; }
        internal int Limit { get; set; }
        internal string Path { get; set; }
        internal nint OwnerHandle { get; set; }
        internal AutoResetEvent ReadySignal { get; set; }
        internal Window OwnerWindow { get; set; }
    }
}
