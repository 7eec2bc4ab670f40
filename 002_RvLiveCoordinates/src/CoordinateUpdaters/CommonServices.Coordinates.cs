/*
 * Converts a point from Revit internal coordinates into a chosen coordinate base and writes each
 * coordinate into an element parameter. DetermineTransformFromInternal combines the active project
 * location with the transforms that ComputeTransforms stores in prL, tfSvTN, tfPrPr and tfSvPr, so
 * those fields must be set before any conversion. SetParameterValue stores each value as a raw
 * length, a converted number or formatted text.
 */
using Autodesk.Revit.DB;
using Filters;
using RvLiveCoordinates.Components;
using System;

namespace CoordinateUpdaters
{
    public partial class CoordinateParameterWriter
    {
        /// <summary>
        /// Returns null for any CoordinateBase value not matched below, and SetParameterCoordinates
        /// reports that as a failure. In a.Multiply(b) the transform b runs first, so each later
        /// line adds a step after the earlier ones: shared location, then base point offset, then
        /// true north rotation.
        /// </summary>
        private Transform DetermineTransformFromInternal(CoordinateBase coordinateBase)
        {
            Transform tf = null;
            if (coordinateBase == CoordinateBase.SharedCoordinates)
            {
                tf = DetermineProjectLocationTransform(prL, tfSvTN);
            }
            else if (coordinateBase == CoordinateBase.InternalOriginProjectNorth)
            {
                tf = Transform.Identity;
            }
            else if (coordinateBase == CoordinateBase.InternalOriginTrueNorth)
            {
                tf = tfSvTN;
            }
            else if (coordinateBase == CoordinateBase.ProjectBasePointProjectNorth)
            {
                tf = DetermineProjectLocationTransform(prL, tfSvTN);
                // tfPrPr subtracts the project base point's shared position and rotates by minus
                // the project angle read at that point.
                tf = tfPrPr.Multiply(tf);
            }
            else if (coordinateBase == CoordinateBase.ProjectBasePointTrueNorth)
            {
                tf = DetermineProjectLocationTransform(prL, tfSvTN);
                tf = tfPrPr.Multiply(tf);
                tf = tfSvTN.Multiply(tf);
            }
            else if (coordinateBase == CoordinateBase.SurveyPointProjectNorth)
            {
                tf = DetermineProjectLocationTransform(prL, tfSvTN);
                tf = tfSvPr.Multiply(tf);
            }
            else if (coordinateBase == CoordinateBase.SurveyPointTrueNorth)
            {
                tf = DetermineProjectLocationTransform(prL, tfSvTN);
                tf = tfSvPr.Multiply(tf);
                tf = tfSvTN.Multiply(tf);
            }
            return tf;
        }

        /// <summary>
        /// Moves a shared-coordinate point so the base point's shared position becomes the origin,
        /// then rotates it about Z by minus the project angle at that point. For a shared position
        /// (100, 50, 0) and an angle of 0, the shared point (110, 50, 0) becomes (10, 0, 0).
        /// </summary>
        private Transform DetermineSharedCoordinatesTransform(BasePoint basePoint)
        {
            ProjectPosition projPosition = prL.GetProjectPosition(basePoint.Position);
            Transform proj_tf = Transform.CreateTranslation(-basePoint.SharedPosition);
            double projAngNoTn = projPosition.Angle;
            Transform proj_tf_ang = Transform.CreateRotation(XYZ.BasisZ, -projAngNoTn);
            return proj_tf_ang.Multiply(proj_tf);
        }

        private Transform DetermineTrueNorthMatrix(BasePoint basePoint)
        {
            ProjectPosition projPosition = prL.GetProjectPosition(basePoint.Position);
            double angle = projPosition.Angle;
            Transform proj_tf_ang = Transform.CreateRotation(XYZ.BasisZ, -angle);
            // Inverting a rotation by minus the angle gives a rotation by plus the angle about Z
            // through the origin.
            return proj_tf_ang.Inverse;
        }

        /// <summary>
        /// Returns the first parameter that has the given name and also passes MarkerService's
        /// editable length check. A same-named parameter that fails the check does not end the
        /// search. Null means no parameter qualified.
        /// </summary>
        private Parameter FindParameterByName(Element elem, string name)
        {
            foreach (Parameter p in elem.Parameters)
            {
                if (p.Definition?.Name != name)
                    continue;

                if (!MarkerService.IsEditableLengthParameter(p))
                    continue;

                return p;
            }
            return null;
        }

        private Transform DetermineProjectLocationTransform(ProjectLocation proj, Transform tf)
        {
            ProjectPosition projPosition = proj.GetProjectPosition(XYZ.Zero);
            double N = projPosition.EastWest;
            double S = projPosition.NorthSouth;
            double E = projPosition.Elevation;
            Transform projTranslation = Transform.CreateTranslation(new XYZ(N, S, E));
            // projTranslation.Multiply(tf) applies tf first, so the point is rotated before the
            // project position offset is added.
            projTranslation = projTranslation.Multiply(tf);
            return projTranslation;
        }


        /// <summary>
        /// Returns false without writing when the parameter is read-only, when its storage is
        /// neither Double nor String, or when a Double parameter is neither a length nor a number.
        /// Length parameters get the internal value. Numbers and strings get the value converted to
        /// the document's length unit ft, so 3.5 internal feet with a millimetre unit becomes
        /// 1066.8.
        /// </summary>
        private bool SetParameterValue(Parameter ptXYZ, double value)
        {
            if (ptXYZ.IsReadOnly)
                return false;
            var stg = ptXYZ.StorageType;
            var canonicalValue = UnitUtils.ConvertFromInternalUnits(value, ft);
            if (stg == StorageType.Double)
            {
                if (ptXYZ.Definition.UnitType == UnitType.UT_Length)
                {
                    return ptXYZ.Set(value);
                }
                else if (ptXYZ.Definition.UnitType == UnitType.UT_Number)
                {
                    return ptXYZ.Set(canonicalValue);
                }
            }
            else if (ptXYZ.StorageType == StorageType.String)
            {
                return ptXYZ.Set(Math.Round(canonicalValue, unitDigits).ToString(formatString));
            }
            return false;
        }
    }
}
