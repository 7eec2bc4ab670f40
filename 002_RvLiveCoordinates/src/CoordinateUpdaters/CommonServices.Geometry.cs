/*
 * Finds the internal-coordinate point that an element's chosen reference stands for: its insertion
 * point, a bounding-box point, a curve end, a solid centroid or the location of a nested marker
 * family. Solid centroids are the centre of one outline merged from every positive-volume solid,
 * which is gathered recursively through geometry instances and nested subcomponents. For nested,
 * mirrored curve-based families, CreateNewCurve rebuilds the curve from an unmirrored reference
 * curve. That can place a temporary family instance, whose id travels back to the caller through
 * nestedId. Reference curves, reference instances and centroid offsets are cached so that repeated
 * calls skip the geometry work.
 */
using Autodesk.Revit.DB;
using Resources;
using RvLiveCoordinates.Components;
using RvLiveCoordinates.DataModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoordinateUpdaters
{
    public partial class CoordinateParameterWriter
    {
        /// <summary>
        /// Returns null when the element has no bounding box, even for the insertion point choice,
        /// because that check runs first. It also returns null when the choice does not fit the
        /// element: a curve choice without a location curve, a marker choice on a non-family
        /// element, no matching nested marker, or an unhandled choice. nestedId stays null unless
        /// CreateNewCurve placed a temporary instance.
        /// </summary>
        private XYZ GetElementPoint(Element elem, ParameterBridgeItem bItem,
            out ElementId nestedId)
        {
            nestedId = null;
            // Get element bounding box
            BoundingBoxXYZ bbox;
            bbox = elem.get_BoundingBox(null);
            if (bbox == null) return null;

            ElemRefType posChoice = bItem.SelectedElemRef;

            // LocationPoint
            if (posChoice == ElemRefType.InsertionPoint)
            {
                return GetLocationPoint(elem);
            }

            var BBoxMax = bbox.Max;
            var BBoxMin = bbox.Min;

            // Bounding box based
            if (posChoice == ElemRefType.BoundingBoxCenter)
            {
                // A box from (0,0,0) to (4,2,6) gives the centre (2,1,3).
                return (BBoxMin + BBoxMax) / 2;
            }
            else if (posChoice == ElemRefType.BoundingBoxTopCenter)
            {
                // The top centre keeps the XY midpoint and takes the maximum Z. The bottom variant
                // below takes the minimum Z.
                var xPoint = (BBoxMax.X + BBoxMin.X) / 2;
                var yPoint = (BBoxMax.Y + BBoxMin.Y) / 2;
                var zPoint = BBoxMax.Z;
                return new XYZ(xPoint, yPoint, zPoint);
            }
            else if (posChoice == ElemRefType.BoundingBoxBottomCenter)
            {
                var xPoint = (BBoxMax.X + BBoxMin.X) / 2;
                var yPoint = (BBoxMax.Y + BBoxMin.Y) / 2;
                var zPoint = BBoxMin.Z;
                return new XYZ(xPoint, yPoint, zPoint);
            }
            // Curve based
            if (posChoice == ElemRefType.StartPoint ||
               posChoice == ElemRefType.EndPoint ||
               posChoice == ElemRefType.UpperEndPoint ||
               posChoice == ElemRefType.LowerEndPoint)
            {
                var locCurve = elem.Location as LocationCurve;
                if (locCurve == null)
                    return null;
                Curve geomLine = locCurve.Curve;
                // Only a family instance that is nested (SuperComponent set) and mirrored has its
                // curve rebuilt. Every other location curve is used as it stands.
                var elemAsFamilyInstance = elem as FamilyInstance;
                if (elemAsFamilyInstance != null)
                {
                    if (elemAsFamilyInstance.SuperComponent != null)
                    {
                        if (elemAsFamilyInstance.Mirrored)
                        {
                            // CreateNewCurve returns the aligned curve and sets nestedId when it
                            // had to create a temporary instance.
                            geomLine = CreateNewCurve(geomLine, elem as FamilyInstance, out nestedId);
                        }
                    }
                }
                XYZ PT0 = geomLine.GetEndPoint(0);
                XYZ PT1 = geomLine.GetEndPoint(1);
                if (posChoice == ElemRefType.StartPoint)
                {
                    return PT0;
                }
                if (posChoice == ElemRefType.EndPoint)
                {
                    return PT1;
                }
                if (posChoice == ElemRefType.UpperEndPoint)
                {
                    // When both ends have the same Z, UpperEndPoint returns PT0 and LowerEndPoint
                    // returns PT1, so the two choices never give the same point.
                    return (PT0.Z >= PT1.Z) ? PT0 : PT1;
                }
                if (posChoice == ElemRefType.LowerEndPoint)
                {
                    return (PT1.Z <= PT0.Z) ? PT1 : PT0;
                }
            }
            // Solid based
            if (posChoice == ElemRefType.SolidCentroid)
            {
                var elemAsFamilyInstance = elem as FamilyInstance;
                // The test is true when elem is not a FamilyInstance. Such elements use the centre
                // of their merged solid outline directly.
                if (!(elemAsFamilyInstance is FamilyInstance))
                {
                    Outline outline = ComputeSolid(elem, true);
                    if (outline == null) return null;
                    return (outline.MinimumPoint + outline.MaximumPoint) / 2;
                }
                // The box transforms bring the outline into symbol space, so the family transform
                // is applied to the centre afterwards.
                var minMax = ComputeSolid(elem, true);
                if (minMax == null) return null;
                var pt = (minMax.MinimumPoint + minMax.MaximumPoint) / 2;
                var totalTF = elemAsFamilyInstance.GetTotalTransform();
                return totalTF.OfPoint(pt);
            }
            else if (posChoice == ElemRefType.CachedSolidCentroid)
            {
                var elemAsFamilyInstance = elem as FamilyInstance;
                if (!(elemAsFamilyInstance is FamilyInstance))
                {
                    Outline outline = ComputeSolid(elem, true);
                    if (outline == null) return null;
                    return (outline.MinimumPoint + outline.MaximumPoint) / 2;
                }
                else
                {
                    // For family instances, the offset from the location point to the centroid is
                    // stored per type id, in the instance's own frame. Later instances of the same
                    // type skip the geometry pass. TF_temp is mapped into that frame (vtInv), the
                    // cached translation moves it by the offset, and totalTF places the result in
                    // the model. Example: a location at frame point (0,0,0) with a centroid at
                    // (1,2,0) stores the offset (1,2,0). ClearCaches does not empty this cache.
                    var TF_temp = GetLocationPoint(elem);
                    var typeId = elem.GetTypeId();
                    var totalTF = elemAsFamilyInstance.GetTotalTransform();

                    Transform centroidTransform;
                    if (!SolidCentroidCache.TryGetValue(typeId, out centroidTransform))
                    {
                        var minMax = ComputeSolid(elem, true);
                        if (minMax == null) return null;
                        var centroid = (minMax.MinimumPoint + minMax.MaximumPoint) / 2;
                        // For the instance that fills the cache, vtInv equals vtInv2 below, so the
                        // returned point is totalTF applied to the computed centroid.
                        var vtInv = totalTF.Inverse.OfPoint(TF_temp);
                        centroidTransform = Transform.CreateTranslation(centroid - vtInv);
                        SolidCentroidCache[typeId] = centroidTransform;
                    }
                    var vtInv2 = totalTF.Inverse.OfPoint(TF_temp);
                    var multTF = totalTF.Multiply(centroidTransform);
                    return multTF.OfPoint(vtInv2);
                }
            }
            else if (posChoice == ElemRefType.NestedCoordinateMarkerFamily)
            {
                // Only family instances are searched. Any other element falls through to the final
                // null.
                if (elem is FamilyInstance elas)
                {
                    FamilyInstance fiNest = FindNestedFamilyInstance(elas, bItem.MarkerFamilyName, bItem.MarkerTypeName);
                    if (fiNest != null)
                    {
                        return GetLocationPoint(fiNest);
                    }
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Depth-first search. Each subcomponent is checked by family name, then by type name
        /// through SYMBOL_NAME_PARAM. A subcomponent that does not match has its own subcomponents
        /// searched before its next sibling. The first match wins, and the result is null when
        /// nothing matches.
        /// </summary>
        private FamilyInstance FindNestedFamilyInstance(FamilyInstance elem, string markerFamily, string markerType)
        {
            foreach (var idNest in elem.GetSubComponentIds())
            {
                var nestEle = elem.Document.GetElement(idNest) as FamilyInstance;
                var nestFamSy = elem.Document.GetElement(nestEle.GetTypeId()) as FamilySymbol;
                if (nestFamSy.FamilyName == markerFamily)
                {
                    var nestTypeName = nestFamSy.get_Parameter(BuiltInParameter.SYMBOL_NAME_PARAM).AsString();
                    if (nestTypeName == markerType)
                        return nestEle;
                }
                var foundNest = FindNestedFamilyInstance(nestEle, markerFamily, markerType);
                if (foundNest != null)
                    return foundNest;
            }
            return null;
        }

        /// <summary>
        /// Returns geomLine moved and rotated so that it follows a reference curve of the same
        /// type, taken from an unmirrored placement. Reference curves are cached under a key built
        /// from the document path and type id, and stored in the instance's own frame. The
        /// reference is found by cache lookup, otherwise from an existing unmirrored instance,
        /// otherwise from a new instance created here and returned through toDelete. Creating
        /// elements and regenerating require an open transaction on doc.
        /// </summary>
        private Curve CreateNewCurve(Curve geomLine, FamilyInstance fiForCurve,
            out ElementId toDelete)
        {
            toDelete = null;
            var doc = fiForCurve.Document;
            var typeId = fiForCurve.GetTypeId();
            Curve curveInModel = null;

            var UID = string.Format(StringTable.GetText119(), doc.PathName, typeId);
            List<Curve> curvesInModel;
            if (InPlaceCurveCache.TryGetValue(UID, out curvesInModel))
            {
                foreach (var item in curvesInModel)
                {
                    // A cached curve matches when the lengths agree to three decimals. A
                    // difference of 0.0003 rounds to 0 and matches; a difference of 0.002 does
                    // not.
                    if (Math.Round(Math.Abs(item.Length - geomLine.Length), 3) == 0)
                    {
                        curveInModel = item;
                        break;
                    }
                }
            }

            if (curveInModel == null)
            {
                var theColSys = doc.GetElement(typeId) as FamilySymbol;
                var fi_filter = new FamilyInstanceFilter(doc, typeId);
                FamilyInstance famToUse;
                // The first unmirrored instance of the type found is remembered per key, so later
                // calls do not collect the elements again.
                if (!InsertFamilyCache.TryGetValue(UID, out famToUse))
                {
                    famToUse = new FilteredElementCollector(fiForCurve.Document)
                    .WherePasses(fi_filter)
                    .Cast<FamilyInstance>()
                    .FirstOrDefault(f => !f.Mirrored);

                    if (famToUse != null)
                    {
                        InsertFamilyCache[UID] = famToUse;
                    }
                }

                if (famToUse != null)
                {
                    var locCurve = famToUse.Location as LocationCurve;
                    curveInModel = locCurve?.Curve;
                    curveInModel = curveInModel.CreateTransformed(famToUse.GetTotalTransform().Inverse);
                }
                else
                {
                    // With no unmirrored instance to copy, a temporary one is placed. A line with
                    // an owner view gives a view-based instance. Anything else is placed on the
                    // first level found, which is cached per document key.
                    var curveViewId = fiForCurve.OwnerViewId;
                    FamilyInstance newFam = null;
                    if (geomLine is Line l && curveViewId != null && curveViewId != ElementId.InvalidElementId)
                    {
                        var view = doc.GetElement(curveViewId) as View;

                        newFam = doc.Create.NewFamilyInstance(l, theColSys, view);
                    }
                    else
                    {
                        Level lev;
                        if (!UnplaedLevelCache.TryGetValue(DocumentKeys.DocumentHelper.GetDocumentKey(doc), out lev))
                        {
                            lev = new FilteredElementCollector(doc).
                            OfClass(typeof(Level)).First() as Level;
                            UnplaedLevelCache[DocumentKeys.DocumentHelper.GetDocumentKey(doc)] = lev;
                        }
                        newFam = doc.Create.NewFamilyInstance(geomLine, theColSys, lev,
                            Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                    }

                    if (newFam != null)
                    {
                        // Regenerate makes the new instance's location and transform current
                        // before the curve is read.
                        doc.Regenerate();
                        toDelete = newFam.Id;
                        var nCurve = (newFam.Location as LocationCurve).Curve;
                        curveInModel = nCurve.CreateTransformed(newFam.GetTotalTransform().Inverse);
                    }
                }

                if (curveInModel != null)
                {
                    if (InPlaceCurveCache.ContainsKey(UID))
                    {
                        InPlaceCurveCache[UID].Add(curveInModel);
                    }
                    else
                    {
                        InPlaceCurveCache[UID] = new List<Curve>() { curveInModel };
                    }
                }
            }

            if (curveInModel != null)
            {
                var totalTF = fiForCurve.GetTotalTransform();
                // Both endpoints are mapped into fiForCurve's own frame so they can be compared
                // with the reference curve, which is stored in that kind of frame.
                var start = totalTF.Inverse.OfPoint(geomLine.GetEndPoint(0));
                var end = totalTF.Inverse.OfPoint(geomLine.GetEndPoint(1));

                var curveStart = curveInModel.GetEndPoint(0);
                // curveOffset moves the start onto the reference start. Adding the same offset to
                // end keeps geomLine's length and direction, so projectCurveVec is geomLine's own
                // direction in this frame.
                var curveOffset = curveInModel.GetEndPoint(0) - start;
                end = end + curveOffset;
                var projectCurveVec = end - curveStart;

                var curvePointB = curveInModel.GetEndPoint(1) - curveStart;

                // Mapping the offset back through totalTF gives a model-space shift that puts
                // geomLine's start at the reference start as this instance places it.
                var offsetToFit = totalTF.OfVector(curveOffset);

                var transformOffsetToFit = Transform.CreateTranslation(offsetToFit);

                var projVecU = totalTF.OfVector(projectCurveVec).Normalize();
                var curveVecV = totalTF.OfVector(curvePointB).Normalize();

                // AngleTo is unsigned; the rotation about Z is negative when the reference
                // direction lies clockwise of the given one.
                var angleToFit = curveVecV.AngleTo(projVecU);
                if (projVecU.CrossProduct(curveVecV).Z < 0) angleToFit = -angleToFit;

                geomLine = geomLine.CreateTransformed(transformOffsetToFit);
                // The rotation turns about the already-moved start point, so the start stays where
                // the translation put it.
                var transRotationToFit = Transform.CreateRotationAtPoint(XYZ.BasisZ, angleToFit, geomLine.GetEndPoint(0));
                geomLine = geomLine.CreateTransformed(transRotationToFit);
            }

            return geomLine;
        }

        /// <summary>
        /// Merges the bounding boxes of all solids into one Outline and returns null when no
        /// positive-volume solid exists. With worldTransform set, each box's Min and Max are first
        /// mapped through that box's Transform. Boxes (0,0,0)-(1,1,1) and (2,0,0)-(3,1,2) merge to
        /// (0,0,0)-(3,1,2).
        /// </summary>
        private static Outline ComputeSolid(Element Elem, bool worldTransform = false)
        {
            Outline outline = null;
            List<Solid> allsolids = CompluteSolids(Elem);
            foreach (Solid solid in allsolids)
            {
                var allbbox = solid.GetBoundingBox();
                var minb = allbbox.Min;
                var maxb = allbbox.Max;
                if (worldTransform)
                {
                    minb = allbbox.Transform.OfPoint(minb);
                    maxb = allbbox.Transform.OfPoint(maxb);
                }
                if (outline == null)
                {
                    outline = new Outline(minb, maxb);
                }
                else
                {
                    outline.AddPoint(minb);
                    outline.AddPoint(maxb);
                }
            }
            return outline;
        }

        /// <summary>
        /// Gathers solids with positive volume from the element's fine-detail geometry and descends
        /// into geometry instances through FindGeomSolids. For a family instance, it also adds each
        /// subcomponent's solids.
        /// </summary>
        private static List<Solid> CompluteSolids(Element Elem)
        {
            List<Solid> solids = new List<Solid>();
            foreach (GeometryObject obj in Elem.get_Geometry(geomOp))
            {
                if (obj is Solid)
                {
                    var solid = obj as Solid;
                    if (solid.Volume > 0) solids.Add(solid);
                }
                else if (obj is GeometryInstance)
                {
                    solids.AddRange(FindGeomSolids(obj as GeometryInstance));
                }
            }
            if (Elem is FamilyInstance famInst)
            {
                foreach (ElementId nestedElementid in famInst.GetSubComponentIds())
                {
                    var nestedelement = Elem.Document.GetElement(nestedElementid);
                    // Nested subcomponents are added recursively, so shared nested geometry may be
                    // counted twice; their solids are brought from their own frame into this one.
                    var nestedToHost = famInst.GetTotalTransform().Inverse.Multiply((nestedelement as FamilyInstance).GetTotalTransform());
                    solids.AddRange(CompluteSolids(nestedelement).Select(solid => SolidUtils.CreateTransformed(solid, nestedToHost)));
                }
            }

            return solids;
        }

        /// <summary>
        /// Reads symbol geometry without applying the instance transform. Only objects whose exact
        /// type is Solid or GeometryInstance are used. A solid whose Volume throws is skipped by
        /// the catch instead of ending the walk.
        /// </summary>
        private static List<Solid> FindGeomSolids(GeometryInstance geomInst)
        {
            List<Solid> solids = new List<Solid>();
            foreach (GeometryObject obj in geomInst.GetSymbolGeometry())
            {
                var type = obj.GetType();
                if (type == typeof(Solid))
                {
                    var solid = obj as Solid;
                    try
                    {
                        if (solid.Volume > 0) solids.Add(solid);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
                else if (type == typeof(GeometryInstance))
                {
                    solids.AddRange(FindGeomSolids(obj as GeometryInstance));
                }
            }
            return solids;
        }

        /// <summary>
        /// Returns the location point for point-located elements and the point halfway along the
        /// normalised parameter range for curve-located ones.
        /// </summary>
        private XYZ GetLocationPoint(Element elem)
        {
            Location myloc = elem.Location;
            XYZ insPt = null;
            if (myloc is LocationPoint)
            {
                insPt = (myloc as LocationPoint).Point;
            }
            if (myloc is LocationCurve)
            {
                insPt = (myloc as LocationCurve).Curve.Evaluate(0.5, true);
            }
            if (insPt == null)
            {
                // If none of the above, fall back to the bounding box center
                var bbox = elem.get_BoundingBox(null);
                insPt = (bbox.Min + bbox.Max) / 2;
            }
            return insPt;
        }
    }
}
