/*
 * Declares a store contract that writes strings, flushes, and returns a string for a lookup
 * string.
 */
namespace App.WpfUtilities
{
    public interface IDataStore
    {
        void Write(string p0);
        void Flush();
        string Lookup(string p0);
    }
}
