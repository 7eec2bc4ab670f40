/*
 * Runs when the place-markers command is invoked: it stores the current Revit application and
 * document in App.Context, stops on a Revit version mismatch, checks the license, and for a
 * project document opens the place-markers window. Window state is kept per document key, so later
 * runs on the same document reuse it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DocumentKeys;
using Operations;
using ParamBridgeDialogs;
using Resources;
using RvLiveCoordinates.CoordinateLinks;


namespace RvLiveCoordinates {
    [Transaction(TransactionMode.Manual)]
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class PlaceMarkersCommand : IExternalCommand {
        /// <summary>
        /// Returns Failed on a version mismatch or exception; with no valid license or trial it
        /// returns Succeeded without opening a window.
        /// </summary>
        public virtual Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
            try {
                UIApplication uiApp = commandData.Application;
                App.Context.UiApplication = uiApp;
                App.Context.RevitApplication = uiApp.Application;
                App.Context.ActiveDocument = uiApp.ActiveUIDocument.Document;
                App.Context.ActiveUiDocument = new UIDocument(App.Context.ActiveDocument);

                // The stored release must equal the trimmed Revit version number, otherwise the
                // command stops.
                if (App.Context.Release != App.Context.RevitApplication.VersionNumber.Trim()) {
                    TaskDialog.Show(StringTable.GetText027(), StringTable.GetText028());
                    return Result.Failed;
                }

                // The license is rechecked only when no earlier check returned ValidLicence or
                // ValidTrial, so an accepted result is not checked twice.
                if (App.Context.LicenseStatus != GardaTra.Components.LicCheckResult.ValidLicence
                    && App.Context.LicenseStatus != GardaTra.Components.LicCheckResult.ValidTrial) {
                    App.Context.CheckLicense();
                }

                if (App.Context.LicenseStatus == GardaTra.Components.LicCheckResult.ValidLicence
                    || App.Context.LicenseStatus == GardaTra.Components.LicCheckResult.ValidTrial) {
                    RunProgram();
                }

                return Result.Succeeded;
            } catch (Exception e) {
                ExceptionExtensions.LogError(e);
                return Result.Failed;
            }
        }

        private void RunProgram() {
            Document doc = App.Context.ActiveDocument;

            // Family documents are refused before any state is created.
            if (doc.IsFamilyDocument) {
                MessageBox.Show(StringTable.GetText023());
                return;
            }

            string title = DocumentHelper.GetDocumentKey(doc);
            Dictionary<string, DocumentState> dataEntryDict = App.PartStatesByKey;

            // On the first run for a document a new state is made, taking its base point from the
            // first stored bridge item if document data exists; later runs reuse the stored state.
            if (!dataEntryDict.TryGetValue(title, out DocumentState entry)) {
                entry = new DocumentState();

                if (App.DocDataByKey.TryGetValue(title, out RvLiveCoordinates.DataModels.DocData data)) {
                    RvLiveCoordinates.DataModels.ParameterBridgeItem paramBridgeItem = data.ParamBridgesVM
                        .ParamBridgeCollection.FirstOrDefault();

                    if (paramBridgeItem != null) {
                        entry.BasePoint = paramBridgeItem.SelectedBasePoint;
                    }
                }

                dataEntryDict[title] = entry;
            }

            PlaceMarkersWindow win = new PlaceMarkersWindow(entry);
            App.Context.ShowWindow(win, false);
        }
    }
}
