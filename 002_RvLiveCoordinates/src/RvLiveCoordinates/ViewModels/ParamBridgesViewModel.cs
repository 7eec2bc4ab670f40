using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using RvLiveCoordinates.DataModels;

namespace RvLiveCoordinates.ViewModels
{
    [Obfuscation(Exclude = true)]
    public class ParamBridgesViewModel
    {
        public ObservableCollection<ParameterBridgeItem> ParamBridgeCollection { get; set; }

        /// <summary>
        /// Family and type names of the active document, used to confirm a marker name that would
        /// make a new type.
        /// </summary>
        [XmlIgnore]
        public List<string> ExistingFamilyTypeNames { get; set; } = new List<string>();

        public ParamBridgesViewModel(ObservableCollection<ParameterBridgeItem> paramBridges)
        {
            ParamBridgeCollection = paramBridges;
        }

        /// <summary>
        /// Parameterless constructor required by XmlSerializer.
        /// </summary>
        public ParamBridgesViewModel() { }

        public void UpdateParamBridges()
        {
            ExistingFamilyTypeNames = new FilteredElementCollector(App.Context.ActiveDocument)
                .OfClass(typeof(FamilySymbol))
                .Cast<FamilySymbol>()
                .Select(x => x.FullName())
                .ToList();
        }
    }
}
