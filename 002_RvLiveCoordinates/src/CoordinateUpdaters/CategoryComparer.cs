/*
 * Compares Revit categories by their element Id, so two Category objects with equal Ids match; a
 * null on either side never matches.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace CoordinateUpdaters
{
    public class CategoryComparer : IEqualityComparer<Category>
    {
        public bool Equals(Category x, Category y)
        {
            if (x == null || y == null) return false;

            return x.Id.Equals(y.Id);
        }

        public int GetHashCode(Category obj)
        {
            return obj.Id.IntegerValue;
        }
    }
}
