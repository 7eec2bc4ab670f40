/*
 * Holds one mapping row that ties a chosen category to three length parameters for X, Y and Z,
 * plus a base point, an element reference type, marker names and an optional document filter, with
 * change notices for WPF binding. Picking a category rebuilds the three parameter lists from
 * sample elements of the active Revit document unless App.IsLoadingDocument is set. The Selected*
 * setters for categories, parameters and filters mirror each choice into the items' IsSelected
 * flags. The rebuild and copy code reads those flags and restores choices by matching names.
 */
using Autodesk.Revit.DB;
using App.Core;
using App.WpfUtilities;
using Filters;
using Resources;
using RvLiveCoordinates.Components;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace RvLiveCoordinates.DataModels
{
    /// <summary>
    /// Every setter raises a change notice under a name taken from StringTable; most do so on each
    /// assignment even when the value is unchanged, except CatCollection and SelectedCat, which
    /// return early on the same value.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class ParameterBridgeItem : global::App.Core.ObservableBase
    {
        #region Properties

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged(StringTable.GetText123());
            }
        }

        private ObservableCollection<CatItem> _catCollection;
        public ObservableCollection<CatItem> CatCollection
        {
            get
            {
                return _catCollection;
            }
            set
            {
                if (value == _catCollection) return;
                _catCollection = value;
                OnPropertyChanged(StringTable.GetText124());
            }
        }

        private CatItem _selectedCat;
        public CatItem SelectedCat
        {
            get
            {
                return _selectedCat;
            }
            set
            {
                // Reassigning the current category returns here, so it neither re-raises the
                // notice nor rebuilds the parameter lists.
                if (_selectedCat == value) return;
                // The picked item carries the IsSelected flag that Clone, Save/Open and
                // UpdateTargetParamsList read.
                if (_selectedCat != null) _selectedCat.IsSelected = false;
                _selectedCat = value;
                if (_selectedCat != null) _selectedCat.IsSelected = true;

                // Setting null only clears the old item's flag; the X, Y and Z lists keep their
                // contents.
                if (_selectedCat != null)
                {
                    // While App.IsLoadingDocument is true the lists stay as assigned, which lets
                    // the lists and flags copied by Clone survive its category choice.
                    if (!App.IsLoadingDocument) UpdateTargetParamsList(_selectedCat);
                }

                OnPropertyChanged(StringTable.GetText125());
            }
        }
        /// <summary>
        /// UpdateTargetParamsList and AddPlaceHolderComboBoxItem replace the X, Y and Z lists with
        /// new collections, so bound controls rely on this property notice.
        /// </summary>
        private ObservableCollection<ParamItem> _xParams;
        public ObservableCollection<ParamItem> XParams
        {
            get
            {
                return _xParams;
            }
            set
            {
                _xParams = value;
                OnPropertyChanged(StringTable.GetText126());
            }
        }

        /// <summary>
        /// With no same-value check, assigning the current item clears and then sets its flag
        /// again, and assigning null leaves no item flagged by this setter; the Y, Z and filter
        /// setters work the same way.
        /// </summary>
        private ParamItem _selectedXParam;
        public ParamItem SelectedXParam
        {
            get
            {
                return _selectedXParam;
            }
            set
            {
                if (_selectedXParam != null) _selectedXParam.IsSelected = false;
                _selectedXParam = value;
                if (_selectedXParam != null) _selectedXParam.IsSelected = true;
                OnPropertyChanged(StringTable.GetText127());
            }
        }

        private ObservableCollection<ParamItem> _yParams;
        public ObservableCollection<ParamItem> YParams
        {
            get
            {
                return _yParams;
            }
            set
            {
                _yParams = value;
                OnPropertyChanged(StringTable.GetText128());
            }
        }

        private ParamItem _selectedYParam;
        public ParamItem SelectedYParam
        {
            get
            {
                return _selectedYParam;
            }
            set
            {
                if (_selectedYParam != null) _selectedYParam.IsSelected = false;
                _selectedYParam = value;
                if (_selectedYParam != null) _selectedYParam.IsSelected = true;
                OnPropertyChanged(StringTable.GetText129());
            }
        }

        private ObservableCollection<ParamItem> _zParams;
        public ObservableCollection<ParamItem> ZParams
        {
            get
            {
                return _zParams;
            }
            set
            {
                _zParams = value;
                OnPropertyChanged(StringTable.GetText130());
            }
        }

        private ParamItem _selectedzParam;
        public ParamItem SelectedZParam
        {
            get
            {
                return _selectedzParam;
            }
            set
            {
                if (_selectedzParam != null) _selectedzParam.IsSelected = false;
                _selectedzParam = value;
                if (_selectedzParam != null) _selectedzParam.IsSelected = true;
                OnPropertyChanged(StringTable.GetText131());
            }
        }

        /// <summary>
        /// The parameterized constructor fills this with every CoordinateBase value; unlike the
        /// parameter and filter choices, SelectedBasePoint is not mirrored into any item flag.
        /// </summary>
        private ObservableCollection<CoordinateBase> _basePoints;
        public ObservableCollection<CoordinateBase> BasePoints
        {
            get
            {
                return _basePoints;
            }
            set
            {
                _basePoints = value;
                OnPropertyChanged(StringTable.GetText096());
            }
        }

        private CoordinateBase _selectedBasePoint;
        public CoordinateBase SelectedBasePoint
        {
            get
            {
                return _selectedBasePoint;
            }
            set
            {
                _selectedBasePoint = value;
                OnPropertyChanged(StringTable.GetText132());
            }
        }

        private ObservableCollection<ElemRefType> _elemRefTypes;
        public ObservableCollection<ElemRefType> ElemRefTypes
        {
            get
            {
                return _elemRefTypes;
            }
            set
            {
                _elemRefTypes = value;
                OnPropertyChanged(StringTable.GetText133());
            }
        }

        private ElemRefType _selectedElemRef;
        public ElemRefType SelectedElemRef
        {
            get
            {
                return _selectedElemRef;
            }
            set
            {
                _selectedElemRef = value;
                OnPropertyChanged(StringTable.GetText134());
            }
        }

        private bool _enabled;
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
                OnPropertyChanged(StringTable.GetText135());
            }
        }

        /// <summary>
        /// Nothing in this class assigns it except Clone, which copies it from the source bridge.
        /// </summary>
        private string _nestedFamName;
        public string MarkerFamilyName
        {
            get
            {
                return _nestedFamName;
            }
            set
            {
                _nestedFamName = value;
                OnPropertyChanged(StringTable.GetText136());
            }
        }

        private string _nestedTypeName;
        public string MarkerTypeName
        {
            get
            {
                return _nestedTypeName;
            }
            set
            {
                _nestedTypeName = value;
                OnPropertyChanged(StringTable.GetText137());
            }
        }

        public string LengthUnitLabel { get; set; } = StringTable.GetText141();

        private bool _useFilters;
        public bool UseFilters
        {
            get
            {
                return _useFilters;
            }
            set
            {
                _useFilters = value;
                OnPropertyChanged(StringTable.GetText138());
            }
        }

        private ObservableCollection<FilterItem> _filters;
        public ObservableCollection<FilterItem> Filters
        {
            get
            {
                return _filters;
            }
            set
            {
                _filters = value;
                OnPropertyChanged(StringTable.GetText139());
            }
        }

        private FilterItem _selectedFilter;
        public FilterItem SelectedFilter
        {
            get
            {
                return _selectedFilter;
            }
            set
            {
                if (_selectedFilter != null) _selectedFilter.IsSelected = false;
                _selectedFilter = value;
                if (_selectedFilter != null) _selectedFilter.IsSelected = true;
                OnPropertyChanged(StringTable.GetText140());
            }
        }

        /// <summary>
        /// Commands are left out of XML serialization and are set only by the parameterized
        /// constructor, so a bridge built through the parameterless constructor has none until they
        /// are assigned.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ICommand DuplicateCommand { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public ICommand DeleteCommand { get; set; }

        /// <summary>
        /// Clone copies this list with ToList, so the copy gets its own list instance.
        /// </summary>
        public List<int> SelectedIdInts { get; set; } = new List<int>();

        #endregion

        #region Constructor

        /// <summary>
        /// Needs an active document, because UpdateFilters reads it. A null catData leaves
        /// CatCollection null, which Clone relies on before assigning its own copy.
        /// </summary>
        public ParameterBridgeItem(ObservableCollection<CatItem> catData)
        {
            Enabled = true;

            XParams = new ObservableCollection<ParamItem>();
            YParams = new ObservableCollection<ParamItem>();
            ZParams = new ObservableCollection<ParamItem>();

            ObservableCollection<CatItem> collection = null;
            if (catData != null)
            {
                // If the caller's items were reused, the IsSelected writes made by SelectedCat on
                // one bridge would show in every other bridge holding the same items.
                collection = new ObservableCollection<CatItem>(catData.ToList().DeepCopy());
            }
            CatCollection = collection;

            // setup the button commands
            DeleteCommand = new DelegateCommand(Delete, o => true);
            // Both commands can always run; they act on the bridge passed as the command
            // parameter, not necessarily this instance.
            DuplicateCommand = new DelegateCommand(Duplicate, o => true);

            // setup base points
            BasePoints = new ObservableCollection<CoordinateBase>(Enum.GetValues(typeof(CoordinateBase)).Cast<CoordinateBase>());
            SelectedBasePoint = BasePoints.First();

            // setup ref elem types
            ElemRefTypes = new ObservableCollection<ElemRefType>(Enum.GetValues(typeof(ElemRefType)).Cast<ElemRefType>());
            SelectedElemRef = ElemRefTypes.First();

            // setup the filters
            UseFilters = false;
            Filters = new ObservableCollection<FilterItem>();
            // Filters must already exist here, since UpdateFilters clears and refills it instead
            // of assigning a new collection.
            UpdateFilters();
        }

        public ParameterBridgeItem() { }

        #endregion

        #region Methods        

        /// <summary>
        /// Rebuilds Filters from every ParameterFilterElement in the active document, ordered by
        /// name, puts a placeholder at index 0, and restores the previous choice by name. For
        /// example, with filters B and A and A chosen before, the list becomes placeholder, A, B
        /// with A selected again. When no item carries the remembered name, SelectedFilter ends up
        /// null.
        /// </summary>
        public void UpdateFilters()
        {
            // get the filters of the document
            List<FilterItem> updatedFilters = new FilteredElementCollector(App.Context.ActiveDocument)
                .OfClass(typeof(ParameterFilterElement))
                .Select(x => new FilterItem { Name = x.Name, Id = x.Id.IntegerValue })
                .OrderBy(x => x.Name)
                .ToList();

            // record the filter name
            string currentFilterName = SelectedFilter?.Name;

            // clear and repopulate the filters
            Filters.Clear();
            updatedFilters.ForEach(x => Filters.Add(x));

            // build the default filter palceholder item
            FilterItem placeHolderItem = new FilterItem { IsPlaceholder = true };
            // The placeholder text depends on whether the document has any filters, so a
            // remembered placeholder name stops matching once that changes.
            if (!updatedFilters.Any()) placeHolderItem.Name = StringTable.GetText142();
            else placeHolderItem.Name = StringTable.GetText143();

            // add the default filter palceholder item
            Filters.Insert(0, placeHolderItem);

            // update the selected filter
            if (currentFilterName != null) SelectedFilter = Filters.FirstOrDefault(x => x.Name == currentFilterName);
            else SelectedFilter = placeHolderItem;

            // select the selected one
            if (SelectedFilter != null) SelectedFilter.IsSelected = true;
        }

        /// <summary>
        /// Rebuilds the X, Y and Z lists for a category by sampling elements of the active document
        /// and keeping the parameters that MarkerService.IsEditableLengthParameter accepts. The
        /// earlier choices are read from the items' IsSelected flags first and restored by name
        /// afterwards. Null input returns at once with the lists untouched.
        /// </summary>
        public void UpdateTargetParamsList(CatItem selectedCat)
        {
            if (selectedCat == null) return;

            // maintains the param selections after updating the params
            string currentXParamName = XParams
                .Where(x => x.IsSelected)
                .Select(x => x.Name)
                .FirstOrDefault();
            string currentYParamName = YParams
                .Where(x => x.IsSelected)
                .Select(x => x.Name)
                .FirstOrDefault();
            string currentZParamName = ZParams
                .Where(x => x.IsSelected)
                .Select(x => x.Name)
                .FirstOrDefault();

            // clear the params
            XParams.Clear();
            YParams.Clear();
            ZParams.Clear();

            // get filter elements
            Document doc = App.Context.ActiveDocument;

            int catIdInt = selectedCat.IdInt;
            // In the one-per-category case, walls W1 and W2 and door D1 give the samples W1 and
            // D1; elements without a category are dropped.
            List<Element> filterElems = new List<Element>();

            // Sampling has three cases: for App.SecondCategoryId, the elements currently selected
            // in the UI; for any other id except App.FirstCategoryId, one element of that
            // category; for App.FirstCategoryId, the first element of each category.
            if (selectedCat.IdInt == App.SecondCategoryId)
            {
                // get all elements from selection
                filterElems = App.Context.ActiveUiDocument.Selection.GetElementIds()
                    .Select(x => doc.GetElement(x))
                    .ToList();
            }
            else
            {
                FilteredElementCollector collector = new FilteredElementCollector(App.Context.ActiveDocument)
                    .WhereElementIsNotElementType();

                // Only the first matching element is taken, so the lists show that one element's
                // parameters; an empty category leaves filterElems empty.
                if (selectedCat.IdInt != App.FirstCategoryId)
                {
                    // get a single element of the specific category
                    Element filterElem = collector
                        .OfCategoryId(new ElementId(catIdInt))
                        .FirstOrDefault();

                    // add teho single element, if found
                    if (filterElem != null) filterElems.Add(filterElem);
                }
                else
                {
                    // add the first element of each category
                    filterElems = collector
                        .ToElements()
                        .Where(x => x.Category != null)
                        .GroupBy(x => x.Category.Id.IntegerValue)
                        .Select(x => x.FirstOrDefault())
                        .ToList();
                }
            }

            // extract param names from the filter elements
            if (filterElems.Count == 0)
            {
                // With no sample element, each list gets a single selected placeholder and the
                // parameter scan is skipped.
                AddPlaceHolderComboBoxItem(StringTable.GetText144());
                return;
            }

            // Gathers matches from all samples; the code below merges duplicates by name, keeping
            // the first seen, then sorts by name. Two samples that both carry a parameter named
            // Offset give one Offset item.
            List<ParamItem> paramItemsUpdate = new List<ParamItem>();
            foreach (Element elem in filterElems)
            {
                if (elem == null) continue;

                foreach (Parameter param in elem.Parameters)
                {
                    // skip non-supported params
                    bool svcParam = false;
                    // A parameter whose check throws counts as unsupported and is skipped, so one
                    // failing parameter does not stop the rebuild.
                    try
                    {
                        svcParam = MarkerService.IsEditableLengthParameter(param);
                    }
                    catch (Exception) { }
                    if (!svcParam) continue;

                    // Only the name and the storage type as its int value are kept; Name is null
                    // when the parameter has no definition.
                    ParamItem paramCopy = new ParamItem
                    {
                        Name = param.Definition?.Name,
                        Type = (int)param.StorageType,
                    };

                    paramItemsUpdate.Add(paramCopy);
                }
            }

            // warning the user
            if (paramItemsUpdate.Count == 0)
            {
                // Sample elements exist but none has a supported parameter, so a different
                // placeholder text is shown.
                AddPlaceHolderComboBoxItem(StringTable.GetText145());
            }
            else
            {
                // remove duplicates by name
                paramItemsUpdate = paramItemsUpdate
                    .GroupBy(x => x.Name)
                    .Select(x => x.First())
                    .OrderBy(i => i.Name)
                    .ToList();

                // populcate comboboxes
                XParams = new ObservableCollection<ParamItem>(paramItemsUpdate.DeepCopy());
                // Each list gets its own copies; if X, Y and Z shared items, choosing a parameter
                // in one list would set the IsSelected flag seen by the other two.
                YParams = new ObservableCollection<ParamItem>(paramItemsUpdate.DeepCopy());
                ZParams = new ObservableCollection<ParamItem>(paramItemsUpdate.DeepCopy());

                // Restores the earlier choices by name; a name that is no longer present yields a
                // null selection.
                SelectedXParam = XParams.Where(x => x.Name == currentXParamName).FirstOrDefault();
                SelectedYParam = YParams.Where(x => x.Name == currentYParamName).FirstOrDefault();
                SelectedZParam = ZParams.Where(x => x.Name == currentZParamName).FirstOrDefault();

                if (SelectedXParam != null) SelectedXParam.IsSelected = true;
                if (SelectedYParam != null) SelectedYParam.IsSelected = true;
                if (SelectedZParam != null) SelectedZParam.IsSelected = true;
            }
        }

        /// <summary>
        /// Replaces X, Y and Z with one flagged placeholder each, kept as separate copies, and
        /// selects them. Because the placeholder is flagged, the next rebuild reads its text as the
        /// earlier choice, which then matches only a parameter with that name.
        /// </summary>
        public void AddPlaceHolderComboBoxItem(string text)
        {
            ParamItem placeholder = new ParamItem() { Name = text, IsSelected = true };

            XParams = new ObservableCollection<ParamItem>() { placeholder.DeepCopy() };
            YParams = new ObservableCollection<ParamItem>() { placeholder.DeepCopy() };
            ZParams = new ObservableCollection<ParamItem>() { placeholder.DeepCopy() };

            SelectedXParam = XParams.First();
            SelectedYParam = YParams.First();
            SelectedZParam = ZParams.First();
        }

        #region Commands - overview level buttons

        /// <summary>
        /// Inserts a copy of the bridge passed as the command parameter right after it in the
        /// active document's collection. If that bridge is not in the collection, IndexOf gives -1,
        /// so the copy goes in at index 0.
        /// </summary>
        public void Duplicate(object parameter)
        {
            ParameterBridgeItem bridge = parameter as ParameterBridgeItem;
            int bridgeInd = App.ActiveDocData.ParamBridgesVM.ParamBridgeCollection.IndexOf(bridge) + 1;
            App.ActiveDocData.ParamBridgesVM.ParamBridgeCollection.Insert(bridgeInd, Clone(bridge));
        }

        /// <summary>
        /// Categories, parameter lists and filters go through DeepCopy, while BasePoints and
        /// ElemRefTypes are shared by reference and hold enum values with no flags. The filter list
        /// built by the constructor's UpdateFilters call is replaced by the copied one in the
        /// initializer.
        /// </summary>
        internal ParameterBridgeItem Clone(ParameterBridgeItem bridge)
        {
            // keeps the category selection from rebuilding the parameter lists
            App.IsLoadingDocument = true;

            ParameterBridgeItem newbridge = new ParameterBridgeItem(null)
            {
                Enabled = bridge.Enabled,
                UseFilters = bridge.UseFilters,

                XParams = new ObservableCollection<ParamItem>(bridge.XParams.ToList().DeepCopy()),
                YParams = new ObservableCollection<ParamItem>(bridge.YParams.ToList().DeepCopy()),
                ZParams = new ObservableCollection<ParamItem>(bridge.ZParams.ToList().DeepCopy()),

                CatCollection = new ObservableCollection<CatItem>(bridge.CatCollection.ToList().DeepCopy()),

                BasePoints = bridge.BasePoints,
                ElemRefTypes = bridge.ElemRefTypes,

                MarkerTypeName = bridge.MarkerTypeName,
                MarkerFamilyName = bridge.MarkerFamilyName,
                SelectedIdInts = bridge.SelectedIdInts.ToList(),

                Filters = new ObservableCollection<FilterItem>(bridge.Filters.ToList().DeepCopy())
            };

            // get the name of the current selections
            string catName = bridge.CatCollection.Where(x => x.IsSelected).FirstOrDefault()?.Name;
            // Choices are read from the source's item flags rather than its Selected* properties,
            // then matched in the copy by name.
            string xParamName = bridge.XParams.Where(x => x.IsSelected).FirstOrDefault()?.Name;
            string yParamName = bridge.YParams.Where(x => x.IsSelected).FirstOrDefault()?.Name;
            string zParamName = bridge.ZParams.Where(x => x.IsSelected).FirstOrDefault()?.Name;
            string filterName = bridge.Filters.Where(x => x.IsSelected).FirstOrDefault()?.Name;

            // sync selected items between two bridges
            newbridge.SelectedCat = newbridge.CatCollection.Where(x => x.Name == catName).FirstOrDefault();
            newbridge.SelectedXParam = newbridge.XParams.Where(x => x.Name == xParamName).FirstOrDefault();
            newbridge.SelectedYParam = newbridge.YParams.Where(x => x.Name == yParamName).FirstOrDefault();
            newbridge.SelectedZParam = newbridge.ZParams.Where(x => x.Name == zParamName).FirstOrDefault();
            newbridge.SelectedFilter = newbridge.Filters.Where(x => x.Name == filterName).FirstOrDefault();
            newbridge.SelectedBasePoint = newbridge.BasePoints.Where(x => x == bridge.SelectedBasePoint).FirstOrDefault();
            newbridge.SelectedElemRef = newbridge.ElemRefTypes.Where(x => x == bridge.SelectedElemRef).FirstOrDefault();

            // update the item selection states
            newbridge.CatCollection.ToList().ForEach(x => x.IsSelected = newbridge.SelectedCat?.Name == x.Name);
            // Rewrites every copied flag so that only items named like the new selection stay
            // flagged, and a null selection clears all flags in that list. For example, a source X
            // choice of Offset leaves only Offset flagged in the copy.
            newbridge.XParams.ToList().ForEach(x => x.IsSelected = newbridge.SelectedXParam?.Name == x.Name);
            newbridge.YParams.ToList().ForEach(x => x.IsSelected = newbridge.SelectedYParam?.Name == x.Name);
            newbridge.ZParams.ToList().ForEach(x => x.IsSelected = newbridge.SelectedZParam?.Name == x.Name);
            newbridge.Filters.ToList().ForEach(x => x.IsSelected = newbridge.SelectedFilter?.Name == x.Name);

            // return to normal
            App.IsLoadingDocument = false;

            // With App.IsLoadingDocument back to false, later category picks on either bridge
            // rebuild their lists again.
            return newbridge;
        }

        /// <summary>
        /// Removes the bridge passed as the command parameter from the active document's
        /// collection, but keeps at least one: with a single bridge left, it shows a warning and
        /// returns.
        /// </summary>
        public void Delete(object parameter)
        {
            if (App.ActiveDocData.ParamBridgesVM.ParamBridgeCollection.Count == 1)
            {
                string message = StringTable.GetText146();
                MessageBox.Show(message, StringTable.GetText147(), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            ParameterBridgeItem bridge = parameter as ParameterBridgeItem;
            // A bridge that is not in the collection is left alone, because
            // ObservableCollection.Remove then returns false.
            App.ActiveDocData.ParamBridgesVM.ParamBridgeCollection.Remove(bridge);
        }

        #endregion

        #endregion
    }
}
