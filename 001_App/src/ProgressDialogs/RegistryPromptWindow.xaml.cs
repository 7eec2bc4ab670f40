using System;
using System.Linq;
using System.Windows;
using Licensing;
using Microsoft.Win32;
using Resources;

namespace ProgressDialogs
{
    /// <summary>
    /// Interaction logic for RegistryPromptWindow.xaml
    /// </summary>
    public partial class RegistryPromptWindow : Window
    {
        string regSubKey;
        string settingName;
        public RegistryPromptWindow(string title, string settingName, string message, bool init)
        {
            InitializeComponent();
            this.Title = title;
            messageText.Text = message;
            if (init)
            {
                doNotShowCheckBox.Content = StringTable.Lookup104();
            }
            this.settingName = settingName;
            // The first entry of AddinLicense.SearchPaths is the subkey under HKCU that holds the
            // setting.
            this.regSubKey = AddinLicense.SearchPaths.First();
        }

        private void RegOkButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the key writable so SetValue can store the setting; the key is created under
            // HKCU when it does not exist yet.
            var subKey = Registry.CurrentUser.OpenSubKey(regSubKey, true);
            if (subKey == null)
            {
                subKey = Registry.CurrentUser.CreateSubKey(regSubKey);
            }
            // An unchecked or indeterminate box becomes 0, a checked one 1, stored as a DWORD
            // under settingName; the key is closed after the write.
            var regValue = Convert.ToInt32(doNotShowCheckBox.IsChecked.GetValueOrDefault());
            using (subKey) subKey.SetValue(settingName, regValue, RegistryValueKind.DWord);
            this.Close();
        }
    }
}
