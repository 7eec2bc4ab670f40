using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using RvLiveCoordinates.DataModels;

namespace CoordinateUpdaters
{
    public static class CoordinateFileReader
    {
        private static readonly char[] Separators = { ',', ';', '\t' };

        /// <summary>
        /// Reads one X, Y, Z row per line; lines without three numbers (a header, a blank line) are
        /// skipped. Returns null when the file cannot be read, an empty list when it has no rows.
        /// </summary>
        public static List<InputCoordinatesItem> LoadCoordinates(string path)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(path);
            }
            catch (Exception)
            {
                return null;
            }

            var items = new List<InputCoordinatesItem>();
            foreach (string line in lines)
            {
                string[] cells = line.Split(Separators);
                if (cells.Length < 3) continue;
                if (double.TryParse(cells[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x)
                    && double.TryParse(cells[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y)
                    && double.TryParse(cells[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double z))
                    items.Add(new InputCoordinatesItem(x, y, z));
            }
            return items;
        }
    }
}
