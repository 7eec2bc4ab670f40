/*
 * Declares a message-box style dialog contract built on WPF result, button and image types, plus a
 * three-member option enum.
 */
using System.Windows;

namespace Dialogs
{
    public interface IMessageDialog
    {
        MessageBoxResult ShowMessage(string p0, string p1, MessageBoxButton p2, MessageBoxImage p3);
    }

    public enum DialogOption
    {
        First,
        Second,
        Third,

    }
}
