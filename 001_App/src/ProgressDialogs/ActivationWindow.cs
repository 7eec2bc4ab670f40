/*
 * Shows a WPF dialog naming the licensed product from the given license object. One button opens
 * the license's vendor location and another closes the dialog. The constructor stores its
 * arguments in static fields, so both click handlers use the values from the most recently
 * constructed window.
 */
namespace ProgressDialogs
{
	using System;
	using System.Windows;

	using App.Security;
	using App.WpfUtilities;
	using Licensing;
	using Resources;

	/// <summary>
	/// Interaction logic for ActivationWindow.xaml
	/// </summary>
	public partial class ActivationWindow : Window
	{
		public static LicenseManager Exporter;
		public static AddinLicense Context;
		public static string Message;

		public ActivationWindow(string message, AddinLicense context, LicenseManager exporter)
		{
			Message = message;
			Exporter = exporter;
			Context = context;
			this.InitializeComponent();

			this.BodyText.Text = context.ProductName;
			var fontFamily = UiHelpers.GetFontFamily();
			this.TitleText.FontFamily = fontFamily;
			this.BodyText.FontFamily = fontFamily;
		}

		private void OpenButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				FolderLauncher.OpenLocation(Context.Vendor);
			}
			catch (Exception)
			{
				_ = System.Windows.MessageBox.Show(string.Format(StringTable.Lookup090() + Context.Vendor));
			}
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			// A checked box sends the stored message to the exporter before the dialog closes; an
			// unchecked or indeterminate (null) box skips that call.
			if (this.DontShowCheckBox.IsChecked.GetValueOrDefault())
			{
				Exporter.SilentDebug(Message);
			}
			this.Close();
		}
	}
}
