/*
 * Turns requests from the add-in's windows into Revit work and holds the marker logic behind them.
 * ActionRequestHandler maps a request string to one MarkerService action, and WindowRequestHandler
 * acts on the window it is given, either placing family instances or moving elements.
 * MarkerService.PlaceMarkers calls WriteMarkers, which collects elements per bridge item and runs
 * PlaceMarkersOverride inside one transaction, then saves the bridge settings as an Extensible
 * Storage entity on the project base point. The static Results, PendingIds and ActiveDocument
 * fields, together with App's per-document dictionaries, are shared between that manual path and
 * OnIdling, which reprocesses queued element ids unless live update is switched off for the
 * document.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using CoordinateUpdaters;
using DocumentKeys;
using Hosting;
using Operations;
using ParamBridgeDialogs;
using PointModels;
using ProgressDialogs;
using Resources;
using GardaTra.DataModels;
using RvLiveCoordinates;
using RvLiveCoordinates.DataModels;
using RvLiveCoordinates.ViewModels;


namespace Filters {
    using App = RvLiveCoordinates.App;

    /// <summary>
    /// Compares the request with four StringTable texts and runs the matching MarkerService action;
    /// an unmatched string runs none of them. Any exception is logged and not rethrown.
    /// </summary>
    public class ActionRequestHandler : RequestHandlerBase<string> {
        public override void Handle(UIApplication uiApp, string request) {
            try {
                if (request == StringTable.GetText029()) {
                    MarkerService.PlaceMarkers();
                } else if (request == StringTable.GetText030()) {
                    MarkerService.BindSharedParameters();
                } else if (request == StringTable.GetText031()) {
                    MarkerService.SetSharedParameterFile();
                } else if (request == StringTable.GetText032()) {
                    MarkerService.LoadFamily();
                }

                // Runs after every request, matched or not, so the shared parameter file setting
                // is applied again each time, and twice for the request that sets it directly.
                MarkerService.SetSharedParameterFile();
            } catch (Exception e) {
                ExceptionExtensions.LogError(e);
            }
        }
    }


    /// <summary>
    /// Chooses the work by the window's runtime type; a window of any other type passes through the
    /// switch with no effect, and exceptions are logged.
    /// </summary>
    public class WindowRequestHandler : RequestHandlerBase<Window> {
        public override void Handle(UIApplication uiApp, Window window) {
            try {
                UIDocument uIDoc = uiApp.ActiveUIDocument;
                Document doc = uIDoc.Document;
                Autodesk.Revit.ApplicationServices.Application app = doc.Application;

                switch (window) {
                    case PlaceMarkersWindow placeWin: {
                        PlaceMarkersViewModel viewModel = placeWin.DataContext as PlaceMarkersViewModel;
                        
                        // Each coordinate of the view model becomes a Revit XYZ, keeping the list
                        // order.
                        List<XYZ> xyzCoords = viewModel.XYZCoordinates.Select(p => new XYZ(p.X, p.Y, p.Z)).ToList();
                        // The selected type is fetched again by id from the active document, so
                        // the symbol passed on belongs to that document.
                        FamilySymbol symbol = doc.GetElement(viewModel.SelectedFamilyType.Id) as FamilySymbol;
                        ElementOperations.PlaceFamilyInstances(xyzCoords, viewModel.SelectedCoordinateBase, symbol);
                        break;
                    }
                    
                    case MoveItemsWindow moveWin: {
                        MoveItemsViewModel viewModel = moveWin.DataContext as MoveItemsViewModel;
                        ElementOperations.MoveElements(viewModel.Scope);
                        break;
                    }
                }
            } catch (Exception e) {
                ExceptionExtensions.LogError(e);
            }
        }
    }

    internal class MarkerService {
        public static Document ActiveDocument;
        /// <summary>
        /// Rebuilt by each WriteMarkers call and read afterwards by PlaceMarkers to decide whether
        /// to show the results window.
        /// </summary>
        private static List<GardaTra.DataModels.ResultItem> Results = new List<GardaTra.DataModels.ResultItem>();
        public static string ListFieldName = StringTable.GetText052();
        public static string LiveUpdateFieldName = StringTable.GetText053();
        public static string UpdateOnOpenFieldName = StringTable.GetText054();
        /// <summary>
        /// Joins the fields of one bridge item into a single stored string in GetSchemaAndEntity.
        /// </summary>
        public static char FieldSeparator = '*';
        /// <summary>
        /// Joins the selected id integers inside one of those stored fields.
        /// </summary>
        public static string IntSeparator = StringTable.GetText055();
        public static bool IsBusy;
        /// <summary>
        /// GetOrCreateSchema finds the stored schema by matching this GUID.
        /// </summary>
        private static Guid SchemaGuid = new Guid(StringTable.GetText056());
        private static string SchemaName = StringTable.GetText057();
        private static string VendorId = StringTable.GetText058();
        /// <summary>
        /// Element ids queued for OnIdling, which removes duplicates and clears the queue after one
        /// write.
        /// </summary>
        public static List<ElementId> PendingIds = new List<ElementId>();
        
        public static RequestEvent PendingRequest;
        
        public static Options DefaultOptions = new Options();
        public static Dictionary<int, XYZ> PointCache = new Dictionary<int, XYZ>();


        /// <summary>
        /// Works on the bridge items of the active document data; the enabled check only decides
        /// whether any writing happens.
        /// </summary>
        public static void PlaceMarkers() {
            ActiveDocument = App.Context.ActiveDocument;
            List<ParameterBridgeItem> paramBridgeItemList =
                App.ActiveDocData.ParamBridgesVM.ParamBridgeCollection.ToList();

            // With no enabled bridge item nothing is written, but the settings are still saved to
            // the project by the call below, made after WriteMarkers has refreshed the selected ids.
            if (paramBridgeItemList.Where(a => a.Enabled).Count() == 0) {
                string message = StringTable.GetText033();
                MessageBox.Show(message, StringTable.GetText034(), MessageBoxButton.OK, MessageBoxImage.Warning);
            } else {
                App.IsBusy = true;
                try {
                    WriteMarkers(ActiveDocument, paramBridgeItemList);
                } finally {
                    App.IsBusy = false;
                }
                // Results stays empty when WriteMarkers returned early or found no elements, so no
                // window opens then.
                if (Results.Any()) ShowResults(Results);
            }

            GetSchemaAndEntity(paramBridgeItemList);
        }

        /// <summary>
        /// Generic function to process a list of ParameterBridgeItem and elements and place or move markers
        /// </summary>
        /// <param name="doc">The current document</param>
        /// <param name="paramBridgeItemList">List of ParameterBridgeItem that are source of input parameters</param>
        /// <param name="isAutoProcess">True if this was initiated from the idling event handler</param>
        /// <param name="elemIdsToProcess">Specific list of element ids to try to use params from</param>
        public static void WriteMarkers(Document doc, List<ParameterBridgeItem>
            paramBridgeItemList, bool isAutoProcess = false, ICollection<ElementId> elemIdsToProcess = null) {
            // Clear the results list
            Results.Clear();

            // Recorded before the early return, so OnIdling can find the bridge items for this
            // document even when no ids are processed.
            App.BridgeItemsByDoc[DocumentHelper.GetDocumentKey(doc)] = paramBridgeItemList;

            // Return if elemIdsToProcess are passed and count is 0
            // Basically, skip checking marker params
            if (elemIdsToProcess != null && elemIdsToProcess.Count == 0) return;

            // Returns one element list per bridge item, in the same order as paramBridgeItemList,
            // which PlaceMarkersOverride relies on when it reads groupedElems[i]; elemCount is the
            // total over all lists.
            List<List<Element>> groupedElems =
                ElementReferenceExtensions.CollectElementsPerItem(paramBridgeItemList, isAutoProcess,
                    elemIdsToProcess, out int elemCount);

            // The warning is shown only for a manual run; an idling run with no elements still
            // goes on to the transaction.
            if (elemCount == 0 && !isAutoProcess) {
                string message = StringTable.GetText038();
                MessageBox.Show(message, StringTable.GetText034(), MessageBoxButton.OK, MessageBoxImage.Warning);
            } else {
                var pb = Licensing.AddinLicense.Broker;

                // The progress window is opened only for manual runs, with elemCount as its number
                // of steps.
                if (!isAutoProcess) {
                    pb.Open(App.Context, StringTable.GetText039(), elemCount, StringTable.GetText040());
                }

                // One transaction covers all elements, so a failure rolls back every parameter
                // write together; the progress window is closed either way.
                try {
                    using (Transaction trans = new Transaction(doc, App.IgnoredTransactionName)) {
                        trans.Start();

                        PlaceMarkersOverride(paramBridgeItemList, groupedElems, isAutoProcess,
                            out List<ElementId> newMarkerIds);

                        // Marker ids returned by SetParameterCoordinates are deleted before the
                        // commit, so those markers never remain in the committed document.
                        if (newMarkerIds.Any()) doc.Delete(newMarkerIds);

                        trans.Commit();
                    }
                } finally {
                    if (!isAutoProcess) {
                        pb.Release();
                    }
                }
            }
        }

        /// <summary>
        /// Writes coordinate parameters for each collected element and records one ResultItem per
        /// element. A CoordinateParameterWriter is kept per document key and created on first use,
        /// and newMarkers gathers the marker ids for WriteMarkers to delete.
        /// </summary>
        private static void
            PlaceMarkersOverride(List<ParameterBridgeItem> paramBridgeItemList, List<List<Element>> groupedElems,
                bool isAutoProcess, out List<ElementId> newMarkers) {
            Document doc = ActiveDocument;
            string s_d = DocumentHelper.GetDocumentKey(doc);

            if (!App.DocWatchers.TryGetValue(s_d, out CoordinateParameterWriter docDataEntry)) {
                docDataEntry = new CoordinateParameterWriter(doc);
                App.DocWatchers[s_d] = docDataEntry;
            }

            // Transforms are recomputed and caches cleared on every call, so values from an
            // earlier run are not reused.
            docDataEntry.ComputeTransforms(doc);
            docDataEntry.ClearCaches();

            var pb = Licensing.AddinLicense.Broker;

            newMarkers = new List<ElementId>();

            for (int i = 0; i < paramBridgeItemList.Count; i++) {
                ParameterBridgeItem paramBridgeItem = paramBridgeItemList[i];
                // Checked before each item, so once the broker reports finished the remaining
                // items are skipped; the ids gathered so far are still returned and deleted by
                // WriteMarkers.
                if (pb.HasFinished()) return;

                foreach (Element elem in groupedElems[i]) {
                    if (!isAutoProcess) {
                        if (pb.GetStatus(string.Format(StringTable.GetText041(), elem.Id)) ==
                            Codes.LayoutKind.Fifth) {
                            // Cancelling a step leaves only the current item's loop; the outer
                            // check on HasFinished then ends the remaining items.
                            break;
                        }
                    }

                    // The returned flags supply both the label and the outcome recorded below.
                    StatusFlags result = docDataEntry.SetParameterCoordinates(
                        elem, paramBridgeItem, out ElementId newMarkerId);

                    if (newMarkerId != null) {
                        newMarkers.Add(newMarkerId);
                    }

                    string name = elem.Name;

                    // Get family name
                    if (elem is FamilyInstance) {
                        // For family instances the type's full name replaces the element's own
                        // name in the result.
                        FamilySymbol symbol = elem.Document.GetElement(elem.GetTypeId()) as FamilySymbol;
                        name = symbol.FullName();
                    }

                    // IsFlagged maps to Success and anything else to Failed.
                    Results.Add(new GardaTra.DataModels.ResultItem {
                        Name = name,
                        Result = result.Label,
                        Id = elem.Id.IntegerValue,
                        Category = elem.Category.Name,
                        ResultType = result.IsFlagged
                            ? ResultOutcome.Success
                            : ResultOutcome.Failed
                    });
                }
            }
        }

        /// <summary>
        /// Hands the results to App.Context and opens the results window sorted ascending on one
        /// property. Success and Neutral count as succeeded, Failed and Error as failed: five
        /// successes and two failures give the success text with 5 followed by the failure text
        /// with 2, while zero failures leave only the success part.
        /// </summary>
        public static void ShowResults(List<GardaTra.DataModels.ResultItem> results) {
            App.Context.Results = results;
            List<SortDescription> sortDescriptions = new List<SortDescription> {
                new SortDescription(StringTable.GetText035(), ListSortDirection.Ascending)
            };

            int successCount = results.Count(a => a.ResultType == ResultOutcome.Success || a.ResultType == ResultOutcome.Neutral);
            string title = string.Format(StringTable.GetText036(), successCount);

            int failCount = results.Count(a => a.ResultType == ResultOutcome.Failed || a.ResultType == ResultOutcome.Error);
            if (failCount > 0) title += string.Format(StringTable.GetText037(), failCount);

            ResultWindow resultsWin = new ResultWindow(App.Context, sortDescriptions, title);
            App.Context.ShowWindow(resultsWin, true);
        }

        /// <summary>
        /// Saves the bridge settings and the two option flags into one entity on the project base
        /// point, then refreshes App's per-document dictionaries that OnIdling reads.
        /// </summary>
        private static void GetSchemaAndEntity(List<ParameterBridgeItem> paramBridgeItemList) {
            // Without active document data nothing is stored and the dictionaries are left
            // unchanged.
            if (App.ActiveDocData == null) return;

            List<string> entries = new List<string>();

            foreach (ParameterBridgeItem paramBridgeItem in paramBridgeItemList) {
                // Items with no category are left out of the stored list but stay in the list kept
                // in BridgeItemsByDoc below.
                if (paramBridgeItem.SelectedCat == null) continue;

                // Twelve fields in fixed order: enabled as 1 or 0, category id, base point and
                // element reference enum values, X, Y and Z parameter names, ids joined by
                // IntSeparator, marker family and type names, filter use as 1 or 0, and the filter
                // name.
                List<string> data = new List<string> {
                    Convert.ToInt32(paramBridgeItem.Enabled).ToString(),
                    paramBridgeItem.SelectedCat.IdInt.ToString(),
                    ((int)paramBridgeItem.SelectedBasePoint).ToString(),
                    ((int)paramBridgeItem.SelectedElemRef).ToString(),
                    paramBridgeItem.SelectedXParam.Name,
                    paramBridgeItem.SelectedYParam.Name,
                    paramBridgeItem.SelectedZParam.Name,
                    string.Join(IntSeparator, paramBridgeItem.SelectedIdInts.Select(a => a.ToString())),
                    paramBridgeItem.MarkerFamilyName,
                    paramBridgeItem.MarkerTypeName,
                    Convert.ToInt32(paramBridgeItem.UseFilters).ToString(),
                    paramBridgeItem.SelectedFilter?.Name
                };

                entries.Add(string.Join(FieldSeparator.ToString(), data));
            }

            // Store the schema and data
            Schema schema = GetOrCreateSchema();
            // Setting a new entity replaces any entity of the same schema already on the element,
            // so only the latest settings are kept.
            Entity entity = new Entity(schema);
            Field field = schema.GetField(ListFieldName);
            entity.Set<IList<string>>(field, entries);

            bool liveUpdate = App.ActiveDocData.OptionsVM.LiveUpdate;
            entity.Set(LiveUpdateFieldName, liveUpdate);
            bool updateOnOpened = App.ActiveDocData.OptionsVM.UpdateOnOpened;
            entity.Set(UpdateOnOpenFieldName, updateOnOpened);

            Element baseElement = new FilteredElementCollector(ActiveDocument).OfCategory(BuiltInCategory.OST_ProjectBasePoint)
                .First();

            // Uses its own transaction, separate from the one in WriteMarkers, so the settings are
            // saved even when nothing was written.
            using (Transaction t = new Transaction(App.Context.ActiveDocument, StringTable.GetText042())) {
                t.Start();
                baseElement.SetEntity(entity);
                t.Commit();
            }

            // A copy of the list is stored, so later changes to the caller's list do not alter
            // what OnIdling processes.
            App.BridgeItemsByDoc[DocumentHelper.GetDocumentKey(ActiveDocument)] = paramBridgeItemList.ToList();
            App.EnabledByDoc[DocumentHelper.GetDocumentKey(ActiveDocument)] = liveUpdate;
        }

        /// <summary>
        /// Searches the schemas loaded in the session for SchemaGuid; if none matches it builds
        /// one, or returns null when createIfNone is false.
        /// </summary>
        public static Schema GetOrCreateSchema(bool createIfNone = true) {
            IList<Schema> schemas = Schema.ListSchemas();

            if (schemas != null) {
                foreach (Schema schema in schemas) {
                    if (schema.GUID == SchemaGuid) {
                        return schema;
                    }
                }
            }

            return createIfNone ? BuildSchema() : null;
        }

        /// <summary>
        /// Vendor access limits reading and writing to the add-in with VendorId. The field names
        /// here must match those set in GetSchemaAndEntity: two booleans and one string array.
        /// </summary>
        public static Schema BuildSchema() {
            SchemaBuilder sb = new SchemaBuilder(SchemaGuid);
            sb.SetReadAccessLevel(AccessLevel.Vendor);
            sb.SetWriteAccessLevel(AccessLevel.Vendor);
            sb.SetVendorId(VendorId);
            sb.SetSchemaName(SchemaName);

            FieldBuilder liveUpdateF = sb.AddSimpleField(LiveUpdateFieldName, typeof(bool));
            liveUpdateF.SetDocumentation(StringTable.GetText043());

            FieldBuilder updateOnOpenF = sb.AddSimpleField(UpdateOnOpenFieldName, typeof(bool));
            updateOnOpenF.SetDocumentation(StringTable.GetText044());

            FieldBuilder paramsF = sb.AddArrayField(ListFieldName, typeof(string));
            paramsF.SetDocumentation(StringTable.GetText045());

            return sb.Finish();
        }

        /// <summary>
        /// Unsubscribes itself first, so each subscription gives one run. A document with no
        /// EnabledByDoc entry is treated as enabled, and one with no stored bridge items is
        /// skipped.
        /// </summary>
        public static void OnIdling(object sender, IdlingEventArgs e) {
            App.Context.UiControlledApp.Idling -= OnIdling;

            bool liveUpdate;
            if (App.EnabledByDoc.TryGetValue(DocumentHelper.GetDocumentKey(ActiveDocument), out liveUpdate)) {
                if (!liveUpdate) return;
            }

            if (!App.BridgeItemsByDoc.TryGetValue(DocumentHelper.GetDocumentKey(ActiveDocument),
                    out List<ParameterBridgeItem> paramBridgeItemList)) return;

            // An element queued twice is written once; an empty queue returns before WriteMarkers,
            // which would otherwise clear Results.
            PendingIds = PendingIds.Distinct().ToList();
            if (PendingIds.Count == 0) return;
            WriteMarkers(ActiveDocument, paramBridgeItemList, true, PendingIds);
            // The queue is cleared only after a write, so on the early returns above the queued
            // ids stay for a later call.
            PendingIds.Clear();
        }

        /// <summary>
        /// True only for a writable parameter whose definition has length units and whose value is
        /// stored as a double; a parameter with no definition gives false.
        /// </summary>
        public static bool IsEditableLengthParameter(Parameter param) {
            bool isLengthDef = param.Definition?.UnitType == UnitType.UT_Length;
            return isLengthDef && !param.IsReadOnly && param.StorageType == StorageType.Double;
        }


        /// <summary>
        /// Loads a family from the path given by SharedParameterFiles inside a transaction and
        /// shows one of two messages depending on whether a family was returned.
        /// </summary>
        public static void LoadFamily() {
            Document doc = App.Context.ActiveDocument;
            string familyPath = SharedParameterFiles.GetSharedParameterPath();

            Family family;
            using (Transaction t = new Transaction(doc, StringTable.GetText046())) {
                t.Start();
                doc.LoadFamily(familyPath, new FamilyLoadOptions(), out family);
                t.Commit();
            }

            if (family != null) TaskDialog.Show(StringTable.GetText035(), StringTable.GetText047());
            else TaskDialog.Show(StringTable.GetText035(), StringTable.GetText048());
        }

        /// <summary>
        /// Binds the checked parameters from one named group of the shared parameter file as
        /// instance parameters on every model category that allows bound parameters.
        /// </summary>
        public static void BindSharedParameters() {
            Document doc = App.Context.ActiveDocument;
            Autodesk.Revit.ApplicationServices.Application app = App.Context.RevitApplication;
            CategorySet catSet = app.Create.NewCategorySet();

            foreach (Category cat in doc.Settings.Categories) {
                if (cat.CategoryType != CategoryType.Model || !cat.AllowsBoundParameters) continue;
                catSet.Insert(cat);
            }

            InstanceBinding instanceBind = app.Create.NewInstanceBinding(catSet);

            //Open or Create the SharedData file
            DefinitionFile defFile = SharedParameterFiles.OpenSharedParameterFile(out string _);

            BindingMap bindMap = doc.ParameterBindings;

            List<string> paramNames =
                App.ActiveDocData.ParamsVM.Parameters.Where(a => a.IsChecked).Select(a => a.Name).ToList();

            bool paramBind = false;

            using (Transaction t = new Transaction(doc, StringTable.GetText049())) {
                t.Start();

                foreach (DefinitionGroup grp in defFile.Groups) {
                    if (grp.Name != StringTable.GetText050()) continue;

                    foreach (Definition def in grp.Definitions) {
                        // Definitions already bound are skipped, so running this again adds only
                        // new bindings.
                        if (bindMap.Contains(def)) continue;

                        if (!paramNames.Contains(def.Name)) continue;

                        bindMap.Insert(def, instanceBind, BuiltInParameterGroup.PG_TEXT);
                        paramBind = true;
                    }
                }

                t.Commit();
            }

            // The message appears only when at least one new binding was inserted.
            if (paramBind) TaskDialog.Show(StringTable.GetText035(), StringTable.GetText051());
        }

        /// <summary>
        /// Points Revit's shared parameter file at App.SharedParametersFile; ActionRequestHandler
        /// calls this after every request.
        /// </summary>
        internal static void SetSharedParameterFile() {
            App.Context.RevitApplication.SharedParametersFilename = App.SharedParametersFile;
        }
    }
}
