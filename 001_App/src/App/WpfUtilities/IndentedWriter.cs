/*
 * Builds separator-delimited text rows in memory and saves them to a .csv file. Each field goes
 * through Write, which wraps any separator inside the field in parentheses and then appends the
 * separator. Flush turns the trailing separator into a line break, so it is called once per row
 * after that row's Write calls. Lookup saves everything to disk and empties the buffer for the
 * next batch.
 */
using System;
using System.Text;
using System.IO;

namespace App.WpfUtilities {
    public class IndentedWriter : IDataStore {
        readonly StringBuilder stringBuilder = new StringBuilder();
        readonly string separator;
        public IndentedWriter(char separator) {
            this.separator = separator.ToString();
        }
        public char IndentChar => separator[0];

        public void Write(string textToJoin) {
            // With separator ',' the field "a,b" is stored as "a(,)b,".
            stringBuilder.Append(textToJoin.Replace(separator, string.Format(@"({0})", separator)));
            stringBuilder.Append(separator);
        }

        public void Flush() {
            // Flush before any Write leaves nothing to remove, and Remove(-1, 1) throws.
            stringBuilder.Remove(stringBuilder.Length - 1, 1);            // remove last character
            stringBuilder.AppendLine();
        }

        public string Lookup(string filePath) {
            if (string.IsNullOrEmpty(filePath)) {
                var rand = new Random();
                // With no path given, the file gets a random numeric name relative to the current
                // directory.
                filePath = string.Format("{0}.csv", rand.Next());
            }
            else if (!Path.GetExtension(filePath).ToLower().Equals(".csv"))
                throw new ArgumentException("Invalid argument, file extension must be .csv", "filePath");

            // Trim drops the final line break left by the last Flush.
            File.WriteAllText(filePath, stringBuilder.ToString().Trim());      // save the file
            stringBuilder.Clear();
            return filePath;    // return the file path
        }
    }
}
