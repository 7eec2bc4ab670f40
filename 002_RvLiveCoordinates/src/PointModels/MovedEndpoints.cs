/*
 * Collects new line endpoints per element, as start/end or lower/upper pairs, each null until set.
 */
using Autodesk.Revit.DB;

namespace PointModels
{
    public class MovedEndpoints
    {
        public XYZ StartPoint { get; set; }

        public XYZ EndPoint { get; set; }

        public XYZ UpperEndPoint { get; set; }

        public XYZ LowerEndPoint { get; set; }
    }
}
