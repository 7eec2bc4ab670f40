/*
 * Declares a serializable struct grouping three integers, two Coordinates values and a Bounds
 * value, plus two three-member enums.
 */
namespace App.WpfUtilities
{
    [System.Serializable]
    public struct DataBlock
    {
        public int FirstValue;
        public int SecondValue;
        public int ThirdValue;
        public Coordinates FirstItem;
        public Coordinates SecondItem;
        public Bounds Payload;

    }
    public enum ViewMode
    {
        First, Second, Third
    }

    public enum SortMode
    {
        First, Second, Third
    }
}
