/*
 * Computes one reference point per Revit element, chosen by the reference type on a
 * ParameterBridgeItem, and gathers the elements each item applies to. GetReferencePoint picks the
 * point from the element's location, bounding box, location-curve ends, solid outline, or a nested
 * marker instance. For mirrored nested instances it first realigns the location curve through
 * FixMirroredCurve. That method may create a family instance and reports its id through an out
 * parameter, so the document must be modifiable when that path runs. Static dictionaries keyed by
 * document key and type id keep levels, reference curves, centroid offsets and unmirrored
 * instances between calls, and nothing here clears them. CollectElementsPerItem and
 * GetElementsForItem draw candidates from the selection, a supplied id set or the whole document,
 * then drop unsuitable categories, box-less elements, stacked-wall members and elements failing an
 * optional parameter filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using DocumentKeys;
using RvLiveCoordinates;
using RvLiveCoordinates.Components;
using RvLiveCoordinates.DataModels;

namespace Operations
{
    using App = RvLiveCoordinates.App;

    public static class ElementReferenceExtensions
    {
        /// <summary>
        /// Returns null when the element has no model bounding box, when a curve-based type meets
        /// an element without a LocationCurve, or when no branch matches; createdId stays null
        /// unless FixMirroredCurve had to create an instance.
        /// </summary>
        public static XYZ GetReferencePoint(this Element element, ParameterBridgeItem item, out ElementId createdId)
        {
            FamilyInstance hostInstance;
            createdId = null;
            // The box check comes before every reference type, including InsertionPoint, so an
            // element without a model bounding box never yields a point.
            BoundingBoxXYZ box = element.get_BoundingBox(null);
            if (box == null) return null;
            var refType = item.SelectedElemRef;
            if (refType == ElemRefType.InsertionPoint)
            {
                return element.GetInsertionPoint();
            }
            XYZ xyz = box.Max;
            XYZ xyz2 = box.Min;
            if (refType == ElemRefType.BoundingBoxCenter)
            {
                // Centre of the box, e.g. Min (0,0,0) and Max (2,4,6) give (1,2,3).
                return (xyz2 + xyz) / 2.0;
            }
            if (refType == ElemRefType.BoundingBoxTopCenter)
            {
                double x = (xyz.X + xyz2.X) / 2.0;
                double y = (xyz.Y + xyz2.Y) / 2.0;
                // Top centre keeps the plan centre and takes Max.Z; with the box above this gives
                // (1,2,6), and the bottom centre below gives (1,2,0).
                double z = xyz.Z; 
                return new XYZ(x, y, z);
            }
            if (refType == ElemRefType.BoundingBoxBottomCenter)
            {
                double x = (xyz.X + xyz2.X) / 2.0;
                double y = (xyz.Y + xyz2.Y) / 2.0;
                double z = xyz2.Z;
                return new XYZ(x, y, z);
            }
            if (refType == ElemRefType.StartPoint || refType == ElemRefType.EndPoint || refType == ElemRefType.UpperEndPoint || refType == ElemRefType.LowerEndPoint)
            {
                LocationCurve locationCurve = element.Location as LocationCurve;
                if (locationCurve == null) return null;
                Curve ref1 = locationCurve.Curve;
                FamilyInstance instance = element as FamilyInstance;
                if (instance != null)
                {
                    // Only a mirrored instance nested in another family gets its curve realigned
                    // before its ends are read; top-level mirrored instances use their curve as
                    // stored.
                    if (instance.SuperComponent != null && instance.Mirrored)
                    {
                        ref1 = ref1.FixMirroredCurve(element as FamilyInstance, out createdId);
                    }
                }
                var start = ref1.GetEndPoint(0);
                var end = ref1.GetEndPoint(1);
                if (refType == ElemRefType.StartPoint)
                {
                    return start;
                }
                if (refType == ElemRefType.EndPoint)
                {
                    return end;
                }
                if (refType == ElemRefType.UpperEndPoint)
                {
                    // On equal heights the upper end resolves to the start, while the lower end
                    // below resolves to the end, so both can return different points for a level
                    // curve.
                    return start.Z >= end.Z ? start : end;
                }
                if (refType == ElemRefType.LowerEndPoint)
                {
                    return end.Z <= start.Z ? end : start;
                }
            }
            if (refType == ElemRefType.SolidCentroid)
            {
                if (!(element is FamilyInstance))
                {
                    var outline = element.GetSolidsOutline(true);
                    if (outline == null) return null;
                    return (outline.MinimumPoint + outline.MaximumPoint) / 2.0;
                }
                // Family-instance solids come from symbol geometry; their box transforms bring the
                // outline into the family's local frame, and the total transform into the model.
                var outline2 = element.GetSolidsOutline(true);
                if (outline2 == null) return null;
                var midPoint = (outline2.MinimumPoint + outline2.MaximumPoint) / 2.0;
                var t = (element as FamilyInstance).GetTotalTransform();
                // The outline midpoint is in the family frame, so the instance's total transform
                // carries it into model coordinates.
                return t.OfPoint(midPoint);
            }
            if (refType == ElemRefType.CachedSolidCentroid)
            {
                if (!(element is FamilyInstance))
                {
                    var outline = element.GetSolidsOutline(true);
                    if (outline == null) return null;
                    return (outline.MinimumPoint + outline.MaximumPoint) / 2.0;
                }
                var p = element as FamilyInstance;
                var ins = p.GetInsertionPoint();
                // Uses the same key format as FixMirroredCurve, but the two write separate
                // dictionaries, so their entries never collide.
                var typeKey = string.Format(Resources.StringTable.GetText119(), DocumentHelper.GetDocumentKey(element.Document), element.GetTypeId());
                Transform tt;
                // The offset from insertion point to solid-bounds centre is computed once per type
                // of a document and reused for every instance of it. This assumes all instances of
                // a type share the same geometry relative to their insertion point.
                if (!(CentroidTranslationCache.TryGetValue(typeKey, out var translation)))
                {
                    var outline = element.GetSolidsOutline(true);
                    if (outline == null) return null;
                    var midPoint = (outline.MinimumPoint + outline.MaximumPoint) / 2.0;
                    var t1 = (element as FamilyInstance).GetTotalTransform();
                    // The insertion point is taken back into the instance's local frame, so the
                    // cached offset mid2Ins is local too, e.g. local insertion (0,0,0) and outline
                    // midpoint (1,0,2) store a translation of (1,0,2).
                    var insMid = t1.Inverse.OfPoint(ins);
                    var mid2Ins = midPoint - insMid;
                    translation = Transform.CreateTranslation(mid2Ins);
                    CentroidTranslationCache[typeKey] = translation; 
                }
                tt = (element as FamilyInstance).GetTotalTransform();
                var finalT = tt.Multiply(translation);
                // Transform.Multiply applies the translation first, so the result is the total
                // transform of (local insertion + cached offset); with the numbers above that is
                // the model image of local point (1,0,2).
                return finalT.OfPoint(tt.Inverse.OfPoint(ins));
            }
            // The pattern binds hostInstance only for family instances; if the marker is not found
            // the method falls through to null.
            if (refType == ElemRefType.NestedCoordinateMarkerFamily && (hostInstance = element as FamilyInstance) is object)
            {
                var mk = hostInstance.FindNestedMarker(item.MarkerFamilyName, item.MarkerTypeName);
                if (mk != null) return mk.GetInsertionPoint();
            }

            return null;
        }

        /// <summary>
        /// A LocationPoint gives its point and a LocationCurve its midpoint at normalised parameter
        /// 0.5; other locations fall back to the bounding-box centre.
        /// </summary>
        static XYZ GetInsertionPoint(this Element element)
        {
            var l = element.Location;
            XYZ target = null;
            if (l is LocationPoint)
            {
                target = (l as LocationPoint).Point;
            }
            if (l is LocationCurve)
            {
                target = (l as LocationCurve).Curve.Evaluate(0.5, true);
            }
            if (target == null)
            {
                var box = element.get_BoundingBox(null);
                target = (box.Min + box.Max) / 2;
            }
            return target;
        }

        /// <summary>
        /// Fine detail level geometry, shared by every GetSolids call.
        /// </summary>
        static Options GeometryOptions = new Options
        {
            DetailLevel = ViewDetailLevel.Fine
        };

        /// <summary>
        /// Per-document first level, used when a replacement instance must be placed on a level.
        /// </summary>
        static Dictionary<string, Level> LevelCache = new Dictionary<string, Level>();
        /// <summary>
        /// Per type key, reference curves in the family's local frame, possibly of several lengths.
        /// </summary>
        static Dictionary<string, List<Curve>> CurveCache = new Dictionary<string, List<Curve>>();
        /// <summary>
        /// Per type key, the local offset from insertion point to solids-outline centre.
        /// </summary>
        static Dictionary<string, Transform> CentroidTranslationCache = new Dictionary<string, Transform>();
        /// <summary>
        /// Per type key, an unmirrored instance whose curve supplies the reference orientation.
        /// </summary>
        static Dictionary<string, FamilyInstance> UnmirroredInstanceCache = new Dictionary<string, FamilyInstance>();

        /// <summary>
        /// Moves the curve so its start lands on the start of a local reference curve of the same
        /// type, then turns it about a vertical axis to the reference direction; owner is set only
        /// when an instance had to be created.
        /// </summary>
        static Curve FixMirroredCurve(this Curve curve, FamilyInstance instance, out ElementId owner)
        {
            owner = null; 
            var doc = instance.Document;
            var typeId = instance.GetTypeId();
            Curve target = null;
            // The key combines the document key and the type id, so the same type in two open
            // documents gets separate cache entries.
            var key = string.Format(Resources.StringTable.GetText119(), DocumentHelper.GetDocumentKey(doc), typeId);
            if (CurveCache.TryGetValue(key, out var list)) 
            {
                foreach (var item in list)
                {
                    // Lengths match when their difference rounds to zero at three decimals, e.g.
                    // 10.0002 against 10.0 matches, while 10.001 does not.
                    if (Math.Round(Math.Abs(item.Length - curve.Length), 3) == 0)
                    {
                        target = item;
                        break; 
                    }
                }
            }

            if (target == null)
            {
                var fs = doc.GetElement(typeId) as FamilySymbol;
                var filter = new FamilyInstanceFilter(doc, typeId);
                FamilyInstance ins;
                if (!UnmirroredInstanceCache.TryGetValue(key, out ins) || !ins.IsValidObject)
                {
                    // Any unmirrored instance of the same type supplies the reference orientation.
                    // It is cached per key, so later calls reuse it even if it has since been
                    // moved; a deleted one is looked up again.
                    ins = new FilteredElementCollector(instance.Document).WherePasses(filter).Cast<FamilyInstance>().Where(x => !x.Mirrored).FirstOrDefault();
                    if (ins is object)
                    {
                        UnmirroredInstanceCache[key] = ins;
                    }
                }
                if (ins is object)
                {
                    var loi = ins.Location as LocationCurve;
                    var exsitedCurve = loi?.Curve;
                    // This curve is used as the reference without a length comparison, and is then
                    // appended to the type's cache list.
                    target = exsitedCurve.CreateTransformed(ins.GetTotalTransform().Inverse);
                }
                else
                {
                    var viewId = instance.OwnerViewId;

                    FamilyInstance created;
                    // A line in a view-owned instance is placed in that view. Anything else is
                    // placed on the first level found, which is cached per document.
                    if (curve is Line l && viewId != ElementId.InvalidElementId && viewId != null)
                    {
                        var v = doc.GetElement(viewId) as View;
                        created = doc.Create.NewFamilyInstance(l, fs, v);
                    }
                    else
                    {
                        if (!LevelCache.TryGetValue(DocumentHelper.GetDocumentKey(doc), out var level))
                        {
                            level = new FilteredElementCollector(doc).OfClass(typeof(Level)).First() as Level;
                            LevelCache[DocumentHelper.GetDocumentKey(doc)] = level;
                        }
                        created = doc.Create.NewFamilyInstance(curve, fs, level, StructuralType.NonStructural);
                    }
                    if (created != null)
                    {
                        // Regenerating makes the new instance's location curve and total transform
                        // reflect its placement before they are read.
                        doc.Regenerate();
                        // The created instance's id goes back to the caller through createdId.
                        owner = created.Id;
                        var createdCurve = (created.Location as LocationCurve).Curve;
                        target = createdCurve.CreateTransformed(created.GetTotalTransform().Inverse);
                    }
                }
                if (target is object)
                {
                    // Appending rather than replacing lets one type key hold reference curves of
                    // different lengths for the length match above.
                    if (CurveCache.ContainsKey(key))
                    {
                        CurveCache[key].Add(target);
                    }
                    else
                    {
                        CurveCache[key] = new List<Curve>() { target}; 
                    }
                }
            }
            if (target is object)
            {
                var totalT = instance.GetTotalTransform(); 
                // Both ends go into the instance's local frame, where they can be compared with
                // the reference curve.
                var localStart = totalT.Inverse.OfPoint(curve.GetEndPoint(0));
                var localEnd = totalT.Inverse.OfPoint(curve.GetEndPoint(1));
                var fixedStart = target.GetEndPoint(0);
                // Shift that brings the local start onto the reference start; adding it to the end
                // keeps the curve's local direction unchanged.
                var movNishift = fixedStart - localStart;
                localEnd = localEnd + movNishift; 
                var stdVector = localEnd - fixedStart;
                var tarVector = target.GetEndPoint(1) - fixedStart;
                // The shift and both directions are taken back to model space, since the curve
                // itself is moved in model coordinates.
                var mov = totalT.OfVector(movNishift);
                var t1 = Transform.CreateTranslation(mov); 
                var dirStd = totalT.OfVector(stdVector).Normalize();
                var dirTar = totalT.OfVector(tarVector).Normalize();
                // AngleTo is unsigned, in the range 0 to pi; the turn about world Z is clockwise
                // (negative) when the target direction lies clockwise of the current one.
                var angle = dirTar.AngleTo(dirStd);
                // Example: current direction (1,0,0) and target (0,1,0) give a cross product with
                // Z = 1, so the angle stays +pi/2 and the rotation turns (1,0,0) onto (0,1,0).
                if (dirStd.CrossProduct(dirTar).Z < 0) angle = -angle;
                curve = curve.CreateTransformed(t1);
                // The rotation is about the vertical through the already moved start, so the start
                // stays put and only the plan direction changes.
                var t2 = Transform.CreateRotationAtPoint(XYZ.BasisZ, angle, curve.GetEndPoint(0));
                curve = curve.CreateTransformed(t2);
            }
            return curve;
        }

        /// <summary>
        /// Returns null when the element has no solid of positive volume; with transformoutline
        /// each solid's box corners are mapped through that box's transform before being merged.
        /// </summary>
        static Outline GetSolidsOutline(this Element element, bool transformoutline = false)
        {
            Outline o = null;
            var solids = element.GetSolids();
            foreach (var solid in solids)
            {
                var ob = solid.GetBoundingBox();
                var p1 = ob.Min;
                var p2 = ob.Max;
                if (transformoutline)
                {
                    p1 = ob.Transform.OfPoint(p1);
                    p2 = ob.Transform.OfPoint(p2);
                }
                if (o == null)
                {
                    o = new Outline(p1, p2);
                }
                else
                {
                    o.AddPoint(p1);
                    o.AddPoint(p2);
                }
            }
            return o;
        }
        /// <summary>
        /// Collects positive-volume solids from the element geometry and, through GetSymbolSolids,
        /// from geometry instances.
        /// </summary>
        static List<Solid> GetSolids(this Element element)
        {
            var solids = new List<Solid>();
            
            foreach (var geo in element.get_Geometry(GeometryOptions))
            {
                if (geo is Solid)
                {
                    var o = geo as Solid;
                    if (o.Volume > 0)
                    solids.Add(geo as Solid);
                }
                else if (geo is GeometryInstance)
                {
                    solids.AddRange(((GeometryInstance)(object)geo).GetSymbolSolids());
                }
            }
            // Nested subcomponents contribute their own solids, recursively, so the outline covers
            // the whole assembly; they are brought from their own frame into this instance's.
            if (element is FamilyInstance ff)
            {
                foreach (var i in ff.GetSubComponentIds())
                {
                    var sc = element.Document.GetElement(i);
                    // Maps from the subcomponent's frame into the host's: the subcomponent's total
                    // transform first, then the inverse of the host's.
                    var toHost = ff.GetTotalTransform().Inverse.Multiply((sc as FamilyInstance).GetTotalTransform());
                    solids.AddRange(sc.GetSolids().Select(solid => SolidUtils.CreateTransformed(solid, toHost)));
                }
            }
            
            return solids;
        }
        /// <summary>
        /// Uses exact type checks; a solid whose Volume throws is skipped, and nested geometry
        /// instances are searched recursively through their symbol geometry.
        /// </summary>
        static List<Solid> GetSymbolSolids(this GeometryInstance geometryInstance)
        {
            var list = new List<Solid>();
            foreach (var g in geometryInstance.GetSymbolGeometry())
            {
                var type = g.GetType();
                if (type == typeof(Solid))
                {
                    var o = g as Solid;
                    try
                    {
                        if (o.Volume > 0)
                            list.Add(g as Solid);
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                }
                else if (type == typeof(GeometryInstance))
                {
                    list.AddRange(((GeometryInstance)(object)g).GetSymbolSolids());
                }
            }
            return list; 
        }

        /// <summary>
        /// Depth-first search of subcomponents for the first one whose family name and type name
        /// (SYMBOL_NAME_PARAM) both match; empty names return null at once.
        /// </summary>
        static FamilyInstance FindNestedMarker(this FamilyInstance instance, string familyName, string typeName)
        {
            if (string.IsNullOrEmpty(familyName) || string.IsNullOrEmpty(typeName)) return null;
            foreach(var j in instance.GetSubComponentIds())
            {
                var nested = instance.Document.GetElement(j) as FamilyInstance; 
                var symbol = instance.Document.GetElement(nested.GetTypeId()) as FamilySymbol;
                if(symbol.FamilyName == familyName)
                {
                    var shortTypeName = symbol.get_Parameter(BuiltInParameter.SYMBOL_NAME_PARAM).AsString();
                    if (shortTypeName == typeName) return nested;
                }
                var m = nested.FindNestedMarker(familyName, typeName);
                if (m is object) return m;
            }
            return null; 
        }

        /// <summary>
        /// Returns one inner list per item in item order, empty for disabled or category-less
        /// items, so indices line up with items; nos is the total count of elements returned.
        /// </summary>
        public static List<List<Element>> CollectElementsPerItem(this List<ParameterBridgeItem> items, bool useSelection, ICollection<ElementId> collector, out int nos)
        {
            nos = 0;
           var list = new List<List<Element>>();
            var eids = new List<ElementId>();
            // Reference types that may reuse an element already taken by an earlier item; for
            // example, two BoundingBoxCenter items matching the same wall give it only to the
            // first, but a later StartPoint item still gets it.
            var nestFamilyRef = new List<ElemRefType>() {
                ElemRefType.NestedCoordinateMarkerFamily,
                ElemRefType.StartPoint,
                ElemRefType.EndPoint,
                ElemRefType.UpperEndPoint,
                ElemRefType.LowerEndPoint,
                ElemRefType.BoundingBoxTopCenter,
                ElemRefType.BoundingBoxBottomCenter
            };
            foreach (var item in items)
            {
                var list2 = new List<Element>();
                if (item.Enabled)
                {
                    CatItem catItem = item.SelectedCat;
                    if (catItem == null)
                    {
                        list.Add(list2);
                        continue;
                    }
                    foreach (Element element in item.GetElementsForItem(useSelection, collector))
                    {
                        if (!nestFamilyRef.Contains(item.SelectedElemRef))
                        {
                            if (eids.Contains(element.Id))
                            {
                                continue;
                            }
                        }
                        // Ids are recorded even for reusing types, so a later item of another type
                        // skips the element.
                        eids.Add(element.Id);
                        list2.Add(element);
                    }
                }
                list.Add(list2);
                nos += list2.Count;
            }
            return list;
        }

        /// <summary>
        /// These categories pass the CanAddSubcategory test in IsSelectableCategory even though
        /// they fail it on their own.
        /// </summary>
        public static List<ElementId> ExcludedCategoryIds = new List<ElementId>
    {
        new ElementId(BuiltInCategory.OST_Rooms),
        new ElementId(BuiltInCategory.OST_Areas),
        new ElementId(BuiltInCategory.OST_MEPSpaces)
    };

        public static List<string> ExcludedCategoryNames = new List<string>
    {
        Resources.StringTable.GetText120()
    };
        /// <summary>
        /// Accepts only top-level model categories that allow bound parameters, can take
        /// subcategories or are listed above, and whose name is not excluded; null gives false.
        /// </summary>
        public static bool IsSelectableCategory(this Category category)
        {
            if (category == null) return false;
            if (category.Parent != null) return false;
            if (!category.CanAddSubcategory && !ExcludedCategoryIds.Contains(category.Id)) return false;
            if (!category.AllowsBoundParameters) return false;
            if (ExcludedCategoryNames.Contains(category.Name)) return false;
            if (!(category.CategoryType == CategoryType.Model)) return false;
            return true;
        }
        /// <summary>
        /// Returns null only when no category is chosen; otherwise elements come from stored or
        /// current selection, the supplied ids, or a document-wide collector, and then pass the
        /// shared checks below.
        /// </summary>
        public static List<Element> GetElementsForItem(this ParameterBridgeItem item, bool useSelection, ICollection<ElementId> collector = null)
        {
            var doc = App.Context.ActiveDocument;

            ElementFilter elementFilter = null;
            CatItem catItem = item.SelectedCat;
            List<Element> list;
            if (catItem == null)
            {
                return null;
            }
            list = new List<Element>();
            if (catItem.IdInt == App.SecondCategoryId)
            {
                // With useSelection the stored ids are resolved; otherwise the current UI
                // selection is read and its ids are written back into the item.
                if (useSelection)
                {
                    Element[] array = item.SelectedIdInts
                        .Select(id => doc.GetElement(new ElementId(id)))
                        .Where((Element e) => e is object)
                        .ToArray<Element>();
                    list.AddRange(array);
                }
                else
                {
                    List<ElementId> list2 = App.Context.ActiveUiDocument.Selection.GetElementIds().ToList<ElementId>();
                    list.AddRange(list2.Select(id => doc.GetElement(id)).Where((Element e) => e is object));
                    item.SelectedIdInts = list2.Select((ElementId id) => id.IntegerValue).ToList<int>();
                }
            }
            else if (collector is object && !(catItem.IdInt == App.FirstCategoryId))
            {
                // With a supplied id set, only ids whose elements pass the built-in category
                // filter are kept.
                var beCat = new ElementCategoryFilter((BuiltInCategory)catItem.IdInt);

                list.AddRange(collector
                    .Select(doc.GetElement)
                    .Where(e => e is object && beCat.PassesFilter(e)));
            }
            else
            {
                FilteredElementCollector filteredElementCollector;
                if (collector is object)
                {
                    filteredElementCollector = new FilteredElementCollector(doc, collector);
                }
                else
                {
                    filteredElementCollector = new FilteredElementCollector(doc);
                }
                filteredElementCollector.WhereElementIsNotElementType();
                if (!(catItem.IdInt == App.FirstCategoryId))
                {
                    elementFilter = new ElementCategoryFilter((BuiltInCategory)catItem.IdInt);
                    filteredElementCollector.WherePasses(elementFilter);
                }
                else
                {
                    // For FirstCategoryId the inverted element-type filter keeps non-type elements
                    // of every category.
                    elementFilter = new ElementIsElementTypeFilter(true);
                    filteredElementCollector.WherePasses(elementFilter);
                }
                list = filteredElementCollector.ToList<Element>();
            }
            ElementFilter elementFilter2 = null;
            if (item.UseFilters)
            {
                FilterItem filterItem = item.SelectedFilter;
                if (filterItem != null && !filterItem.IsPlaceholder)
                {
                    Element element = doc.GetElement(new ElementId(filterItem.Id));
                    ParameterFilterElement parameterFilterElement;
                    // Filtering is applied only when the chosen item refers to an existing
                    // ParameterFilterElement; placeholders and other elements leave it off.
                    if (element is ParameterFilterElement && (parameterFilterElement = element as ParameterFilterElement) is object)
                    {
                        elementFilter2 = parameterFilterElement.GetElementFilter();
                    }
                }
            }
            var list3 = new List<Element>();
            foreach (Element element2 in list)
            {
                if (!element2.IsValidObject)
                {
                    continue;
                }
                // An element with no category still works here because the extension method checks
                // for null and returns false.
                if (!element2.Category.IsSelectableCategory())
                {
                    continue;
                }
                if (element2.get_BoundingBox(null) == null)
                {
                    continue;
                }
                // Walls belonging to a stacked wall are skipped, so only the stacked wall itself
                // is kept.
                if (element2 is Wall && ((Wall)element2).StackedWallOwnerId != ElementId.InvalidElementId)
                {
                    continue;
                }
                if (elementFilter2 != null && !elementFilter2.PassesFilter(element2))
                {
                    continue;
                }
                list3.Add(element2);
            }
            return list3;
        }
    }
}
