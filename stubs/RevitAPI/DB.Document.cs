// Plain stand-in for the Revit 2021 API (Revit is a host program, not rebuilt here): only the members
// the project calls. An in-memory Document with transactions (undo on rollback, DocumentChanged on
// commit), family loading, element collectors and filters. Members marked "Stand-in helper" are not
// Revit API; they only build test models.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.DB
{
    public enum DisplayUnit { METRIC = 0, IMPERIAL = 1 }

    public class Document
    {
        private readonly SortedDictionary<int, Element> elements = new SortedDictionary<int, Element>();
        private int nextId = 100;
        private Units units = new Units(UnitSystem.Metric);
        internal Transaction OpenTransaction;
        /// <summary>True while DocumentChanged handlers run: the document cannot be modified then.</summary>
        internal bool InChangedEvent;
        internal List<ElementId> SelectedIds = new List<ElementId>();

        /// <summary>
        /// Stand-in helper: a new project (or family) document with a project base point, a survey
        /// point, the active project location, "Level 1", a plan view and default fill patterns.
        /// Units start metric (millimetres, accuracy 1). It becomes the application's active document.
        /// </summary>
        public Document(Application application, string title, string pathName = "", bool isFamilyDocument = false)
        {
            Application = application;
            Title = title;
            PathName = pathName ?? "";
            IsFamilyDocument = isFamilyDocument;
            Create = new Creation.Document(this);
            ParameterBindings = new BindingMap(this);
            ActiveProjectLocation = AddNew(new ProjectLocation(this));
            AddNew(new BasePoint(this, false));
            AddNew(new BasePoint(this, true));
            AddNew(new Level(this) { Name = "Level 1" });
            var plane = AddNew(new SketchPlane(this, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero)) { Name = "Level 1" });
            ActiveView = AddNew(new View(this) { Name = "Level 1", SketchPlane = plane });
            AddNew(new FillPatternElement(this, new FillPattern(true)) { Name = "<Solid fill>" });
            var hatch = AddNew(new FillPatternElement(this, new FillPattern(false)) { Name = "Diagonal crosshatch" });
            AddNew(new FilledRegionType(this) { Name = "Diagonal Crosshatch", ForegroundPatternId = hatch.Id });
            application?.AddDocument(this);
        }

        public Application Application { get; }
        public string Title { get; }
        public string PathName { get; }
        public bool IsFamilyDocument { get; }
        public Creation.Document Create { get; }
        public Settings Settings { get; } = new Settings();
        public BindingMap ParameterBindings { get; }
        public ProjectLocation ActiveProjectLocation { get; }
        public View ActiveView { get; }
        public bool IsReadOnly => InChangedEvent;
        public DisplayUnit DisplayUnitSystem => units.IsImperialLength ? DisplayUnit.IMPERIAL : DisplayUnit.METRIC;

        public Units GetUnits() => units.Copy();

        public Element GetElement(ElementId id)
        {
            if (id == null) throw new Exceptions.ArgumentNullException(nameof(id));
            return elements.TryGetValue(id.IntegerValue, out var e) ? e : null;
        }

        public void Regenerate() { }

        /// <summary>Deletes the elements and their nested instances; returns every deleted id.</summary>
        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            RequireTransaction();
            var gone = new List<Element>();
            void Collect(Element e)
            {
                if (e == null || gone.Contains(e)) return;
                gone.Add(e);
                if (e is FamilyInstance fi) foreach (var s in fi.subComponents) Collect(s);
                if (e is FamilySymbol fs) foreach (var i in AllElements.OfType<FamilyInstance>().Where(i => i.Symbol == fs)) Collect(i);
                if (e is Family f) foreach (var s in AllElements.OfType<FamilySymbol>().Where(s => s.Family == f)) Collect(s);
            }
            foreach (var id in elementIds)
                Collect(GetElement(id) ?? throw new Exceptions.ArgumentException($"Element {id} does not exist in the document."));
            foreach (var e in gone)
            {
                elements.Remove(e.Id.IntegerValue);
                var host = (e as FamilyInstance)?.SuperComponent as FamilyInstance;
                var at = host?.subComponents.IndexOf((FamilyInstance)e) ?? -1;
                if (at >= 0) host.subComponents.RemoveAt(at);
                OpenTransaction.Record(e.Id, ChangeKind.Deleted, () =>
                {
                    elements[e.Id.IntegerValue] = e;
                    if (at >= 0) host.subComponents.Insert(at, (FamilyInstance)e);
                });
            }
            return gone.Select(e => e.Id).ToList();
        }

        /// <summary>
        /// Loads a family from an .rfa file, named by the file name without extension, with one
        /// type of the same name (Generic Models, one level based). An already loaded family is
        /// reloaded only if the options say so.
        /// </summary>
        public bool LoadFamily(string filename, IFamilyLoadOptions familyLoadOptions, out Family family)
        {
            RequireTransaction();
            family = null;
            if (!File.Exists(filename)) throw new Exceptions.FileArgumentNotFoundException($"The file '{filename}' does not exist.");
            var name = Path.GetFileNameWithoutExtension(filename);
            var existing = AllElements.OfType<Family>().FirstOrDefault(f => f.Name == name);
            if (existing != null)
            {
                bool inUse = AllElements.OfType<FamilyInstance>().Any(i => i.Symbol.Family == existing);
                if (familyLoadOptions == null || !familyLoadOptions.OnFamilyFound(inUse, out _)) return false;
                family = existing;
                RecordModified(existing, () => { });
                return true;
            }
            var symbol = AddFamilySymbol(name, name);
            // The file's geometry is not read: the type gets a 1 ft box around its origin.
            symbol.AddSolid(new XYZ(-0.5, -0.5, -0.5), new XYZ(0.5, 0.5, 0.5));
            family = symbol.Family;
            return true;
        }

        // ---------------------------------------------------------------- internals

        internal IEnumerable<Element> AllElements => elements.Values;
        internal bool Contains(Element e) => elements.TryGetValue(e.Id.IntegerValue, out var x) && ReferenceEquals(x, e);

        /// <summary>Adds an element; inside a transaction it is recorded as added (undone on rollback).</summary>
        internal T AddNew<T>(T element) where T : Element
        {
            element.Id = new ElementId(nextId++);
            elements[element.Id.IntegerValue] = element;
            ParameterBindings.ApplyTo(element);
            OpenTransaction?.Record(element.Id, ChangeKind.Added, () => elements.Remove(element.Id.IntegerValue));
            return element;
        }

        internal void RequireTransaction()
        {
            if (OpenTransaction == null)
                throw new Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
        }

        /// <summary>Every model change goes through here: throws outside a transaction, records the undo.</summary>
        internal void RecordModified(Element e, Action undo)
        {
            RequireTransaction();
            OpenTransaction.Record(e.Id, ChangeKind.Modified, undo);
        }

        internal void RecordChange(Action undo)
        {
            RequireTransaction();
            OpenTransaction.Record(null, ChangeKind.Modified, undo);
        }

        // ---------------------------------------------------------------- stand-in helpers

        /// <summary>
        /// Stand-in helper: adds an element of a category (a Wall for OST_Walls) with an optional
        /// location (new LocationPoint(p) / new LocationCurve(Line.CreateBound(a, b))). Parameters
        /// bound to the category are added to it.
        /// </summary>
        public Element AddElement(BuiltInCategory category, string name = null, Location location = null)
        {
            Element e = category == BuiltInCategory.OST_Walls ? new Wall(this) : new Element(this);
            e.categoryId = category;
            e.Name = name;
            e.Location = location;
            return AddNew(e);
        }

        /// <summary>Stand-in helper: a family type (creating the family when new), inactive until Activate.</summary>
        public FamilySymbol AddFamilySymbol(string familyName, string typeName,
            BuiltInCategory category = BuiltInCategory.OST_GenericModel,
            FamilyPlacementType placement = FamilyPlacementType.OneLevelBased)
        {
            var family = AllElements.OfType<Family>().FirstOrDefault(f => f.Name == familyName)
                         ?? AddNew(new Family(this) { Name = familyName, FamilyCategoryId = category, FamilyPlacementType = placement });
            return AddNew(new FamilySymbol(this, family) { Name = typeName });
        }

        /// <summary>
        /// Stand-in helper: a point-based instance with the given total transform (rotation and
        /// mirror included; its origin is the location point), optionally nested in a host; with a
        /// curve, a line-based one that reports that location curve.
        /// </summary>
        public FamilyInstance AddFamilyInstance(FamilySymbol symbol, Transform totalTransform, FamilyInstance superComponent = null, Curve curve = null)
        {
            var location = curve == null ? (Location)new LocationPoint(totalTransform.Origin) : new LocationCurve(curve);
            var fi = AddNew(new FamilyInstance(this, symbol, totalTransform, location));
            superComponent?.AddSubComponent(fi);
            return fi;
        }

        /// <summary>Stand-in helper: a view filter whose GetElementFilter returns the given filter.</summary>
        public ParameterFilterElement AddParameterFilter(string name, ElementFilter filter) =>
            AddNew(new ParameterFilterElement(this, filter) { Name = name });

        /// <summary>Stand-in helper: positions the project base point and survey point (internal coordinates).</summary>
        public void SetBasePoints(XYZ projectBasePoint, XYZ surveyPoint)
        {
            BasePoint.GetProjectBasePoint(this).Position = projectBasePoint;
            BasePoint.GetSurveyPoint(this).Position = surveyPoint;
        }

        /// <summary>
        /// Stand-in helper: shared coordinates of the internal origin (feet) and the angle from
        /// project north to true north (radians).
        /// </summary>
        public void SetProjectPosition(double eastWest, double northSouth, double elevation, double angle)
        {
            ActiveProjectLocation.offset = new XYZ(eastWest, northSouth, elevation);
            ActiveProjectLocation.angle = angle;
        }
    }

    internal enum ChangeKind { Added, Modified, Deleted }

    public enum TransactionStatus { Uninitialized = 0, Started = 1, RolledBack = 2, Committed = 3, Pending = 4, Error = 5, Proceed = 6 }

    /// <summary>
    /// Modifications need a started transaction. Commit raises Application.DocumentChanged (name,
    /// added / modified ids) when something changed; Dispose without Commit rolls back.
    /// Not an Attribute: [Transaction(...)] resolves to Attributes.TransactionAttribute.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly Document document;
        private string name;
        private readonly List<Action> undo = new List<Action>();
        private readonly List<ElementId> added = new List<ElementId>(), modified = new List<ElementId>(), deleted = new List<ElementId>();
        private TransactionStatus status = TransactionStatus.Uninitialized;

        public Transaction(Document document, string name)
        {
            this.document = document ?? throw new Exceptions.ArgumentNullException(nameof(document));
            this.name = name;
        }

        public TransactionStatus Start()
        {
            if (status != TransactionStatus.Uninitialized) throw new Exceptions.InvalidOperationException("The transaction has already been started.");
            if (string.IsNullOrEmpty(name)) throw new Exceptions.InvalidOperationException("The transaction has no name.");
            if (document.OpenTransaction != null) throw new Exceptions.InvalidOperationException("Another transaction is already open in the document.");
            if (document.IsReadOnly) throw new Exceptions.InvalidOperationException("The document is read-only.");
            document.OpenTransaction = this;
            return status = TransactionStatus.Started;
        }

        internal void Record(ElementId id, ChangeKind kind, Action undoAction)
        {
            undo.Add(undoAction);
            if (id == null) return;
            var list = kind == ChangeKind.Added ? added : kind == ChangeKind.Deleted ? deleted : modified;
            if (!list.Contains(id)) list.Add(id);
        }

        public TransactionStatus Commit()
        {
            if (status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            document.OpenTransaction = null;
            status = TransactionStatus.Committed;
            if (undo.Count > 0)
            {
                var newIds = added.Where(i => !deleted.Contains(i)).ToList();
                var changed = modified.Where(i => !added.Contains(i) && !deleted.Contains(i)).ToList();
                document.InChangedEvent = true;
                try { document.Application?.RaiseDocumentChanged(new DocumentChangedEventArgs(document, new List<string> { name }, newIds, changed)); }
                finally { document.InChangedEvent = false; }
            }
            return status;
        }

        public TransactionStatus RollBack()
        {
            if (status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            for (int i = undo.Count - 1; i >= 0; i--) undo[i]();
            document.OpenTransaction = null;
            return status = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started) RollBack();
        }
    }

    // ---------------------------------------------------------------- collectors and filters

    public abstract class ElementFilter
    {
        public abstract bool PassesFilter(Element element);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly int categoryId;
        private readonly bool inverted;
        public ElementCategoryFilter(BuiltInCategory category) : this(category, false) { }
        public ElementCategoryFilter(BuiltInCategory category, bool inverted) { categoryId = (int)category; this.inverted = inverted; }
        public ElementCategoryFilter(ElementId categoryId) : this(categoryId, false) { }
        public ElementCategoryFilter(ElementId categoryId, bool inverted) { this.categoryId = categoryId.IntegerValue; this.inverted = inverted; }
        public override bool PassesFilter(Element element) =>
            ((element.categoryId.HasValue && (int)element.categoryId.Value == categoryId)) != inverted;
    }

    public class ElementIsElementTypeFilter : ElementFilter
    {
        private readonly bool inverted;
        /// <summary>inverted: passes only elements that are not element types.</summary>
        public ElementIsElementTypeFilter(bool inverted) { this.inverted = inverted; }
        public override bool PassesFilter(Element element) => (element is ElementType) != inverted;
    }

    public class ElementClassFilter : ElementFilter
    {
        private readonly Type type;
        public ElementClassFilter(Type type)
        {
            if (type == null || !typeof(Element).IsAssignableFrom(type) || type == typeof(Element))
                throw new Exceptions.ArgumentException("The type is not a subclass of Element.");
            this.type = type;
        }
        public override bool PassesFilter(Element element) => type.IsInstanceOfType(element);
    }

    public class FamilyInstanceFilter : ElementFilter
    {
        private readonly ElementId symbolId;
        public FamilyInstanceFilter(Document document, ElementId familySymbolId)
        {
            if (!(document.GetElement(familySymbolId) is FamilySymbol)) throw new Exceptions.ArgumentException("familySymbolId is not a family symbol.");
            symbolId = familySymbolId;
        }
        public override bool PassesFilter(Element element) => element is FamilyInstance fi && fi.GetTypeId() == symbolId;
    }

    /// <summary>Iterates the document's elements (ascending ids) that pass every applied filter.</summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document document;
        private readonly HashSet<ElementId> scope;
        private readonly List<ElementFilter> filters = new List<ElementFilter>();

        public FilteredElementCollector(Document document) { this.document = document; }
        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
        {
            if (elementIds == null || elementIds.Count == 0) throw new Exceptions.ArgumentException("The input element id collection is empty.");
            this.document = document;
            scope = new HashSet<ElementId>(elementIds);
        }

        public FilteredElementCollector WherePasses(ElementFilter filter) { filters.Add(filter); return this; }
        public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));
        public FilteredElementCollector OfCategoryId(ElementId categoryId) => WherePasses(new ElementCategoryFilter(categoryId));
        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));
        public FilteredElementCollector WhereElementIsNotElementType() => WherePasses(new ElementIsElementTypeFilter(true));

        private IEnumerable<Element> Run()
        {
            if (filters.Count == 0) throw new Exceptions.InvalidOperationException("The collector does not have a filter applied.");
            return document.AllElements
                .Where(e => scope == null || scope.Contains(e.Id))
                .Where(e => filters.All(f => f.PassesFilter(e)))
                .ToList();
        }

        public IList<Element> ToElements() => Run().ToList();
        public IEnumerator<Element> GetEnumerator() => Run().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
