/*
 * Declares three public enums whose members take implicit integer values counted from zero in
 * declaration order.
 */
using System.Reflection;

namespace RvLiveCoordinates.Components
{
    [Obfuscation(Exclude = true)]
    public enum CoordinateBase
    {
        /// <summary>
        /// As the first member this has value 0, so a default or unassigned CoordinateBase reads as
        /// SharedCoordinates.
        /// </summary>
        SharedCoordinates,
        ProjectBasePointProjectNorth,
        ProjectBasePointTrueNorth,
        SurveyPointProjectNorth,
        SurveyPointTrueNorth,
        InternalOriginProjectNorth,
        InternalOriginTrueNorth
    }

    [Obfuscation(Exclude = true)]
    public enum ElemRefType
    {
        InsertionPoint,
        SolidCentroid,
        CachedSolidCentroid,
        BoundingBoxCenter,
        BoundingBoxTopCenter,
        BoundingBoxBottomCenter,
        StartPoint,
        EndPoint,
        UpperEndPoint,
        LowerEndPoint,
        NestedCoordinateMarkerFamily
    }

    [Obfuscation(Exclude = true)]
    public enum MoveItemScope
    {
        /// <summary>
        /// With value 0, this is what default(MoveItemScope) yields.
        /// </summary>
        All,
        Selected
    }
}
