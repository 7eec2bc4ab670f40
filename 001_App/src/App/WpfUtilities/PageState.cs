/*
 * Declares six page states with explicit values 0 through 5, keeping numbers fixed if members are
 * reordered.
 */
namespace App.WpfUtilities
{
    public enum PageState
    {
        First = 0,
        Second = 1,
        Third = 2,
        Fourth = 3,
        Fifth = 4,
        Sixth = 5
    }
}
