using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using RvLiveCoordinates.DataModels;

namespace CoordinateUpdaters
{
    public static class CoordinateFileReader
    {
        private static readonly char[] Separators = { ';', '\t' };

        /// <summary>
        /// Reads one X, Y, Z row per line; lines without three numbers (a header, a blank line) are
        /// skipped. A line holding ';' or a tab is split on those and may use decimal commas
        /// ("1,5;2,25;-3"); any other line is split on ','. Returns null when the file cannot be
        /// read, an empty list when it has no rows.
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
                string[] cells = line.Split(line.IndexOfAny(Separators) >= 0 ? Separators : new[] { ',' });
                if (cells.Length < 3) continue;
                if (double.TryParse(cells[0].Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double x)
                    && double.TryParse(cells[1].Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double y)
                    && double.TryParse(cells[2].Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double z))
                    items.Add(new InputCoordinatesItem(x, y, z));
            }
            return items;
        }
    }
}
