/*
 * Writes stored coordinate parameter values back into element geometry, and places family
 * instances at typed coordinates, each inside one Revit transaction. Both public methods fetch or
 * create the per-document CoordinateParameterWriter cached in App.DocWatchers and refresh its
 * transforms. They then open the progress broker and collect ResultItem entries, which go to
 * MarkerService.ShowResults after the transaction is committed and progress is released.
 * MoveElements reads X/Y/Z parameters from each element linked by a parameter bridge.
 * Point-located elements move at once, while line-located elements only record endpoints in
 * MovedEndpoints, which a second pass turns into new lines. PlaceFamilyInstances converts
 * display-unit input into internal units before placement.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using CoordinateUpdaters;
using Filters;
using PointModels;
using Resources;
using RvLiveCoordinates;
using RvLiveCoordinates.Components;
using RvLiveCoordinates.DataModels;
using GardaTra.DataModels;

namespace Operations
{
    using App = RvLiveCoordinates.App;

    public static class ElementOperations
    {
        /// <summary>
        /// Walks every bridge and its elements in bridge order. With MoveItemScope.Selected only
        /// the currently selected elements are touched; otherwise all collected elements are. Line
        /// elements that reach endpoint collection get their result entries from the second pass,
        /// not from this loop.
        /// </summary>
        public static void MoveElements(MoveItemScope scope)
        {
            Document doc = App.Context.ActiveDocument;

            // One writer per project reference key is created on first use and reused by later
            // calls, so App.DocWatchers is state shared across commands.
            string key = doc.ProjectReferenceKey();
            if (!App.DocWatchers.TryGetValue(key, out CoordinateParameterWriter settings))
            {
                settings = new CoordinateParameterWriter(doc);
                App.DocWatchers[key] = settings;
            }
            // Transforms are recomputed and caches cleared on every call, before any
            // ConvertToCoordinateSpace below, so a reused writer does not convert with values left
            // from an earlier run.
            settings.ComputeTransforms(doc);
            settings.ClearCaches();

            var paramBridgeList = App.ActiveDocData.ParamBridgesVM.ParamBridgeCollection.ToList();
            // The result is indexed in parallel with paramBridgeList: elementsInBridges[bi] holds
            // the elements of bridge bi. The total count sizes the progress bar.
            var elementsInBridges = ElementReferenceExtensions.CollectElementsPerItem(paramBridgeList, false, null, out int totalElementCount);

            var progressService = Licensing.AddinLicense.Broker;
            progressService.Open(App.Context, StringTable.GetText039(), totalElementCount, StringTable.GetText040(), null, null);

            List<ElementId> elementId = null;
            // For any other scope elementId stays null, which the filter below reads as "process
            // every element".
            if (scope == MoveItemScope.Selected) elementId = App.Context.ActiveUiDocument.Selection.GetElementIds().ToList();
            var resultCollection = new List<ResultItem>();
            using (Transaction tr = new Transaction(doc, StringTable.GetText105()))
            {
                tr.Start();

                // Keyed by element id so that endpoints from different bridges accumulate on one
                // entry before any curve is rebuilt, for example one bridge setting StartPoint and
                // another setting EndPoint.
                var voidedElements = new Dictionary<ElementId, MovedEndpoints>();

                for (int bi = 0; bi < paramBridgeList.Count; bi++)
                {
                    if (progressService.HasFinished()) break;

                    var item = paramBridgeList[bi];

                    foreach (var el in elementsInBridges[bi])
                    {
                        if (progressService.GetStatus(string.Format(StringTable.GetText041(), el.Id)) == Codes.LayoutKind.Fifth)
                        {
                            // This break leaves only the inner loop; the outer loop then stops at
                            // its HasFinished check, and the transaction still commits what was
                            // already done.
                            break;
                        }

                        if (elementId != null && !elementId.Contains(el.Id)) continue;

                        ResultItem resultItem = el.GetResultItem();

                        // Raw parameter doubles in internal units; null when the element lacks any
                        // of the three bridge parameters, which is reported as an error.
                        XYZ point = el.GetXYZ(doc, item);
                        if (point == null)
                        {
                            resultItem.ResultType = ResultOutcome.Error;
                            resultItem.Result = StringTable.GetText106();
                            resultCollection.Add(resultItem);
                            continue;
                        }

                        // Any base element id the helper reports is deleted here, before the null
                        // check on the old location.
                        XYZ oldLocation = ElementReferenceExtensions.GetReferencePoint(el, item, out ElementId baseElemId);
                        if (baseElemId != null) doc.Delete(new List<ElementId> { baseElemId });

                        if (oldLocation == null)
                        {
                            resultItem.ResultType = ResultOutcome.Error;
                            resultItem.Result = StringTable.GetText107();
                            resultCollection.Add(resultItem);
                            continue;
                        }

                        // get project base point location
                        point = settings.ConvertToCoordinateSpace(point, item.SelectedBasePoint);

                        // Point-located elements move immediately by the difference between target
                        // and current location. Elements whose Location is neither a point nor a
                        // curve fall through both branches and add no result.
                        if (el.Location is LocationPoint)
                        {
                            // get move difference and set new location
                            XYZ diffPoint = point - oldLocation;
                            // A shift shorter than ShortCurveTolerance counts as already in place:
                            // the element is reported Neutral with the unchanged message and is
                            // not moved.
                            if (diffPoint.GetLength() < App.Context.RevitApplication.ShortCurveTolerance)
                            {
                                resultItem.ResultType = ResultOutcome.Neutral;
                                resultItem.Result = StringTable.GetText108();
                                resultCollection.Add(resultItem);
                                continue;
                            }
                            try
                            {
                                // MoveElement failures are caught per element, so a failing
                                // element records an Error result and the loop goes on with the
                                // rest.
                                ElementTransformUtils.MoveElement(doc, el.Id, diffPoint);
                                resultItem.ResultType = ResultOutcome.Neutral;
                                resultItem.Result = StringTable.GetText109();
                                resultCollection.Add(resultItem);
                            }
                            catch (Exception x)
                            {
                                resultItem.ResultType = ResultOutcome.Error;
                                resultItem.Result = StringTable.GetText110() + x.Message;
                                Debug.WriteLine(x.Message);
                                resultCollection.Add(resultItem);
                            }
                        }
                        else if (el.Location is LocationCurve locationCurve)
                        {
                            // Only straight lines are handled; other curve types get an error
                            // result at once and never reach the endpoint pass.
                            if (!(locationCurve.Curve is Line curve))
                            {
                                resultItem.ResultType = ResultOutcome.Error;
                                resultItem.Result = StringTable.GetText111();
                                resultCollection.Add(resultItem);
                                continue;
                            }

                            if (!voidedElements.TryGetValue(el.Id, out MovedEndpoints item2))
                            {
                                item2 = new MovedEndpoints();
                                voidedElements[el.Id] = item2;
                            }

                            // The bridge's reference type picks which slot the converted point
                            // fills. Any other ElemRefType value records nothing, and a later
                            // bridge writing the same slot overwrites the earlier value.
                            ElemRefType elemRef = item.SelectedElemRef;
                            if (elemRef == ElemRefType.StartPoint) item2.StartPoint = point;
                            else if (elemRef == ElemRefType.EndPoint) item2.EndPoint = point;
                            else if (elemRef == ElemRefType.LowerEndPoint) item2.LowerEndPoint = point;
                            else if (elemRef == ElemRefType.UpperEndPoint) item2.UpperEndPoint = point;
                        }
                    }
                }

                // void LocationCurve .Curve
                foreach (var kvp in voidedElements)
                {
                    // Second pass: an element is rebuilt only when a complete start/end pair or
                    // lower/upper pair was collected. Start/end wins if both pairs exist, and an
                    // entry with only one endpoint of each pair produces no result at all.
                    XYZ end = kvp.Value.EndPoint;
                    XYZ start = kvp.Value.StartPoint;
                    XYZ lower = kvp.Value.LowerEndPoint;
                    XYZ upper = kvp.Value.UpperEndPoint;

                    Element elem = doc.GetElement(kvp.Key);
                    ResultItem resultItem = elem.GetResultItem();
                    if (start != null && (end != null))
                    {
                        // Endpoints closer than ShortCurveTolerance cannot form a line, so this is
                        // reported as an error before Line.CreateBound is tried.
                        if (start.DistanceTo(end) < App.Context.RevitApplication.ShortCurveTolerance)
                        {
                            resultItem.ResultType = ResultOutcome.Error;
                            resultItem.Result = StringTable.GetText112();
                            resultCollection.Add(resultItem);
                            continue;
                        }
                        Line newLine = Line.CreateBound(start, end);

                        // Elements with no LocationCurve, or whose curve is not a Line, are
                        // skipped with no result entry.
                        LocationCurve locationCurve = elem.Location as LocationCurve;
                        Curve curve = locationCurve?.Curve;
                        if (curve == null)
                        {
                            continue;
                        }

                        if (!(locationCurve.Curve is Line oldLine))
                        {
                            continue;
                        }

                        XYZ oldStartPoint = oldLine.GetEndPoint(0);
                        XYZ oldEndPoint = oldLine.GetEndPoint(1);

                        // check if new curve coordinates are still the same
                        if (oldStartPoint.IsAlmostEqualTo(start) && oldEndPoint.IsAlmostEqualTo(end))
                        {
                            resultItem.ResultType = ResultOutcome.Neutral;
                            resultItem.Result = StringTable.GetText108();
                            resultCollection.Add(resultItem);
                            continue;
                        }

                        try
                        {
                            // A rejected curve assignment becomes an Error result carrying the
                            // exception message instead of aborting the transaction.
                            locationCurve.Curve = newLine;
                            resultItem.ResultType = ResultOutcome.Neutral;
                            resultItem.Result = StringTable.GetText109();
                            resultCollection.Add(resultItem);
                        }
                        catch (Exception x)
                        {
                            resultItem.ResultType = ResultOutcome.Error;
                            resultItem.Result = StringTable.GetText113() + x.Message + StringTable.GetText114();
                            resultCollection.Add(resultItem);
                        }

                    }
                    else if (lower != null && (upper != null))
                    {
                        if (lower.DistanceTo(upper) < App.Context.RevitApplication.ShortCurveTolerance)
                        {
                            resultItem.ResultType = ResultOutcome.Error;
                            resultItem.Result = StringTable.GetText112();
                            resultCollection.Add(resultItem);
                            continue;
                        }
                        LocationCurve locationCurve = elem.Location as LocationCurve;
                        if (!(locationCurve?.Curve is Line oldLine))
                        {
                            continue;
                        }

                        XYZ oldLower = oldLine.GetEndPoint(0);
                        XYZ oldUpper = oldLine.GetEndPoint(1);

                        // Lower and upper carry no direction, so the new line keeps the old
                        // orientation. For example, if old endpoint 0 is at Z=10 and endpoint 1 is
                        // at Z=0, the flag is false and the new line runs from upper to lower.
                        // Equal Z values leave the flag null, which takes the same branch as
                        // false.
                        bool? lowerAtFirstSlot = null;
                        if (oldLower.Z < oldUpper.Z) lowerAtFirstSlot = true;
                        else if (oldLower.Z > oldUpper.Z) lowerAtFirstSlot = false;

                        var lowerPoint = lowerAtFirstSlot == true ? lower : upper;
                        var upperPoint = lowerAtFirstSlot == true ? upper : lower;

                        // check if new curve coordinates are still the same
                        if (lowerPoint.IsAlmostEqualTo(oldLower) && upperPoint.IsAlmostEqualTo(oldUpper))
                        {
                            resultItem.ResultType = ResultOutcome.Neutral;
                            resultItem.Result = StringTable.GetText108();
                            resultCollection.Add(resultItem);
                            continue;
                        }

                        Line newLine = Line.CreateBound(lowerPoint, upperPoint);

                        try
                        {
                            locationCurve.Curve = newLine;
                            resultItem.ResultType = ResultOutcome.Neutral;
                            resultItem.Result = StringTable.GetText109();
                            resultCollection.Add(resultItem);
                        }
                        catch (Exception x)
                        {
                            resultItem.ResultType = ResultOutcome.Error;
                            resultItem.Result = StringTable.GetText113() + x.Message + StringTable.GetText114();
                            resultCollection.Add(resultItem);
                        }
                    }
                }
                // All moves, curve rewrites and deletions made above become one undo step under
                // the transaction name.
                tr.Commit();
            }

            progressService.Release();
            MarkerService.ShowResults(resultCollection);
        }

        /// <summary>
        /// Family instances are named by their type's full name; other elements use Element.Name.
        /// Category stays null for elements that have no category.
        /// </summary>
        private static ResultItem GetResultItem(this Element elem)
        {
            string name = elem.Name;
            if (elem is FamilyInstance)
            {
                var symbol = elem.Document.GetElement(elem.GetTypeId()) as FamilySymbol;
                name = symbol.FullName();
            }
            var result = new ResultItem
            {
                Name = name,
                Id = elem.Id.IntegerValue,
                Category = elem.Category?.Name
            };
            return result;
        }

        /// <summary>
        /// Builds the target point from the three parameters the bridge names, read as doubles in
        /// internal units; returns null if any of them is absent on the element.
        /// </summary>
        private static XYZ GetXYZ(this Element elem, Document doc, ParameterBridgeItem paramBridge)
        {
            Parameter parameter = elem.LookupParameter(paramBridge.SelectedXParam?.Name);
            Parameter parameter2 = elem.LookupParameter(paramBridge.SelectedYParam?.Name);
            Parameter parameter3 = elem.LookupParameter(paramBridge.SelectedZParam?.Name);
            if (parameter == null || parameter2 == null || parameter3 == null) return null;

            XYZ point = new XYZ(
                parameter.AsDouble(),
                parameter2.AsDouble(),
                parameter3.AsDouble());

            return point;
        }

        /// <summary>
        /// Places one instance of symbol per input coordinate, each read in the project's display
        /// length unit relative to coordinateBase. Every input row yields exactly one ResultItem,
        /// whether or not placement succeeds.
        /// </summary>
        public static void PlaceFamilyInstances(List<XYZ> inputCoordinates, CoordinateBase coordinateBase, FamilySymbol symbol)
        {
            Document doc = App.Context.ActiveDocument;

            string key = doc.ProjectReferenceKey();
            if (!App.DocWatchers.TryGetValue(key, out CoordinateParameterWriter settings))
            {
                settings = new CoordinateParameterWriter(doc);
                App.DocWatchers[key] = settings;
            }
            settings.ComputeTransforms(doc);
            settings.ClearCaches();

            var cnt = inputCoordinates.Count;

            var progressService = Licensing.AddinLicense.Broker;
            progressService.Open(App.Context, StringTable.GetText039(), cnt, StringTable.GetText040(), null, null);

            var resultCollection = new List<ResultItem>();
            using (Transaction tr = new Transaction(doc, StringTable.GetText115()))
            {
                tr.Start();

                // A symbol must be active before instances of it can be created; activating it
                // changes the document, so it happens inside the transaction.
                if (!symbol.IsActive) symbol.Activate();

                for (int i = 0; i < inputCoordinates.Count; i++)
                {
                    // The row index i and the total cnt go into the status text; a
                    // LayoutKind.Fifth status stops placement of the remaining rows, and rows
                    // already placed are still committed.
                    if (progressService.GetStatus(string.Format(StringTable.GetText116(), i, cnt)) == Codes.LayoutKind.Fifth)
                    {
                        break;
                    }

                    // localCoordinate keeps the value as entered for the result text, while
                    // insertionPoint is converted step by step.
                    XYZ localCoordinate = inputCoordinates[i];
                    XYZ insertionPoint = localCoordinate;
                    // In imperial projects each typed value passes through ToFeetInch, in metric ones
                    // it is converted from the display unit, before being converted into model space.
                    if (doc.DisplayUnitSystem == DisplayUnit.IMPERIAL)
                    {
                        insertionPoint = new XYZ(
                            insertionPoint.X.ToFeetInch(),
                            insertionPoint.Y.ToFeetInch(),
                            insertionPoint.Z.ToFeetInch());
                    }
                    else
                    {
                        DisplayUnitType displayUnits = doc.GetUnits().GetFormatOptions(UnitType.UT_Length).DisplayUnits;
                        insertionPoint = new XYZ(
                            UnitUtils.ConvertToInternalUnits(insertionPoint.X, displayUnits),
                            UnitUtils.ConvertToInternalUnits(insertionPoint.Y, displayUnits),
                            UnitUtils.ConvertToInternalUnits(insertionPoint.Z, displayUnits));
                    }

                    insertionPoint = settings.ConvertToCoordinateSpace(insertionPoint, coordinateBase);

                    // The entry starts as an Error with Id -1 and is only overwritten after
                    // NewFamilyInstance returns. Any exception, swallowed by the empty catch,
                    // therefore leaves the failure entry in place.
                    var resultItem = new ResultItem
                    {
                        Id = -1,
                        Name = symbol.Name,
                        Result = StringTable.GetText117(),
                        Category = symbol.Category.Name,
                        ResultType = ResultOutcome.Error
                    };
                    try
                    {
                        FamilyInstance fi = doc.Create.NewFamilyInstance(
                            insertionPoint,
                            symbol,
                            StructuralType.NonStructural);
                        resultItem.ResultType = ResultOutcome.Neutral;
                        resultItem.Result = localCoordinate.ToDisplayString();
                        resultItem.Id = fi.Id.IntegerValue;
                    }
                    catch
                    {
                        /*ignore*/
                    }

                    resultCollection.Add(resultItem);
                }
                tr.Commit();
            }

            progressService.Release();
            MarkerService.ShowResults(resultCollection);
        }

        /// <summary>
        /// Formats the raw X, Y and Z doubles with the string table pattern, with no unit
        /// conversion.
        /// </summary>
        private static string ToDisplayString(this XYZ point)
        {
            var x = point.X;
            var y = point.Y;
            var z = point.Z;
            return string.Format(StringTable.GetText118(), x, y, z);
        }
    }
}
