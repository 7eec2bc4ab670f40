using System;
using App.WpfUtilities;
using Autodesk.Revit.DB;
using Resources;

namespace RvLiveCoordinates
{
    public static class ElementExtensions
    {
        /// <summary>
        /// Family and type name joined like the names in ParamBridgesViewModel.ExistingFamilyTypeNames.
        /// </summary>
        public static string FullName(this FamilySymbol symbol) => symbol.FamilyName + StringTable.GetText065() + symbol.Name;

        public static string ProjectReferenceKey(this Document doc) => LicenseManager.GetForgeFileTitle(doc);

        /// <summary>
        /// Reads a value typed as feet.inches (5.06 is 5'6") as decimal feet.
        /// </summary>
        public static double ToFeetInch(this double value)
        {
            double feet = Math.Truncate(value);
            return feet + (value - feet) * 100 / 12;
        }
    }
}
