/*
 * Declares five layout kinds with explicit integer values 0 through 4.
 */
namespace Codes
{
    public enum LayoutKind
    {
        First = 0,
        Second = 1,
        Third = 2,
        Fourth = 3,
        Fifth = 4
    }
}
