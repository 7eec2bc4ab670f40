/*
 * Declares a six-member status enum and a two-member theme enum, both numbered explicitly from 0.
 */
namespace Codes
{
    public enum StatusKind
    {
        First = 0,
        Second = 1,
        Third = 2,
        Fourth = 3,
        Fifth = 4,
        Sixth = 5
    }

    public enum ThemeKind
    {
        First = 0,
        Second = 1
    }
}
