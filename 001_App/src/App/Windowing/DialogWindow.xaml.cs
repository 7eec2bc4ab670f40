using System.Windows;
using Dialogs;

namespace App.Windowing
{
    /// <summary>
    /// Implements IMessageDialog by showing a standard WPF message box, which blocks until closed
    /// and returns the button the user chose.
    /// </summary>
    public class MessageBoxService : IMessageDialog
    {
        public MessageBoxResult ShowMessage(string text, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(text, caption, button, icon);
        }
    }
}
