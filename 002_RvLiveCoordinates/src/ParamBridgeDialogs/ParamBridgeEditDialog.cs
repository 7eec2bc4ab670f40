/*
 * Modal editor bound directly to the ParameterBridgeItem it is given; the caller passes a clone,
 * so edits are kept only when this dialog returns true. OK checks the trimmed marker family and
 * type names against the list of existing combined names. If the combination is not found, the
 * user is asked to confirm, and No leaves the dialog open. Cancel closes without setting
 * DialogResult, so ShowDialog returns false.
 */
namespace ParamBridgeDialogs
{
	#region Namespaces
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Navigation;
	using Autodesk.Revit.DB;
	using RvLiveCoordinates.DataModels;
	using DocumentKeys;
	using Resources;
	#endregion

	public partial class ParamBridgeEditDialog : Window
	{
		private ParameterBridgeItem m_paramBridge;
		private List<string> m_existingFamilyTypeNames;

		public ParamBridgeEditDialog(ParameterBridgeItem paramBridge, List<string> existingFamilyTypeNames)
		{
			InitializeComponent();
			m_paramBridge = paramBridge;
			this.DataContext = m_paramBridge;
			m_existingFamilyTypeNames = existingFamilyTypeNames;
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			if(!string.IsNullOrEmpty(m_paramBridge.MarkerFamilyName) &&
				!string.IsNullOrEmpty(m_paramBridge.MarkerTypeName))
			{
				// Builds the combined name in the same form as the entries in the existing list:
				// trimmed family name, separator text, trimmed type name.
				string markerFamilyTypeNames = m_paramBridge.MarkerFamilyName.Trim() + StringTable.GetText065() + m_paramBridge.MarkerTypeName.Trim();
				if(!string.IsNullOrEmpty(markerFamilyTypeNames) && !m_existingFamilyTypeNames.Contains(markerFamilyTypeNames))
				{
					string strMsg = StringTable.GetText066();
					MessageBoxResult dialogResult = System.Windows.MessageBox.Show(strMsg, StringTable.GetText040(), MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation);
					if(dialogResult == System.Windows.MessageBoxResult.No)
						return; // Let the user keep working!
				}
			}
			// DialogResult is set only here, after the name check passes or the user confirms.
			this.DialogResult = true;
			this.Close();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e) => this.Close();

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			global::App.WpfUtilities.FolderLauncher.OpenLocation(StringTable.GetText067());
		}

		private void DocsLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			global::App.WpfUtilities.FolderLauncher.OpenLocation(StringTable.GetText068());
		}
	}
}
