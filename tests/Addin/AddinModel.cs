using System;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Licensing;
using Resources;
using RvLiveCoordinates.Components;
using RvLiveCoordinates.DataModels;
using Xunit;

namespace GardaTra2021.RvLiveCoordinates.Tests.Addin
{
    using App = global::RvLiveCoordinates.App;

    // The add-in keeps its state in statics (App.Context, App.ActiveDocData, caches): one collection, run alone.
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class AddinState { public const string Name = "Add-in static state"; }

    /// <summary>
    /// A stand-in Revit session with one project, joined to the add-in the way its commands do it:
    /// App.Context holds the application, document and UI document; the add-in's shared parameter
    /// file lies in the user app data folder.
    /// </summary>
    public class AddinModel : IDisposable
    {
        public const string SharedParameters =
            "# This is a Revit shared parameter file.\n*META\tVERSION\tMINVERSION\nMETA\t2\t1\n*GROUP\tID\tNAME\nGROUP\t1\t{0}\n" +
            "*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\n" +
            "PARAM\t0c7b8b0e-1f0a-4d3e-9a51-8f6f3b9d2a01\tCoord X\tLENGTH\t\t1\t1\t\t1\n" +
            "PARAM\t0c7b8b0e-1f0a-4d3e-9a51-8f6f3b9d2a02\tCoord Y\tLENGTH\t\t1\t1\t\t1\n";

        public readonly string Dir = Directory.CreateTempSubdirectory("addin-tests").FullName;
        public readonly Application RevitApp = new Application();
        public readonly Document Doc;

        public AddinModel()
        {
            App.Context ??= new AddinLicense("2021", "RvLiveCoordinates", new Version(1, 0, 0),
                StringTable.GetText000(), StringTable.GetText001(), StringTable.GetText002());
            Doc = new Document(RevitApp, "Model", Path.Combine(Dir, "Model.rvt"));
            App.Context.RevitApplication = RevitApp;
            App.Context.ActiveDocument = Doc;
            App.Context.ActiveUiDocument = new UIDocument(Doc);
            App.Context.AppDataRoot = Dir;
            App.IsLoadingDocument = false;
            File.WriteAllText(Path.Combine(Dir, StringTable.GetText148()), string.Format(SharedParameters, StringTable.GetText050()));
        }

        /// <summary>A Generic Model at p with a 2 x 2 x 2 ft box around it and editable length parameters X, Y, Z.</summary>
        public Element AddMarked(XYZ p, Location location = null)
        {
            var e = Doc.AddElement(BuiltInCategory.OST_GenericModel, "Box", location ?? new LocationPoint(p));
            e.AddSolid(p - new XYZ(1, 1, 1), p + new XYZ(1, 1, 1));
            foreach (var n in new[] { "X", "Y", "Z" }) e.AddParameter(n, ParameterType.Length, 0.0);
            return e;
        }

        public static CatItem GenericModels => new CatItem { IdInt = (int)BuiltInCategory.OST_GenericModel, Name = "Generic Models" };

        /// <summary>A bridge as it comes back from storage: category, X/Y/Z names, base and reference type.</summary>
        public static ParameterBridgeItem Bridge(CatItem cat, ElemRefType refType = ElemRefType.InsertionPoint,
            CoordinateBase basis = CoordinateBase.InternalOriginProjectNorth)
        {
            App.IsLoadingDocument = true;
            var item = new ParameterBridgeItem
            {
                Enabled = true, SelectedCat = cat, SelectedElemRef = refType, SelectedBasePoint = basis,
                SelectedXParam = new ParamItem { Name = "X" }, SelectedYParam = new ParamItem { Name = "Y" }, SelectedZParam = new ParamItem { Name = "Z" },
            };
            App.IsLoadingDocument = false;
            return item;
        }

        public void Dispose()
        {
            App.ActiveDocData = null;
            App.IsLoadingDocument = false;
            Directory.Delete(Dir, true);
        }
    }
}
