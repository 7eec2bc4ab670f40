namespace ParamBridgeDialogs
{
	#region Namespaces
	using System.Windows;
	using Resources;
	using RvLiveCoordinates;
	#endregion

	public partial class OptionsDialog : Window
	{
		public OptionsDialog(Window owner)
		{
			InitializeComponent();
			this.Owner = owner;
			// The check boxes edit the active document's options and parameter list in place; the
			// options are stored with the bridges on Apply.
			this.DataContext = App.ActiveDocData;
		}

		private void btnBind_Click(object sender, RoutedEventArgs e)
		{
			App.ParamCacheState.NotifyExtAppForCreatingEntity(StringTable.GetText030());
		}

		private void btnLoadFamily_Click(object sender, RoutedEventArgs e)
		{
			App.ParamCacheState.NotifyExtAppForCreatingEntity(StringTable.GetText032());
		}
	}
}
