/*
 * Shows a result table built from a view model over the license context, exports it to a CSV or
 * spreadsheet file, and selects or shows the listed Revit elements. With an empty log collection
 * the constructor hides the table and its action buttons; otherwise the window becomes resizable
 * at 450 high. It then applies any sort orders and loads the cell styles used during column
 * generation. Context, ViewModel and the styles are static, so every handler uses the latest
 * window's values. Window placement is saved on closing and restored at source initialization only
 * when rows exist.
 */
namespace ProgressDialogs
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	using Autodesk.Revit.DB;

	using Microsoft.Win32;

	using App.WpfUtilities;
	using Licensing;
	using Resources;
	using GardaTra.DataModels;
	using GardaTra.ViewModels;

	/// <summary>
	/// Interaction logic for ResultWindow.xaml
	/// </summary>
	public partial class ResultWindow : Window
	{
		/// <summary>
		/// Created once when the type is first used, so saving and restoring placement share this
		/// key within one process.
		/// </summary>
		private static readonly System.Guid SettingsGuid = System.Guid.NewGuid();
		public static Style CellStyle;
		public static AddinLicense Context;
		public static Style ElementStyle;
		public static ResultViewModel ViewModel;

		public ResultWindow(AddinLicense context, List<System.ComponentModel.SortDescription> sd = null, string formName = null)
		{
			this.InitializeComponent();
			ResultWindow.Context = context;
			ViewModel = new ResultViewModel(ResultWindow.Context, formName);
			this.DataContext = ViewModel;
			// With no rows, the table row gets zero height and the export and selection buttons
			// are hidden, which leaves a fixed-size window.
			if (ViewModel.LogCollection.Count == 0)
			{
				this.ResizeMode = System.Windows.ResizeMode.NoResize;
				this.ExportCsvButton.Visibility = Visibility.Collapsed;
				this.ExportButton.Visibility = Visibility.Collapsed;
				this.SelectButton.Visibility = Visibility.Collapsed;
				this.ShowButton.Visibility = Visibility.Collapsed;
				foreach (var item in this.RootGrid.RowDefinitions)
				{
					if (item.Name == "ResultTableRow")
					{
						item.Height = new GridLength(0, GridUnitType.Pixel);
					}
				}
			}
			else
			{
				foreach (var item in this.RootGrid.RowDefinitions)
				{
					if (item.Name == "ResultTableRow")
					{
						item.Height = new GridLength(1, GridUnitType.Star);
					}
				}
				this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
				this.SizeToContent = SizeToContent.Manual;
				this.Height = 450.0d;
			}
			// Sort descriptions are added in list order, so the first entry is the primary sort
			// key.
			if (sd != null)
			{
				foreach (var item in sd)
				{
					ViewModel.ResultView.SortDescriptions.Add(item);
				}
			}

			AddinLicense.StartupHelper.Initialize();

			var assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
			// Pack URI to the resource dictionary compiled into this assembly; either style is
			// null if its key is missing or does not hold a Style.
			var uri = new Uri("/" + assemblyName + ";component/ResultFormResources.xaml", UriKind.Relative);
			var resourceDict = new ResourceDictionary
			{
				Source = uri
			};

			ElementStyle = resourceDict["InvisibleCellStyle"] as Style;
			CellStyle = resourceDict["CellTextDisplayStyle"] as Style;
		}

		private void ResultWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (ViewModel.LogCollection.Any())
			{
				Context.SaveWindowToken(this, SettingsGuid);
			}

			// Returns focus to the owner window; any exception is swallowed so closing always
			// completes.
			try
			{
				WindowCloser.SetForegroundWindow(Context.OwnerHandle);
			}
			catch (Exception)
			{ }
		}

		private void ResultWindow_SourceInitialized(object sender, EventArgs e)
		{
			if (ViewModel.LogCollection.Any())
			{
				Context.RestoreWindowToken(this, SettingsGuid);
			}
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Uses the DisplayName attribute of each property as the column header and applies the cell styles.
		/// </summary>
		private void XamlGridGeneratingColoumns_AttibutesName(object sender, DataGridAutoGeneratingColumnEventArgs e)
		{
			var attributeName = GetDisplayName(e.PropertyDescriptor);
			if (!string.IsNullOrEmpty(attributeName))
			{
				e.Column.Header = attributeName;
			}

			if (e.Column is DataGridTextColumn c)
			{
				c.ElementStyle = ElementStyle;
				c.CellStyle = CellStyle;
			}
		}

		/// <summary>
		/// Accepts a PropertyDescriptor (as passed during column generation) or a PropertyInfo and
		/// returns its DisplayName text, ignoring the default attribute; any other input, or no
		/// usable attribute, yields null, so the generated header is left as it is.
		/// </summary>
		public static string GetDisplayName(object mi)
		{
			if (mi is System.ComponentModel.PropertyDescriptor pd)
			{
				if (pd.Attributes[typeof(System.ComponentModel.DisplayNameAttribute)] is System.ComponentModel.DisplayNameAttribute dna)
				{
					if (dna != System.ComponentModel.DisplayNameAttribute.Default)
					{
						return dna.DisplayName;
					}
				}
			}
			else
			{
				if (mi is System.Reflection.PropertyInfo pi)
				{
					object[] attributes = pi.GetCustomAttributes(typeof(System.ComponentModel.DisplayNameAttribute), true);
					// Attributes are scanned in the order returned, inherited ones included, and
					// the first non-default name wins.
					for (int i = 0; i < attributes.Length; ++i)
					{
						if (attributes[i] is System.ComponentModel.DisplayNameAttribute dna)
						{
							if (dna != System.ComponentModel.DisplayNameAttribute.Default)
							{
								return dna.DisplayName;
							}
						}
					}
				}
			}
			return null;
		}

		private void SaveButton_Click(object sender, RoutedEventArgs e)
		{
			var fileDialog = new SaveFileDialog();
			fileDialog.FileName = StringTable.Lookup081();
			fileDialog.Filter = StringTable.Lookup082();
			if (fileDialog.ShowDialog().GetValueOrDefault())
			{
				var fileName = fileDialog.FileName;
				// An existing read-only file is refused with a message before anything is written.
				if (File.Exists(fileName) && new FileInfo(fileName).IsReadOnly)
				{
					System.Windows.MessageBox.Show(StringTable.Lookup083());
					return;
				}
				// Exports by copying every cell with headers to the clipboard and reading back its
				// CSV form, which replaces whatever the clipboard held before.
				this.ResultGrid.SelectAllCells();
				this.ResultGrid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
				ApplicationCommands.Copy.Execute(null, this.ResultGrid);
				this.ResultGrid.UnselectAllCells();
				var result = (string)Clipboard.GetData(DataFormats.CommaSeparatedValue);
				File.WriteAllText(fileDialog.FileName, result);
				System.Windows.MessageBox.Show(StringTable.Lookup084());
			}
		}

		private void SaveXmlButton_Click(object sender, RoutedEventArgs e)
		{
			var fileDialog = new SaveFileDialog();
			fileDialog.FileName = StringTable.Lookup085();
			fileDialog.Filter = StringTable.Lookup086();
			if (fileDialog.ShowDialog().GetValueOrDefault())
			{
				var fileName = fileDialog.FileName;
				if (File.Exists(fileName) && new FileInfo(fileName).IsReadOnly)
				{
					System.Windows.MessageBox.Show(StringTable.Lookup083());
					return;
				}
				// The grid and chosen path go to the license manager's generic export, with
				// ResultItem as the row type.
				LicenseManager.ExportToExcelFromCollection<ResultItem>(this.ResultGrid, fileDialog.FileName);
				System.Windows.MessageBox.Show(StringTable.Lookup084());
			}
		}

		private void SelectButton_Click(object sender, RoutedEventArgs e)
		{
			// An empty grid selection shows a message and leaves the model selection unchanged.
			if (this.ResultGrid.SelectedItems.Count < 1)
			{
				System.Windows.MessageBox.Show(StringTable.Lookup087());
				return;
			}

			// Each selected ResultItem's Id becomes an element id without checking that the
			// element exists, and other row types are skipped; the list is empty if no selected
			// row is a ResultItem.
			var lst = new List<ElementId>();
			foreach (var item in this.ResultGrid.SelectedItems)
			{
				if (item is ResultItem resultItem)
				{
					lst.Add(new ElementId(resultItem.Id));
				}
			}
			Context.ActiveUiDocument.Selection.SetElementIds(lst);
		}

		private void ShowButton_Click(object sender, RoutedEventArgs e)
		{
			if (this.ResultGrid.SelectedItems.Count < 1)
			{
				System.Windows.MessageBox.Show(StringTable.Lookup087());
				return;
			}

			var lst = new List<ElementId>();
			foreach (var item in this.ResultGrid.SelectedItems)
			{
				if (item is ResultItem resultItem)
				{
					// Only positive ids that still resolve in the active document are kept; for
					// example, selecting ids 5, 0 and a deleted 7 keeps only 5.
					if (resultItem.Id > 0)
					{
						var eId = new ElementId(resultItem.Id);
						if (Context.ActiveDocument.GetElement(eId) != null)
						{
							lst.Add(eId);
						}
					}
					else
					{
						continue;
					}
				}
				else
				{
					continue;
				}
			}

			if (lst.Count == 0)
			{
				System.Windows.MessageBox.Show(StringTable.Lookup088());
				return;
			}

			// The view moves to the kept elements first, and then they become the current
			// selection.
			Context.ActiveUiDocument.ShowElements(lst);
			Context.ActiveUiDocument.Selection.SetElementIds(lst);
		}
	}
}
