/*
 * Holds the add-in's per-document settings and moves them to and from an XML file. The main
 * constructor builds the view models, with either one fresh parameter bridge or each saved bridge
 * rebuilt against the current categories. Save writes the whole object with XmlSerializer. Load
 * first reads the file as an XmlDocument and checks its root and stored AppName against the active
 * document's data, then deserializes it. XmlIgnore properties are not stored, so Load recreates
 * ParamsVM and RvbUtils takes its initializer value.
 */
using RvLiveCoordinates.ViewModels;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Linq;
using Resources;

namespace RvLiveCoordinates.DataModels
{
    [Obfuscation(Exclude = true)]
    public class DocData
    {
        #region Properties

        [Obfuscation(Exclude = true)]
        public string AppName { get; set; }

        [Obfuscation(Exclude = true)]
        public bool Executed { get; set; }

        [Obfuscation(Exclude = true)]
        public ParamBridgesViewModel ParamBridgesVM { get; set; }

        [Obfuscation(Exclude = true)]
        public OptionViewModel OptionsVM { get; set; }

        [Obfuscation(Exclude = true)]
        [XmlIgnore]
        public ParamsViewModel ParamsVM { get; set; }

        [Obfuscation(Exclude = true)]
        [XmlIgnore]
        public Licensing.AddinLicense RvbUtils { get; set; } = App.Context;

        #endregion

        #region Constructor

        public DocData(ObservableCollection<CatItem> catData, List<ParameterBridgeItem> savedBridges = null, bool liveUpate = true, bool updateOnOpened = false)
        {
            // Load rejects a file whose stored AppName differs from the active document's, so this
            // value ties saved files to the product.
            AppName = App.Context.ProductName;
            ParamsVM = new ParamsViewModel();
            OptionsVM = new OptionViewModel(liveUpate, updateOnOpened);

            List<ParameterBridgeItem> bridges = new List<ParameterBridgeItem>();

            // With nothing saved, the starting point is a single bridge built from the categories.
            if (savedBridges == null)
            {
                var bridge = new ParameterBridgeItem(catData);
                bridges.Add(bridge);
            }
            else
            {
                // Each saved bridge is rebuilt against the current categories. Selections are
                // looked up in the new bridge's own lists, so the chosen objects are members of
                // those lists. A value with no match, or none saved, becomes null.
                foreach (var bridge in savedBridges)
                {
                    var newBridge = new ParameterBridgeItem(catData);
                    newBridge.Enabled = bridge.Enabled;
                    newBridge.UseFilters = bridge.UseFilters;
                    newBridge.MarkerFamilyName = bridge.MarkerFamilyName;
                    newBridge.MarkerTypeName = bridge.MarkerTypeName;
                    newBridge.SelectedIdInts = bridge.SelectedIdInts;
                    newBridge.SelectedBasePoint = newBridge.BasePoints.Where(x => x == bridge.SelectedBasePoint).FirstOrDefault();
                    newBridge.SelectedElemRef = newBridge.ElemRefTypes.Where(x => x == bridge.SelectedElemRef).FirstOrDefault();
                    newBridge.SelectedCat = newBridge.CatCollection.Where(x => x.IdInt == bridge.SelectedCat?.IdInt).FirstOrDefault();
                    newBridge.SelectedXParam = newBridge.XParams.Where(x => x.Name == bridge.SelectedXParam?.Name).FirstOrDefault();
                    newBridge.SelectedYParam = newBridge.YParams.Where(x => x.Name == bridge.SelectedYParam?.Name).FirstOrDefault();
                    newBridge.SelectedZParam = newBridge.ZParams.Where(x => x.Name == bridge.SelectedZParam?.Name).FirstOrDefault();
                    // When no filter was saved, the new bridge keeps whatever filter its own
                    // constructor set.
                    if (bridge.SelectedFilter != null)
                        newBridge.SelectedFilter = newBridge.Filters.Where(x => x.Name == bridge.SelectedFilter.Name).FirstOrDefault();

                    // Flag the matched objects so each IsSelected agrees with the Selected
                    // properties. For example, a saved category with IdInt 5 flags the new item
                    // with IdInt 5. If no item has that id, SelectedCat is null and nothing is
                    // flagged.
                    if (newBridge.SelectedCat != null) newBridge.SelectedCat.IsSelected = true;
                    if (newBridge.SelectedXParam != null) newBridge.SelectedXParam.IsSelected = true;
                    if (newBridge.SelectedYParam != null) newBridge.SelectedYParam.IsSelected = true;
                    if (newBridge.SelectedZParam != null) newBridge.SelectedZParam.IsSelected = true;
                    if (newBridge.SelectedFilter != null) newBridge.SelectedFilter.IsSelected = true;

                    bridges.Add(newBridge);
                }
            }

            ParamBridgesVM = new ParamBridgesViewModel(new ObservableCollection<ParameterBridgeItem>(bridges));
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the object in Load. The
        /// serializer then fills the stored properties.
        /// </summary>
        public DocData()
        {

        }
        #endregion

        [Obfuscation(Exclude = true)]
        public void Save(string filename)
        {
            // The using block closes the file after writing, so a later Load can open it.
            using (var writer = new StreamWriter(filename))
            {
                var serializer = new XmlSerializer(typeof(DocData));
                serializer.Serialize(writer, this);
            };
        }

        [Obfuscation(Exclude = true)]
        public static DocData Load(string filename)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources referenced in the file are not fetched during
            // parsing.
            doc.XmlResolver = null;
            doc.Load(filename);
            // A file without this root node, or whose root has no first child, returns null before
            // any deserializing.
            var root = doc.SelectSingleNode(StringTable.GetText121());
            if (root == null) return null;

            // The root's first child is read as the stored AppName and must match the active
            // document's AppName exactly.
            var AppName = root.FirstChild;
            if (AppName == null) return null;

            else if (AppName.InnerText != App.ActiveDocData.AppName) return null;

            else
            {
                using (var reader = new StreamReader(filename))
                {
                    var serializer = new XmlSerializer(typeof(DocData));
                    var data = serializer.Deserialize(reader) as DocData;
                    // ParamsVM is XmlIgnore, so it is rebuilt before the data is returned.
                    data.ParamsVM = new ParamsViewModel();
                    return data;
                }
            }
        }
    }
}
