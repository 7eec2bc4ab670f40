namespace ParamBridgeDialogs
{
	#region Namespaces
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using global::App.Core;
	using global::App.Windowing;
	using RvLiveCoordinates;
	using RvLiveCoordinates.CoordinateLinks;
	using RvLiveCoordinates.ViewModels;
	#endregion

	public partial class PlaceMarkersWindow : Window
	{
		private readonly PlaceMarkersViewModel m_viewModel;

		public PlaceMarkersWindow(DocumentState settings)
		{
			InitializeComponent();
			m_viewModel = new PlaceMarkersViewModel(new MessageBoxService(), settings);
			m_viewModel.PlaceMarkersCommand = new DelegateCommand(Place);
			this.DataContext = m_viewModel;
		}

		/// <summary>
		/// Hands the window to the request handler, which reads the rows, family type and
		/// coordinate base from its view model once Revit runs the request.
		/// </summary>
		private void Place()
		{
			// A cell still in edit mode is committed first, so its value is not lost.
			CoordinatesGrid.CommitEdit(DataGridEditingUnit.Row, true);
			App.FilterCacheState.NotifyExtAppForCreatingEntity(this);
			this.Close();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e) => this.Close();

		/// <summary>
		/// The rows and choices are kept per document however the window closes, so the next
		/// opening starts from them.
		/// </summary>
		private void Window_Closed(object sender, EventArgs e) => m_viewModel.SaveSettings();
	}
}
