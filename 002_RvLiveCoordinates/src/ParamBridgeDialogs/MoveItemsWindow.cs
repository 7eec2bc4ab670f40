namespace ParamBridgeDialogs
{
	#region Namespaces
	using System.Windows;
	using RvLiveCoordinates;
	using RvLiveCoordinates.CoordinateLinks;
	using RvLiveCoordinates.ViewModels;
	#endregion

	public partial class MoveItemsWindow : Window
	{
		public MoveItemsWindow(MoveState settings)
		{
			InitializeComponent();
			this.DataContext = new MoveItemsViewModel(settings);
		}

		/// <summary>
		/// Hands the window to the request handler, which moves the items of the scope chosen in
		/// its view model.
		/// </summary>
		private void btnMove_Click(object sender, RoutedEventArgs e)
		{
			App.FilterCacheState.NotifyExtAppForCreatingEntity(this);
			this.Close();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e) => this.Close();
	}
}
