/*
 * Backs a marker-placement dialog. It holds editable coordinate rows, every coordinate base option
 * and the family types that can be placed at a point. The constructor restores the rows, base and
 * family type from a DocumentState, and SaveSettings writes them back, so the caller must call
 * SaveSettings to keep edits. Commands add a blank row, delete rows flagged IsSelected, and
 * replace all rows from a CSV or text file. The length unit label is read once from the active
 * document's display units.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using App.Core;
using Autodesk.Revit.DB;
using CoordinateUpdaters;
using Microsoft.Win32;
using Resources;
using RvLiveCoordinates.CoordinateLinks;
using RvLiveCoordinates.Components;
using RvLiveCoordinates.DataModels;

namespace RvLiveCoordinates.ViewModels
{
    [Obfuscation(Exclude = true)]
    public class PlaceMarkersViewModel : global::App.Core.ObservableBase
    {
        private ObservableCollection<InputCoordinatesItem> _xyzCoordinates;
        private ObservableCollection<CoordinateBase> _basePoints;
        private CoordinateBase _selectedCoordinateBase;
        private ObservableCollection<FamilyTypeItem> _familyTypes;
        private FamilyTypeItem _selectedFamilyType;
        /// <summary>
        /// Shared DocumentState supplied by the caller; it is read only in the constructor and
        /// written only in SaveSettings.
        /// </summary>
        private readonly DocumentState _settings;
        private readonly global::App.Windowing.MessageBoxService _messageService;

        /// <summary>
        /// Observable collection of coordinates
        /// </summary>
        public ObservableCollection<InputCoordinatesItem> XYZCoordinates
        {
            get => _xyzCoordinates;
            set
            {
                _xyzCoordinates = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// List of Coordinate Bases
        /// </summary>
        public ObservableCollection<CoordinateBase> BasePoints
        {
            get => _basePoints;
            set
            {
                _basePoints = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Selected Coordinate Base
        /// </summary>
        public CoordinateBase SelectedCoordinateBase
        {
            get => _selectedCoordinateBase;
            set
            {
                _selectedCoordinateBase = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Collection of FamilyTypes 
        /// </summary>
        public ObservableCollection<FamilyTypeItem> FamilyTypes
        {
            get => _familyTypes;
            set
            {
                _familyTypes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Selected FamilyType
        /// </summary>
        public FamilyTypeItem SelectedFamilyType
        {
            get => _selectedFamilyType;
            set
            {
                _selectedFamilyType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Name of unit, that is being used in project
        /// </summary>
        public string ActiveUnit { get; set; }

        /// <summary>
        /// Add row command
        /// </summary>
        public ICommand AddRowCommand { get; set; }

        /// <summary>
        /// Import CSV command
        /// </summary>
        public ICommand ImportCSVCommand { get; set; }

        /// <summary>
        /// Delete rows command
        /// </summary>
        public ICommand DeleteRowsCommand { get; set; }

        /// <summary>
        /// Place markers command
        /// </summary>
        public ICommand PlaceMarkersCommand { get; set; }

        /// <summary>
        /// The property initializer runs before the constructor body, so this holds App.Context as
        /// it was when the view model was created.
        /// </summary>
        public Licensing.AddinLicense RvbUtils { get; set; } = App.Context;

        public PlaceMarkersViewModel(global::App.Windowing.MessageBoxService messageService, DocumentState settings)
        {
            _settings = settings;

            Document doc = App.Context.ActiveDocument;
            _messageService = messageService;

            // get units name for display
            FormatOptions fo = App.Context.ActiveDocument.GetUnits().GetFormatOptions(UnitType.UT_Length);
            // Computed once here; a later change to the project's length units is not reflected
            // until a new view model is built.
            ActiveUnit = LabelUtils.GetLabelFor(fo.DisplayUnits);

            AddRowCommand = new DelegateCommand(AddRow);
            ImportCSVCommand = new DelegateCommand(ImportCSV);
            DeleteRowsCommand = new DelegateCommand(DeleteRows);

            // add all CoordinateBases to the collection
            BasePoints = new ObservableCollection<CoordinateBase>(Enum.GetValues(typeof(CoordinateBase)).Cast<CoordinateBase>());
            SelectedCoordinateBase = _settings.BasePoint;

            // add all point based FamilyTypes to the collection
            FamilyTypes = new ObservableCollection<FamilyTypeItem>(PointBaseFamilyTypes(doc));
            // Matched by name because the FamilyTypeItem objects are rebuilt on each construction.
            // If no saved type exists or none matches, the selection stays null.
            SelectedFamilyType = FamilyTypes.FirstOrDefault(x => x.Name == _settings.FamilyType?.Name);

            // With no saved rows the grid starts with one empty row. Otherwise the saved items
            // themselves are copied into the new collection, so edits to a row also change the
            // object held in the saved list.
            var addRow = _settings.InputCoordinates ?? new List<InputCoordinatesItem> { new InputCoordinatesItem() };
            XYZCoordinates = new ObservableCollection<InputCoordinatesItem>(addRow);
        }

        /// <summary>
        /// Stores settings for using them during the following session of using the tool
        /// </summary>
        public void SaveSettings()
        {
            // The collection is copied into a new list, but the row objects inside are the same
            // instances the grid edits.
            _settings.FamilyType = SelectedFamilyType;
            _settings.InputCoordinates = XYZCoordinates.ToList();
            _settings.BasePoint = SelectedCoordinateBase;
        }

        /// <summary>
        /// Collects family types with one level based or view based placement type
        /// </summary>
        private List<FamilyTypeItem> PointBaseFamilyTypes(Document doc)
        {
            var list = new List<FamilyTypeItem>();
            var collector = new FilteredElementCollector(doc)
                .OfClass(typeof(FamilySymbol));
            foreach (FamilySymbol item in collector)
            {
                var placementType = item.Family.FamilyPlacementType;
                // Only one-level-based and view-based families are kept; all other placement types
                // are left out of the list.
                if (placementType == FamilyPlacementType.OneLevelBased || placementType == FamilyPlacementType.ViewBased)
                {
                    list.Add(new FamilyTypeItem
                    {
                        Id = item.Id,
                        PlacementType = placementType,
                        Name = item.FullName()
                    });
                }
            }
            // Sorted by the full type name shown in the combo box.
            var result = list.OrderBy(x => x.Name).ToList();
            return result;
        }

        private void ImportCSV()
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "CSV files (*.CSV;*.txt)|*.CSV;*.txt";
            // ShowDialog returns a nullable bool, so a cancelled or closed dialog skips the
            // import.
            if (openFileDialog.ShowDialog() == true)
            {
                var collection = CoordinateFileReader.LoadCoordinates(openFileDialog.FileName);
                // A null result is reported as a read failure and an empty result as a separate
                // error. Only a non-empty load replaces the rows, and the whole collection is
                // swapped at once through the notifying setter.
                if (collection == null)
                {
                    var exMessage = StringTable.GetText101();
                    _messageService.ShowMessage(exMessage, StringTable.GetText102(),
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Error);
                }
                else if (!collection.Any())
                {
                    var emptyMessage = StringTable.GetText103();
                    _messageService.ShowMessage(emptyMessage, StringTable.GetText102(),
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Error);
                }
                else
                    XYZCoordinates = new ObservableCollection<InputCoordinatesItem>(collection);
            }
        }

        /// <summary>
        /// Deletes selectes rows from coordinates list
        /// </summary>
        private void DeleteRows()
        {
            var selected = false;
            // Iterates from the end so that RemoveAt does not shift rows not yet visited. For
            // example, with rows 0, 1 and 2 all selected, removing 2 then 1 then 0 deletes each
            // one, whereas a forward loop would skip the row moved into the freed index.
            for (var i = XYZCoordinates.Count - 1; i >= 0; i--)
            {
                if (!XYZCoordinates[i].IsSelected) continue;

                XYZCoordinates.RemoveAt(i);
                selected = true;
            }

            // The information message appears only when no row was flagged for deletion.
            if (selected) return;
            _messageService.ShowMessage(StringTable.GetText104(),
                StringTable.GetText040(),
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Information);
        }

        /// <summary>
        /// Creates new row in coordinate collection
        /// </summary>
        private void AddRow()
        {
            XYZCoordinates.Add(new InputCoordinatesItem());
        }
    }
}
