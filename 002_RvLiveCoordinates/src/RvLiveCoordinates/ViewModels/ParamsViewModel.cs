using System.Collections.ObjectModel;
using System.Reflection;
using Autodesk.Revit.DB;
using CoordinateUpdaters;
using Resources;
using RvLiveCoordinates.DataModels;

namespace RvLiveCoordinates.ViewModels
{
    [Obfuscation(Exclude = true)]
    public class ParamsViewModel
    {
        /// <summary>
        /// The coordinate parameters of the add-in's shared parameter file; BindSharedParameters
        /// binds the ones checked.
        /// </summary>
        public ObservableCollection<ParamItem> Parameters { get; set; } = new ObservableCollection<ParamItem>();

        public ParamsViewModel()
        {
            DefinitionFile defFile = SharedParameterFiles.OpenSharedParameterFile(out string oldPath);
            foreach (DefinitionGroup grp in defFile.Groups)
            {
                if (grp.Name != StringTable.GetText050()) continue;
                foreach (Definition def in grp.Definitions)
                    Parameters.Add(new ParamItem { Name = def.Name });
            }
            App.Context.RevitApplication.SharedParametersFilename = oldPath;
        }
    }
}
