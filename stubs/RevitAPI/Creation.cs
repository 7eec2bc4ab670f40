// Plain stand-in for the Revit 2021 API (Revit is a host program, not rebuilt here): only the members
// the project calls. Document.Create: family instances (the symbol must be active) and detail
// curves; every call needs an open transaction and is recorded as an added element.
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
    public class Document
    {
        private readonly DB.Document document;
        internal Document(DB.Document document) { this.document = document; }

        private void CheckSymbol(FamilySymbol symbol)
        {
            document.RequireTransaction();
            if (symbol == null || symbol.Document != document) throw new Exceptions.ArgumentException("The symbol does not belong to this document.");
            if (!symbol.IsActive) throw new Exceptions.ArgumentException("The symbol is not active.");
        }

        /// <summary>A point-based instance at the location, unrotated.</summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType)
        {
            CheckSymbol(symbol);
            var t = Transform.CreateTranslation(location);
            return document.AddNew(new FamilyInstance(document, symbol, t, new LocationPoint(location)));
        }

        /// <summary>A line-based instance along the curve, on the level.</summary>
        public FamilyInstance NewFamilyInstance(Curve curve, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            CheckSymbol(symbol);
            var fi = new FamilyInstance(document, symbol, FamilyInstance.LineTransform(curve, XYZ.BasisZ, false), new LocationCurve(curve));
            return document.AddNew(fi);
        }

        /// <summary>A view-specific line-based instance (detail component) in the view.</summary>
        public FamilyInstance NewFamilyInstance(Line line, FamilySymbol symbol, View specView)
        {
            CheckSymbol(symbol);
            var fi = new FamilyInstance(document, symbol, FamilyInstance.LineTransform(line, XYZ.BasisZ, false), new LocationCurve(line));
            fi.OwnerViewId = specView?.Id ?? throw new Exceptions.ArgumentNullException(nameof(specView));
            return document.AddNew(fi);
        }

        public DetailCurve NewDetailCurve(View view, Curve geometryCurve)
        {
            document.RequireTransaction();
            if (view == null) throw new Exceptions.ArgumentNullException(nameof(view));
            var dc = new DetailCurve(document) { OwnerViewId = view.Id };
            dc.Location = new LocationCurve(geometryCurve);
            return document.AddNew(dc);
        }

        public DetailCurveArray NewDetailCurveArray(View view, CurveArray geometryCurveArray)
        {
            var result = new DetailCurveArray();
            foreach (var c in geometryCurveArray.Cast<Curve>()) NewDetailCurve(view, c);
            return result;
        }
    }
}
