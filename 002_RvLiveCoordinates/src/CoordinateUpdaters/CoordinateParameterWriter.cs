/*
 * Writes an element's chosen reference point, in a selected coordinate base, into three named
 * length parameters and reports the outcome as a StatusFlags label. The constructor reads the
 * document's length unit and accuracy, then calls ComputeTransforms. The transform fields are a
 * snapshot, so a changed project location or base point needs another ComputeTransforms call.
 */
using Autodesk.Revit.DB;
using Filters;
using PointModels;
using Resources;
using RvLiveCoordinates.Components;
using RvLiveCoordinates.DataModels;
using Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoordinateUpdaters
{
    public partial class CoordinateParameterWriter
    {
        /// <summary>
        /// Every geometry read in the solid helpers uses this fine detail level.
        /// </summary>
        private static Options geomOp = new Options() { DetailLevel = ViewDetailLevel.Fine };
        /// <summary>
        /// Static caches are shared by every writer instance and keyed by document, so they
        /// outlive one run; only ClearCaches empties the curve and instance caches, never the level
        /// cache.
        /// </summary>
        private static Dictionary<string, Level> UnplaedLevelCache = new Dictionary<string, Level>();
        private static Dictionary<string, List<Curve>> InPlaceCurveCache = new Dictionary<string, List<Curve>>();
        private static Dictionary<string, FamilyInstance> InsertFamilyCache = new Dictionary<string, FamilyInstance>();
        private Transform tfPrPr;
        private Transform tfSvPr;
        private Transform tfPrTN;
        private Transform tfSvTN;
        private ProjectLocation prL;

        /// <summary>
        /// When the accuracy text contains the marker string, unitDigits is its length minus 2. An
        /// accuracy written as 0.001 (length 5) gives 3 digits, and formatString gets the same
        /// number of zeros.
        /// </summary>
        public CoordinateParameterWriter(Document doc)
        {
            var fmOp = doc.GetUnits().GetFormatOptions(SpecTypeId.Length);
            ft = fmOp.GetUnitTypeId();

            unitDigits = 0;
            formatString = StringTable.GetText155();
            var accStr = fmOp.Accuracy.ToString();
            if(accStr.Contains(StringTable.GetText114()))
            {
                unitDigits = accStr.Length - 2;
                formatString = StringTable.GetText156() + new string('0', unitDigits);
            }

            ComputeTransforms(doc);
        }

        public void ClearCaches()
        {
            InPlaceCurveCache.Clear();
            InsertFamilyCache.Clear();
        }

        /// <summary>
        /// Rebuilds the transforms that DetermineTransformFromInternal combines. tfSvTN must be set
        /// before tfPrTN, which is built from it.
        /// </summary>
        public void ComputeTransforms(Document doc)
        {
            var prBP = BasePoint.GetProjectBasePoint(doc);
            var svBP = BasePoint.GetSurveyPoint(doc);
            prL = doc.ActiveProjectLocation;
            tfPrPr = DetermineSharedCoordinatesTransform(prBP);
            tfSvPr = DetermineSharedCoordinatesTransform(svBP);
            tfSvTN = DetermineTrueNorthMatrix(svBP);
            tfPrTN = DetermineProjectLocationTransform(prL, tfSvTN);
        }

        /// <summary>
        /// Stops with a label when any of the three parameters is missing, when no point can be
        /// found or when the base is unsupported. All three writes are attempted even if one fails,
        /// and IsFlagged is true only when all three succeed. nestedId is non-null only when
        /// GetElementPoint created a temporary instance.
        /// </summary>
        public StatusFlags SetParameterCoordinates(Element elem, ParameterBridgeItem bItem,
            out ElementId nestedId)
        {
            nestedId = null;
            Parameter xPa = FindParameterByName(elem, bItem.SelectedXParam.Name);
            Parameter yPa = FindParameterByName(elem, bItem.SelectedYParam.Name);
            Parameter zPa = FindParameterByName(elem, bItem.SelectedZParam.Name);
            if (xPa == null || yPa == null || zPa == null)
            {
                return new StatusFlags() { Label = StringTable.GetText157() };
            }
            var pt = GetElementPoint(elem, bItem, out nestedId);
            if (pt == null)
            {
                return new StatusFlags() { Label = StringTable.GetText158() + PosTypeServices.GetFriendlyApiName(bItem.SelectedElemRef.ToString()) + StringTable.GetText159() };
            }

            var basepoint = bItem.SelectedBasePoint;
            var tfToBasis = DetermineTransformFromInternal(basepoint);
            if (tfToBasis == null)
            {
                return new StatusFlags() { Label = StringTable.GetText160() + PosTypeServices.GetFriendlyApiName(basepoint.ToString()) + StringTable.GetText159() };
            }
            var ptBasis = tfToBasis.OfPoint(pt);

            var targetX = SetParameterValue(xPa, ptBasis.X);
            var targetY = SetParameterValue(yPa, ptBasis.Y);
            var targetZ = SetParameterValue(zPa, ptBasis.Z);

            if (targetX && targetY && targetZ)
            {
                return new StatusFlags() { IsFlagged = true, Label = StringTable.GetText161() };
            }
            else
            {
                return new StatusFlags() { Label = StringTable.GetText162() };
            }

        }

        public XYZ ConvertToCoordinateSpace(XYZ pt, CoordinateBase coordinateBase)
        {
            // The inverse maps a point given in the chosen base back into internal coordinates.
            var tf = DetermineTransformFromInternal(coordinateBase).Inverse;
            return tf.OfPoint(pt);
        }

        /// <summary>
        /// Returns null for a null curve or a curve that is not horizontal at its midpoint. With
        /// autoTransaction set, it creates the curve in the active view inside its own transaction;
        /// otherwise the caller must already have one open.
        /// </summary>
        public static DetailCurve CreateDetailCurve(Document doc, Curve curve, bool autoTransaction)
        {
            if (curve == null)
                return null;

            // A tangent of (0.6, 0, 0.8) has a Z of 0.8, above the tolerance, so that curve is
            // rejected.
            var tanDirection = curve.ComputeDerivatives(0.5, true).BasisX.Normalize();

            if (Math.Abs(tanDirection.Z) > 0.00001)
            {
                return null;
            }

            if (autoTransaction)
            {
                using (Transaction ts = new Transaction(doc, StringTable.GetText163()))
                {
                    ts.Start();
                    var detailCurveInView = doc.Create.NewDetailCurve(doc.ActiveView, curve);
                    ts.Commit();
                    return detailCurveInView;
                }
            }
            else
            {
                var detailCurveInView = doc.Create.NewDetailCurve(doc.ActiveView, curve);
                return detailCurveInView;
            }
        }
    }
}
