/*
 * Pairs a boolean flag with a text label.
 */
namespace PointModels
{
    public class StatusFlags
    {
        public bool IsFlagged { get; set; }

        public string Label { get; set; }
    }
}
