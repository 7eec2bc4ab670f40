/*
 * Length display settings that the constructor fills, plus a per-writer cache of centroid offsets
 * keyed by type id.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace CoordinateUpdaters
{
    public partial class CoordinateParameterWriter
    {
        private int unitDigits;
        private string formatString;
        private ForgeTypeId ft;
        private Dictionary<ElementId, Transform> SolidCentroidCache = new Dictionary<ElementId, Transform>();
    }
}
