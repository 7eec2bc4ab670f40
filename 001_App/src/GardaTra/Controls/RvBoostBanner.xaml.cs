/*
 * A banner control showing MainText with four clickable images. The About image opens an
 * AboutWindow for the AddinLicense in RvbUtils, owned by MainWindow. Each of the other three
 * images passes one string property of RvbUtils to Process.Start through OpenLocation. RvbUtils
 * defaults to null, so the image handlers need it set before a click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using App.Security;
using App.WpfUtilities;
using Licensing;
using ProgressDialogs;

namespace GardaTra.Controls {
    /// <summary>
    /// Interaction logic for RvBoostBanner.xaml
    /// </summary>
    public partial class RvBoostBanner : UserControl {
        /// <summary>
        /// InitializeComponent creates the named TextBlocks from XAML, so it has to run before
        /// their fonts are set.
        /// </summary>
        public RvBoostBanner() {
            this.InitializeComponent();
            // Both text blocks get the same font family from UiHelpers, replacing whatever the
            // XAML set.
            FontFamily RvLegacyUiLightStd = UiHelpers.GetFontFamily();
            TextBlock1.FontFamily = RvLegacyUiLightStd;
            TextBlock2.FontFamily = RvLegacyUiLightStd;
        }

        public static readonly DependencyProperty MainTextProperty =
            DependencyProperty.Register("MainText", typeof(string), typeof(RvBoostBanner), new PropertyMetadata(default(string)));

        public string MainText {
            get { return (string)GetValue(MainTextProperty); }
            set { SetValue(MainTextProperty, value); }
        }

        public static readonly DependencyProperty MainWindowProperty =
            DependencyProperty.Register("MainWindow", typeof(Window), typeof(RvBoostBanner), new PropertyMetadata(default(Window)));

        public Window MainWindow {
            get { return (Window)GetValue(MainWindowProperty); }
            set { SetValue(MainWindowProperty, value); }
        }

        public static readonly DependencyProperty RvbUtilsProperty = DependencyProperty.Register(
            "RvbUtils", typeof(AddinLicense), typeof(RvBoostBanner), new PropertyMetadata(default(AddinLicense)));

        public AddinLicense RvbUtils {
            get { return (AddinLicense)GetValue(RvbUtilsProperty); }
            set { SetValue(RvbUtilsProperty, value); }
        }

        private void AboutImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Setting Owner to MainWindow ties the dialog to that window, and ShowDialog blocks
            // this handler until the dialog closes.
            var about = new AboutWindow(RvbUtils) {Owner = MainWindow};
            about.ShowDialog();
        }

        private void YoutubeImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Passes Codename to Process.Start, which opens it with whatever the system associates
            // with that string.
            RvbUtils.Codename.OpenLocation();
        }

        private void RvAppsImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Same launch path as above, using MachineId as the target.
            RvbUtils.MachineId.OpenLocation();
        }

        private void WikiImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Same launch path, using Contact as the target.
            RvbUtils.Contact.OpenLocation();
        }
    }
}
