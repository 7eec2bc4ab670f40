/*
 * Hosts the window for editing the active document's parameter bridges. Rows are bound to
 * App.ActiveDocData; they can be reordered, edited in a modal dialog on a clone, saved to a
 * settings file or loaded from one, and then applied. Applying checks every row, trims the marker
 * names, notifies the external application and sets ChangesApplied. The close handlers read that
 * flag to decide whether to mark the data as executed and whether to send the other notification.
 * Loading a file replaces App.ActiveDocData, so every binding and each row's selections and
 * commands are rebuilt before the data is stored under the active document's key.
 */
namespace Filters
{
	#region Namespaces

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Documents;
	using System.Windows.Ink;
	using System.Windows.Media.Animation;
	using System.Collections.ObjectModel;
	using System.Windows;
	using System.Windows.Controls;
	using Microsoft.Win32;
	using global::App.Core;
	using RvLiveCoordinates;
	using RvLiveCoordinates.DataModels;
	using RvLiveCoordinates.ViewModels;
	using RvLiveCoordinates.Components;
	using GardaTra.Controls;
	using DocumentKeys;
	using Resources;
	using ParamBridgeDialogs;

	#endregion

	public partial class ParamBridgesWindow : Window
	{
		/// <summary>
		/// Created once per type initialization and used as the key for saving and restoring the
		/// window's placement, so a restore only finds placement saved under this same value.
		/// </summary>
		private static Guid WindowId = Guid.NewGuid();

		/// <summary>
		/// Each get builds a new button, so callers never share an instance.
		/// </summary>
		public static DualImageButton NewDualImageButton
		{
			get { return new DualImageButton(); }
		}

		/// <summary>
		/// Only the load button sets this; both close handlers read it to tell an applied close
		/// from a dismissed one.
		/// </summary>
		public bool ChangesApplied = false;

		public ParamBridgesWindow()
		{
			// Subscribed before the bindings are set, so this handler runs on close whether or not
			// the window was applied.
			this.Closed += ParamBridgesWindow_Closed;
			this.InitializeComponent();
			this.Width = 900;
			this.DataContext = App.ActiveDocData;
			// The list and the options panel bind to sub-view-models of the same document data,
			// and UpdateListViewSelectedItems sets these bindings again after a load.
			ParamBridgesList.DataContext = App.ActiveDocData.ParamBridgesVM;
			OptionsPanel.DataContext = App.ActiveDocData.OptionsVM;
		}

		private void ParamBridgesWindow_Closed(object sender, EventArgs e)
		{
			// Drops the event-monitoring entry kept for the active document's key.
			StateSaver.TryRemoveEventMonitoringId(DocumentHelper.GetDocumentKey(App.Context.ActiveDocument));

			// Apply has already set it to false.
			if(!this.ChangesApplied) App.ActiveDocData.Executed = true;
		}

		private void btnLoad_Click(object sender, RoutedEventArgs e)
		{
			// Every row is checked before any row is changed, so a single incomplete row stops the
			// apply with nothing trimmed or sent.
			foreach(ParameterBridgeItem item in App.ActiveDocData.ParamBridgesVM.ParamBridgeCollection)
			{
				if(!(item.SelectedCat != null
					&& item.SelectedXParam != null
					&& item.SelectedYParam != null
					&& item.SelectedZParam != null))
				{
					MessageBox.Show(StringTable.GetText059());
					return;
				}
			}

			foreach(ParameterBridgeItem item in App.ActiveDocData.ParamBridgesVM.ParamBridgeCollection)
			{
				// Trimming here lets stray spaces around marker names never reach the notification
				// below.
				if(item.MarkerFamilyName != null) item.MarkerFamilyName = item.MarkerFamilyName.Trim();
				if(item.MarkerTypeName != null) item.MarkerTypeName = item.MarkerTypeName.Trim();
			}

			App.ParamCacheState.NotifyExtAppForCreatingEntity(StringTable.GetText029());

			ChangesApplied = true;

			// Executed is set to false before closing, and ChangesApplied keeps the Closed handler
			// from setting it back to true.
			App.ActiveDocData.Executed = false;

			this.Close();
		}

		private void lvParamBridges_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			ListView listView = sender as ListView;
			GridView gView = listView.View as GridView;

			int colMaxWidth = 50;
			int colCopyWidth = 30;
			int colMinusWidth = 30;
			int colClearWidth = 30;

			// Fixed widths go to the outer columns and the rest is split evenly among the six
			// middle ones. For example, with a 900-wide list and a 17-wide scroll bar:
			// 900-50-30-30-30-17-5 = 738, and 738/6 = 123 per column.
			var workingWidth = listView.ActualWidth
				- colMaxWidth
				- colCopyWidth
				- colMinusWidth
				- colClearWidth
				- SystemParameters.VerticalScrollBarWidth - 5;

			var colSize = workingWidth / 6;

			// Assumes the GridView has exactly ten columns, with indexes 0 to 9.
			gView.Columns[0].Width = colMaxWidth;
			gView.Columns[1].Width = colSize;
			gView.Columns[2].Width = colSize;
			gView.Columns[3].Width = colSize;
			gView.Columns[4].Width = colSize;
			gView.Columns[5].Width = colSize;
			gView.Columns[6].Width = colSize;
			gView.Columns[7].Width = colCopyWidth;
			gView.Columns[8].Width = colMinusWidth;
			gView.Columns[9].Width = colClearWidth;
		}

		private void btnSaveSettings_Click(object sender, RoutedEventArgs e)
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.FileName = StringTable.GetText060();
			sfd.Filter = StringTable.GetText061();
			// A dialog that is cancelled or closed returns false or null, and GetValueOrDefault
			// turns both into "do not save".
			if(sfd.ShowDialog().GetValueOrDefault())
			{
				App.ActiveDocData.Save(sfd.FileName);
			}
		}

		private void btnLoadSettings_Click(object sender, RoutedEventArgs e)
		{
			// The flag is raised for the whole dialog and load, and it is cleared at the end
			// whether or not a file was chosen.
			App.IsLoadingDocument = true;
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.FileName = StringTable.GetText060();
			ofd.Filter = StringTable.GetText061();
			if(ofd.ShowDialog().GetValueOrDefault())
			{
				DocData docData = DocData.Load(ofd.FileName);
				// A null result means the file could not be read as document data; the current
				// data is then kept and an error box is shown.
				if(docData == null)
				{
					string strMessage = StringTable.GetText062();
					MessageBox.Show(strMessage,
						StringTable.GetText063(),
						MessageBoxButton.OK,
						MessageBoxImage.Hand);
				}
				else
				{
					App.ActiveDocData = docData;
					UpdateListViewSelectedItems();

					// Stores the loaded data under the active document's key, replacing any entry
					// already there.
					App.DocDataByKey[DocumentHelper.GetDocumentKey(App.Context.ActiveDocument)] = App.ActiveDocData; // For recalling later for the same model.
				}
			}
			App.IsLoadingDocument = false;
		}

		/// <summary>
		/// Loaded data comes with IsSelected flags but no selected objects or commands, so both are
		/// rebuilt here and the controls, options included, are bound to the new data.
		/// </summary>
		private void UpdateListViewSelectedItems()
		{
			this.DataContext = App.ActiveDocData;
			ParamBridgesList.DataContext = App.ActiveDocData.ParamBridgesVM;
			OptionsPanel.DataContext = App.ActiveDocData.OptionsVM;
			ParamBridgesViewModel viewModel = App.ActiveDocData.ParamBridgesVM;
			foreach(ParameterBridgeItem item in App.ActiveDocData.ParamBridgesVM.ParamBridgeCollection)
			{
				// FirstOrDefault gives null when no entry has IsSelected set, and the load button
				// then refuses to apply until a choice is made.
				item.SelectedCat = item.CatCollection.Where(x => x.IsSelected).FirstOrDefault();
				item.SelectedXParam = item.XParams.Where(x => x.IsSelected).FirstOrDefault();
				item.SelectedYParam = item.YParams.Where(x => x.IsSelected).FirstOrDefault();
				item.SelectedZParam = item.ZParams.Where(x => x.IsSelected).FirstOrDefault();
				item.DeleteCommand = new DelegateCommand(item.Delete, o => true); // This command button is always enabled.
				item.DuplicateCommand = new DelegateCommand(item.Duplicate, o => true); // This command button is always enabled.
				// Filters are rebuilt only when the loaded row has none, so saved filters and
				// their selection flags are kept.
				if(!item.Filters.Any())
					item.UpdateFilters();
				item.SelectedFilter = item.Filters.Where(x => x.IsSelected).FirstOrDefault();
			}
		}

		private void btnMoveUp_Click(object sender, RoutedEventArgs e)
		{
			ObservableCollection<ParameterBridgeItem> collection = App.ActiveDocData.ParamBridgesVM.ParamBridgeCollection;
			List<ParameterBridgeItem> selectedItems =
				collection.Where(x => x.IsSelected).ToList();

			if(selectedItems.Count == 0) return; // Nothing selected

			// Selected items are in collection order, so if the first one is already at the top
			// none of them move, even when others could.
			if(collection.IndexOf(selectedItems[0]) == 0) return; // First item is selected, no action needed

			// Going top to bottom shifts each item up by one and keeps their order. For example,
			// rows 2 and 3 go to 1 and 2.
			foreach(ParameterBridgeItem item in selectedItems)
			{
				int index = collection.IndexOf(item);
				collection.Move(index, index - 1);
			}
		}

		private void btnMoveDown_Click(object sender, RoutedEventArgs e)
		{
			ObservableCollection<ParameterBridgeItem> collection = App.ActiveDocData.ParamBridgesVM.ParamBridgeCollection;
			List<ParameterBridgeItem> selectedItems =
				collection.Where(x => x.IsSelected).ToList();

			if(selectedItems.Count == 0) return; // Nothing selected

			// If the last selected item is already at the bottom, none of the selected items move.
			if(collection.IndexOf(selectedItems.Last()) == collection.Count - 1)
				return; // Last item is selected, no action needed

			// Going bottom to top keeps a selected item from being moved into its selected
			// neighbour. For example, with rows 1 and 2 selected in five rows, row 2 goes to 3
			// first, then row 1 goes to 2.
			for(var i = selectedItems.Count - 1; i >= 0; i--)
			{
				ParameterBridgeItem item = selectedItems[i];
				int index = collection.IndexOf(item);
				collection.Move(index, index + 1);
			}
		}

		private void btnOpenParamsViewer_Click(object sender, RoutedEventArgs e)
		{
			OptionsDialog frmOptions = new OptionsDialog(this);
			frmOptions.Owner = this;
			frmOptions.ShowDialog();
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			// Sends the second notification only when the window closes without applying.
			if(!this.ChangesApplied)
			{
				App.ParamCacheState.NotifyExtAppForCreatingEntity(StringTable.GetText031());
			}
		}

		private void DataMappingButton_Click(object sender, RoutedEventArgs e)
		{
			// Each row's button takes the row's ParameterBridgeItem as its DataContext.
			ParameterBridgeItem paramBridge = ((Button)sender).DataContext as ParameterBridgeItem;
			ViewEditBridgeWindow(paramBridge);
		}

		private bool ViewEditBridgeWindow(ParameterBridgeItem paramBridge)
		{
			ParamBridgesViewModel viewModel = App.ActiveDocData.ParamBridgesVM;

			// Get the ParamBridge item being viewed!
			int index = viewModel.ParamBridgeCollection.IndexOf(paramBridge);

			// Deep clone the ParamBridge item for the dialog to edit, and then for the result to apply or discard!
			ParameterBridgeItem bakedParamBridge = paramBridge.Clone(paramBridge);
			// Copies the selection flag to the clone, so the row that replaces the original keeps
			// its selection in the list.
			bakedParamBridge.IsSelected = paramBridge.IsSelected;

			ParamBridgeEditDialog dialog = new ParamBridgeEditDialog(bakedParamBridge, viewModel.ExistingFamilyTypeNames);
			dialog.Owner = this;

			// Only OK swaps the edited clone into the original's position. Cancel drops the clone
			// and leaves the original row untouched, and the method returns false.
			if(dialog.ShowDialog().GetValueOrDefault())
			{
				// Update the original ParamBridge item with the edited data!
				viewModel.ParamBridgeCollection[index] = bakedParamBridge;
				return true;
			}
			return false;
		}

		private void MarkerElemComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBox comboBox = sender as ComboBox;
			// Only changes made while the drop-down is open are handled, so programmatic changes
			// such as the revert below do not open the dialog again.
			if(comboBox != null && comboBox.IsDropDownOpen)
			{
				object newValObj = comboBox.SelectedItem;
				if(newValObj is ElemRefType)
				{
					ElemRefType newType = (ElemRefType)newValObj;
					// RemovedItems holds the value in effect before the user's choice, and it is
					// the value restored if the dialog is cancelled.
					ElemRefType currentType = (ElemRefType)e.RemovedItems[0];

					if(newType == ElemRefType.NestedCoordinateMarkerFamily)
					{
						ParameterBridgeItem paramBridge = comboBox.DataContext as ParameterBridgeItem;
						bool currentIsOK = ViewEditBridgeWindow(paramBridge);
						// Cancelling the edit dialog puts back the previous reference type.
						if(!currentIsOK) comboBox.SelectedItem = currentType;

						paramBridge.SelectedElemRef =
							paramBridge.ElemRefTypes.FirstOrDefault(x => x == currentType);
					}
				}
			}
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Saves placement on Closing, while the window still has its size and position, and
			// SourceInitialized restores it before the window is shown.
			App.Context.SaveWindowToken(this, WindowId);
		}

		private void Window_SourceInitialized(object sender, EventArgs e)
		{
			App.Context.RestoreWindowToken(this, WindowId);
		}
	}
}
