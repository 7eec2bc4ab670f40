using System.Windows;
using App.Windowing;

namespace Licensing
{
    /// <summary>
    /// Message boxes of the licence context, shown through MessageBoxService.
    /// </summary>
    public class LicenseStore
    {
        public LicenseStore(AddinLicense license)
        {
        }

        public void ShowMessageBox(string title, string message, MessageBoxImage icon)
        {
            new MessageBoxService().ShowMessage(message, title, MessageBoxButton.OK, icon);
        }
    }

    /// <summary>
    /// Registers the pack URI scheme before a window loads its resources by pack URI; a host that
    /// is not a WPF application has not always done so.
    /// </summary>
    public class WpfStartup
    {
        public void Initialize()
        {
            _ = System.IO.Packaging.PackUriHelper.UriSchemePack;
        }
    }
}
