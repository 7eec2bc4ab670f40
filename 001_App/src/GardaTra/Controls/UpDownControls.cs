using System.Windows;

namespace GardaTra.Controls
{
    /// <summary>
    /// Whole-number spinner: the values its automation peer reports and sets.
    /// </summary>
    public class IntegerUpDown : FrameworkElement
    {
        public int Value { get; set; }
        public int Minimum { get; set; }
        public int Maximum { get; set; } = int.MaxValue;
        public int Increment { get; set; } = 1;
        public bool IsReadOnly { get; set; }
    }

    /// <summary>
    /// Decimal spinner: the values its automation peer reports and sets.
    /// </summary>
    public class NumericUpDown : FrameworkElement
    {
        public decimal Value { get; set; }
        public decimal Minimum { get; set; }
        public decimal Maximum { get; set; } = decimal.MaxValue;
        public decimal Increment { get; set; } = 1;
        public bool IsReadOnly { get; set; }
    }
}
