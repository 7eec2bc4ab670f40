// Plain stand-in for the Revit 2021 API (Revit is a host program, not rebuilt here): only the members
// the project calls. Element ids, elements, family types and instances, base points, project
// location, categories; members marked "Stand-in helper" are not Revit API and only build test models.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    /// <summary>Int-based id (Revit 2021) with value equality.</summary>
    public class ElementId : IEquatable<ElementId>
    {
        public ElementId(int id) { IntegerValue = id; }
        public ElementId(BuiltInCategory category) { IntegerValue = (int)category; }
        public int IntegerValue { get; }
        public static ElementId InvalidElementId => new ElementId(-1);
        public bool Equals(ElementId other) => !(other is null) && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => IntegerValue;
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public override string ToString() => IntegerValue.ToString();
    }

    public class Element
    {
        internal readonly List<Parameter> parameters = new List<Parameter>();
        internal readonly List<Solid> solids = new List<Solid>();
        internal readonly Dictionary<Guid, Entity> entities = new Dictionary<Guid, Entity>();
        internal BuiltInCategory? categoryId;
        private Location location;
        private string name;

        internal Element(Document document) { Document = document; }

        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public Document Document { get; }
        public virtual string Name { get => name ?? ""; set => name = value; }
        public bool IsValidObject => Document.Contains(this);
        public ElementId OwnerViewId { get; internal set; } = ElementId.InvalidElementId;
        public virtual Category Category => categoryId.HasValue ? Document.Settings.Categories.get_Item(categoryId.Value) : null;

        public Location Location
        {
            get => IsValidObject ? location : throw new Exceptions.InvalidObjectException("The element is no longer in its document.");
            internal set { location = value; if (value != null) value.Owner = this; }
        }

        public virtual ElementId GetTypeId() => ElementId.InvalidElementId;

        public ParameterSet Parameters
        {
            get { RefreshBuiltInParameters(); return new ParameterSet(parameters); }
        }

        public Parameter LookupParameter(string name) =>
            name == null ? null : parameters.FirstOrDefault(p => p.Definition?.Name == name);

        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            RefreshBuiltInParameters();
            return parameters.FirstOrDefault(p => p.Definition is InternalDefinition d && d.BuiltInParameter == parameterId);
        }

        internal virtual void RefreshBuiltInParameters() { }

        /// <summary>Model-space axis-aligned box of the element's geometry; null without geometry.</summary>
        public BoundingBoxXYZ get_BoundingBox(View view)
        {
            // The view argument is ignored: this stub always gives the model-space box of the
            // element's solids. Revit gives a box fitted to the given view when one is passed, and
            // the model box only for null.
            var corners = ModelCorners().ToList();
            if (corners.Count == 0) return null;
            var o = new Outline(corners[0], corners[0]);
            foreach (var c in corners) o.AddPoint(c);
            return new BoundingBoxXYZ { Min = o.MinimumPoint, Max = o.MaximumPoint };
        }

        internal virtual IEnumerable<XYZ> ModelCorners() => solids.SelectMany(s => s.Corners());

        /// <summary>
        /// The options are never read here, while Revit uses them to choose detail level, view and
        /// computed references. Every call in this stub returns the same solids, whatever options
        /// are passed.
        /// </summary>
        public virtual GeometryElement get_Geometry(Options options) =>
            solids.Count == 0 ? null : new GeometryElement(solids);

        public Entity GetEntity(Schema schema) =>
            entities.TryGetValue(schema.GUID, out var e) ? e.Copy() : new Entity();

        public void SetEntity(Entity entity)
        {
            if (entity == null || !entity.IsValid()) throw new Exceptions.ArgumentException("The entity is not valid.");
            var guid = entity.Schema.GUID;
            var had = entities.TryGetValue(guid, out var old);
            Document.RecordModified(this, () => { if (had) entities[guid] = old; else entities.Remove(guid); });
            entities[guid] = entity.Copy();
        }

        /// <summary>Stand-in helper: adds a parameter (no transaction needed).</summary>
        public Parameter AddParameter(string name, ParameterType type, object value = null, bool isReadOnly = false) =>
            AddParameter(new InternalDefinition(name, type), value, isReadOnly);

        /// <summary>Stand-in helper: adds a parameter with a given definition (e.g. a shared one).</summary>
        public Parameter AddParameter(Definition definition, object value = null, bool isReadOnly = false)
        {
            var p = new Parameter(this, definition, isReadOnly);
            if (value != null) p.RawValue = value is int i && p.StorageType == StorageType.Double ? (double)i : value;
            parameters.Add(p);
            return p;
        }

        /// <summary>
        /// Stand-in helper: adds a box solid, min/max in model space (for a FamilySymbol: in symbol
        /// space, shared by all its instances).
        /// </summary>
        public Solid AddSolid(XYZ min, XYZ max)
        {
            var s = new Solid(min, max);
            solids.Add(s);
            return s;
        }

        internal virtual void Translate(XYZ v)
        {
            Location?.Translate(v);
            TranslateGeometry(v);
        }

        /// <summary>Model-space solids follow the element when it moves.</summary>
        internal void TranslateGeometry(XYZ v)
        {
            for (int i = 0; i < solids.Count; i++) solids[i] = new Solid(solids[i].BoxMin + v, solids[i].BoxMax + v);
        }
    }

    public class ElementType : Element
    {
        internal ElementType(Document document) : base(document) { }
        public virtual string FamilyName => "";
    }

    public enum FamilyPlacementType
    {
        OneLevelBased = 0, OneLevelBasedHosted = 1, TwoLevelsBased = 2, ViewBased = 3, WorkPlaneBased = 4,
        CurveBased = 5, CurveBasedDetail = 6, CurveDrivenStructural = 7, Adaptive = 8, Invalid = 9
    }

    public class Family : Element
    {
        internal Family(Document document) : base(document) { }
        public FamilyPlacementType FamilyPlacementType { get; internal set; } = FamilyPlacementType.OneLevelBased;
        internal BuiltInCategory FamilyCategoryId;
    }

    public class FamilySymbol : ElementType
    {
        internal FamilySymbol(Document document, Family family) : base(document)
        {
            Family = family;
            categoryId = family.FamilyCategoryId;
        }
        public Family Family { get; }
        public override string FamilyName => Family.Name;
        public bool IsActive { get; internal set; }

        public void Activate()
        {
            if (IsActive) return;
            Document.RecordModified(this, () => IsActive = false);
            IsActive = true;
        }

        internal override void RefreshBuiltInParameters()
        {
            SetBuiltIn(BuiltInParameter.SYMBOL_NAME_PARAM, ParameterType.Text, Name);
            SetBuiltIn(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM, ParameterType.Text, FamilyName);
            // The stand-in keeps the type name here too (a text value AsString can read).
            SetBuiltIn(BuiltInParameter.SYMBOL_ID_PARAM, ParameterType.Text, Name);
        }

        internal void SetBuiltIn(BuiltInParameter bip, ParameterType type, object value)
        {
            var p = parameters.FirstOrDefault(x => x.Definition is InternalDefinition d && d.BuiltInParameter == bip);
            if (p == null) { p = new Parameter(this, new InternalDefinition(bip, type), true); parameters.Add(p); }
            p.RawValue = value;
        }
    }

    public class FamilyInstance : Element
    {
        private Transform transform;
        internal readonly List<FamilyInstance> subComponents = new List<FamilyInstance>();

        internal FamilyInstance(Document document, FamilySymbol symbol, Transform totalTransform, Location location) : base(document)
        {
            Symbol = symbol;
            categoryId = symbol.categoryId;
            Name = symbol.Name;
            transform = new Transform(totalTransform);
            Location = location;
        }

        public FamilySymbol Symbol { get; }
        public override ElementId GetTypeId() => Symbol.Id;
        public Element SuperComponent { get; internal set; }
        public ICollection<ElementId> GetSubComponentIds() => subComponents.Select(s => s.Id).ToList();

        /// <summary>Placement including rotation and mirror; point-based: origin = LocationPoint.Point.</summary>
        public Transform GetTotalTransform()
        {
            var t = new Transform(transform);
            if (Location is LocationPoint lp) t.Origin = lp.Point;
            return t;
        }

        public bool Mirrored => transform.HasReflection;

        internal override IEnumerable<XYZ> ModelCorners()
        {
            var t = GetTotalTransform();
            return Symbol.solids.SelectMany(s => s.Corners()).Select(t.OfPoint).Concat(base.ModelCorners());
        }

        /// <summary>
        /// Options are ignored here as well, unlike Revit; the symbol's solids always come wrapped
        /// in a single GeometryInstance beside any solids added to the instance itself.
        /// </summary>
        public override GeometryElement get_Geometry(Options options)
        {
            if (Symbol.solids.Count == 0 && solids.Count == 0) return null;
            var objects = new List<GeometryObject>(solids);
            if (Symbol.solids.Count > 0) objects.Add(new GeometryInstance(Symbol.solids));
            return new GeometryElement(objects);
        }

        internal override void Translate(XYZ v)
        {
            base.Translate(v);
            transform.Origin = transform.Origin + v;
            foreach (var s in subComponents) s.Translate(v);
        }

        internal Transform GetPlacement() => new Transform(transform);
        internal void SetPlacement(Transform t) => transform = t;

        /// <summary>A new line re-places a line-based instance: origin at its start, X along it.</summary>
        internal void CurveChanged(Curve curve)
        {
            transform = LineTransform(curve, transform.BasisZ, Mirrored);
        }

        internal static Transform LineTransform(Curve curve, XYZ basisZ, bool mirrored)
        {
            var t = Transform.Identity;
            var p0 = curve.GetEndPoint(0);
            var x = (curve.GetEndPoint(1) - p0).Normalize();
            var z = basisZ ?? XYZ.BasisZ;
            if (Math.Abs(x.DotProduct(z)) > 1 - 1e-9) z = x.CrossProduct(XYZ.BasisY).Normalize();
            var y = z.CrossProduct(x).Normalize();
            z = x.CrossProduct(y);
            t.Origin = p0; t.BasisX = x; t.BasisY = mirrored ? -y : y; t.BasisZ = z;
            return t;
        }

        /// <summary>Stand-in helper: nests another instance under this one (SuperComponent).</summary>
        public void AddSubComponent(FamilyInstance nested)
        {
            subComponents.Add(nested);
            nested.SuperComponent = this;
        }
    }

    public class ProjectPosition
    {
        public ProjectPosition(double eastWest, double northSouth, double elevation, double angle)
        {
            EastWest = eastWest; NorthSouth = northSouth; Elevation = elevation; Angle = angle;
        }
        public double EastWest { get; set; }
        public double NorthSouth { get; set; }
        public double Elevation { get; set; }
        /// <summary>Project north to true north, radians.</summary>
        public double Angle { get; set; }
    }

    /// <summary>
    /// Shared coordinates of an internal point p: S(p) = T(EW0, NS0, El0) ∘ Rz(Angle) (p), where
    /// (EW0, NS0, El0) is the position of the internal origin.
    /// </summary>
    public class ProjectLocation : Element
    {
        internal XYZ offset = XYZ.Zero;
        internal double angle;
        internal ProjectLocation(Document document) : base(document) { Name = "Internal"; }

        internal Transform SharedTransform =>
            Transform.CreateTranslation(offset).Multiply(Transform.CreateRotation(XYZ.BasisZ, angle));

        public ProjectPosition GetProjectPosition(XYZ point)
        {
            var s = SharedTransform.OfPoint(point);
            return new ProjectPosition(s.X, s.Y, s.Z, angle);
        }
    }

    /// <summary>Project base point or survey point; SharedPosition follows the active location.</summary>
    public class BasePoint : Element
    {
        private XYZ position = XYZ.Zero;
        internal BasePoint(Document document, bool isShared) : base(document)
        {
            IsShared = isShared;
            categoryId = isShared ? BuiltInCategory.OST_SharedBasePoint : BuiltInCategory.OST_ProjectBasePoint;
            Name = isShared ? "Survey Point" : "Project Base Point";
        }
        public bool IsShared { get; }
        public static BasePoint GetProjectBasePoint(Document document) => document.AllElements.OfType<BasePoint>().First(b => !b.IsShared);
        public static BasePoint GetSurveyPoint(Document document) => document.AllElements.OfType<BasePoint>().First(b => b.IsShared);
        /// <summary>Internal coordinates.</summary>
        public XYZ Position { get => position; internal set => position = value; }
        public XYZ SharedPosition => Document.ActiveProjectLocation.SharedTransform.OfPoint(position);

        internal override void Translate(XYZ v) => position = position + v;

        internal override void RefreshBuiltInParameters()
        {
            var s = SharedPosition;
            SetBuiltIn(BuiltInParameter.BASEPOINT_EASTWEST_PARAM, s.X);
            SetBuiltIn(BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM, s.Y);
            SetBuiltIn(BuiltInParameter.BASEPOINT_ELEVATION_PARAM, s.Z);
            SetBuiltIn(BuiltInParameter.BASEPOINT_ANGLETON_PARAM, Document.ActiveProjectLocation.angle);
        }

        private void SetBuiltIn(BuiltInParameter bip, double value)
        {
            var p = parameters.FirstOrDefault(x => x.Definition is InternalDefinition d && d.BuiltInParameter == bip);
            if (p == null)
            {
                var type = bip == BuiltInParameter.BASEPOINT_ANGLETON_PARAM ? ParameterType.Angle : ParameterType.Length;
                p = new Parameter(this, new InternalDefinition(bip, type), true);
                parameters.Add(p);
            }
            p.RawValue = value;
        }
    }

    public class Level : Element
    {
        internal Level(Document document) : base(document) { categoryId = BuiltInCategory.OST_Levels; }
    }

    public class SketchPlane : Element
    {
        private readonly Plane plane;
        internal SketchPlane(Document document, Plane plane) : base(document) { this.plane = plane; }
        public Plane GetPlane() => plane;
    }

    public class View : Element
    {
        internal View(Document document) : base(document) { categoryId = BuiltInCategory.OST_Views; }
        public SketchPlane SketchPlane { get; set; }
    }

    public class Wall : Element
    {
        internal Wall(Document document) : base(document) { }
        /// <summary>The stacked wall this wall is a member of (the setter is a stand-in helper).</summary>
        public ElementId StackedWallOwnerId { get; set; } = ElementId.InvalidElementId;
    }

    public class DetailCurve : Element
    {
        internal DetailCurve(Document document) : base(document) { categoryId = BuiltInCategory.OST_Lines; }
    }

    /// <summary>
    /// Empty in this stub, while Revit's DetailCurveArray holds detail curves and offers Append,
    /// Size and enumeration.
    /// </summary>
    public class DetailCurveArray { }

    public class ParameterFilterElement : Element
    {
        private readonly ElementFilter filter;
        internal ParameterFilterElement(Document document, ElementFilter filter) : base(document) { this.filter = filter; }
        public ElementFilter GetElementFilter() => filter;
    }

    public enum LinkedFileStatus { Invalid = 0, NotFound, Unloaded, Loaded, InClosedWorkset, LocallyUnloaded, Imported }

    public class RevitLinkType : ElementType
    {
        internal RevitLinkType(Document document) : base(document) { }
        internal LinkedFileStatus status = LinkedFileStatus.Loaded;
        internal ModelPath path = null;
        public LinkedFileStatus GetLinkedFileStatus() => status;
        public bool IsFromLocalPath() => path != null;
        public ExternalFileReference GetExternalFileReference() => path == null ? null : new ExternalFileReference(path);
    }

    public class RevitLinkInstance : Element
    {
        internal RevitLinkInstance(Document document, RevitLinkType type, Document linked) : base(document)
        {
            linkType = type; linkedDocument = linked; categoryId = BuiltInCategory.OST_RvtLinks;
        }
        private readonly RevitLinkType linkType;
        private readonly Document linkedDocument;
        public override ElementId GetTypeId() => linkType.Id;
        public Document GetLinkDocument() => linkType.GetLinkedFileStatus() == LinkedFileStatus.Loaded ? linkedDocument : null;
    }

    public class ModelPath
    {
        internal ModelPath(string path) { UserVisiblePath = path; }
        internal string UserVisiblePath { get; }
    }

    public class ExternalFileReference
    {
        private readonly ModelPath path;
        internal ExternalFileReference(ModelPath path) { this.path = path; }
        public ModelPath GetPath() => path;
    }

    public static class ModelPathUtils
    {
        /// <summary>
        /// A null path gives null here, unlike Revit, which rejects a null argument with an
        /// exception.
        /// </summary>
        public static string ConvertModelPathToUserVisiblePath(ModelPath path) => path?.UserVisiblePath;
    }

    public class FillPattern
    {
        internal FillPattern(bool isSolidFill) { IsSolidFill = isSolidFill; }
        public bool IsSolidFill { get; }
    }

    public class FillPatternElement : Element
    {
        private readonly FillPattern pattern;
        internal FillPatternElement(Document document, FillPattern pattern) : base(document) { this.pattern = pattern; }
        public FillPattern GetFillPattern() => pattern;
    }

    public class FilledRegionType : ElementType
    {
        internal FilledRegionType(Document document) : base(document) { }
        public ElementId ForegroundPatternId { get; set; } = ElementId.InvalidElementId;
    }

    public class FilledRegion : Element
    {
        private readonly ElementId typeId;
        private FilledRegion(Document document, ElementId typeId) : base(document)
        {
            this.typeId = typeId; categoryId = BuiltInCategory.OST_DetailComponents;
        }
        public override ElementId GetTypeId() => typeId;

        public static FilledRegion Create(Document document, ElementId typeId, ElementId viewId, IList<CurveLoop> boundaries)
        {
            if (!(document.GetElement(typeId) is FilledRegionType)) throw new Exceptions.ArgumentException("typeId is not a filled region type.");
            if (!(document.GetElement(viewId) is View)) throw new Exceptions.ArgumentException("viewId is not a view.");
            // The boundaries argument is never read, so no loop is checked and the region has no
            // geometry. AddNew records the element only when a transaction is open, so creation
            // also succeeds outside one. Revit validates the loops and throws
            // ModificationOutsideTransactionException when no transaction is open.
            var region = new FilledRegion(document, typeId) { OwnerViewId = viewId };
            document.AddNew(region);
            return region;
        }
    }

    /// <summary>
    /// Empty in this stub, unlike Revit's ElementSet, which has Insert, Size, IsEmpty and
    /// enumeration.
    /// </summary>
    public class ElementSet { }

    public enum CategoryType { Invalid = 0, Model = 1, Annotation = 2, Internal = 3, AnalyticalModel = 4 }

    public class Category
    {
        internal Category(BuiltInCategory id, string name, CategoryType type, bool allowsBound, bool canAddSub)
        {
            Id = new ElementId(id); Name = name; CategoryType = type; AllowsBoundParameters = allowsBound; CanAddSubcategory = canAddSub;
        }
        public ElementId Id { get; }
        public string Name { get; }
        public Category Parent => null;
        public CategoryType CategoryType { get; }
        public bool AllowsBoundParameters { get; }
        public bool CanAddSubcategory { get; }
    }

    public class Categories : IEnumerable
    {
        // Top-level categories of a project document: (category, name, type, allows bound parameters, can add subcategories).
        private static readonly (BuiltInCategory, string, CategoryType, bool, bool)[] Table =
        {
            (BuiltInCategory.OST_Walls, "Walls", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Doors, "Doors", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Windows, "Windows", CategoryType.Model, true, true),
            (BuiltInCategory.OST_GenericModel, "Generic Models", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Furniture, "Furniture", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Columns, "Columns", CategoryType.Model, true, true),
            (BuiltInCategory.OST_StructuralColumns, "Structural Columns", CategoryType.Model, true, true),
            (BuiltInCategory.OST_StructuralFraming, "Structural Framing", CategoryType.Model, true, true),
            (BuiltInCategory.OST_StructuralFoundation, "Structural Foundations", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Floors, "Floors", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Roofs, "Roofs", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Ceilings, "Ceilings", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Stairs, "Stairs", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Casework, "Casework", CategoryType.Model, true, true),
            (BuiltInCategory.OST_SpecialityEquipment, "Specialty Equipment", CategoryType.Model, true, true),
            (BuiltInCategory.OST_MechanicalEquipment, "Mechanical Equipment", CategoryType.Model, true, true),
            (BuiltInCategory.OST_PlumbingFixtures, "Plumbing Fixtures", CategoryType.Model, true, true),
            (BuiltInCategory.OST_LightingFixtures, "Lighting Fixtures", CategoryType.Model, true, true),
            (BuiltInCategory.OST_ElectricalEquipment, "Electrical Equipment", CategoryType.Model, true, true),
            (BuiltInCategory.OST_PipeCurves, "Pipes", CategoryType.Model, true, true),
            (BuiltInCategory.OST_DuctCurves, "Ducts", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Site, "Site", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Topography, "Topography", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Rooms, "Rooms", CategoryType.Model, true, false),
            (BuiltInCategory.OST_Areas, "Areas", CategoryType.Model, true, false),
            (BuiltInCategory.OST_MEPSpaces, "Spaces", CategoryType.Model, true, false),
            (BuiltInCategory.OST_ProjectBasePoint, "Project Base Point", CategoryType.Model, false, false),
            (BuiltInCategory.OST_SharedBasePoint, "Survey Point", CategoryType.Model, false, false),
            (BuiltInCategory.OST_Lines, "Lines", CategoryType.Model, false, true),
            (BuiltInCategory.OST_RvtLinks, "RVT Links", CategoryType.Model, false, false),
            (BuiltInCategory.OST_DetailComponents, "Detail Items", CategoryType.Annotation, true, true),
            (BuiltInCategory.OST_GenericAnnotation, "Generic Annotations", CategoryType.Annotation, true, true),
            (BuiltInCategory.OST_Levels, "Levels", CategoryType.Annotation, true, true),
            (BuiltInCategory.OST_Grids, "Grids", CategoryType.Annotation, true, true),
            (BuiltInCategory.OST_Views, "Views", CategoryType.Annotation, true, false),
        };

        /// <summary>
        /// Only the categories in Table exist in this stub, and none has subcategories, so get_Item
        /// gives null for any category not listed. A Revit project holds many more categories,
        /// together with their subcategories.
        /// </summary>
        private readonly List<Category> items = Table.Select(t => new Category(t.Item1, t.Item2, t.Item3, t.Item4, t.Item5)).ToList();
        internal Categories() { }
        public Category get_Item(BuiltInCategory category) => items.FirstOrDefault(c => c.Id.IntegerValue == (int)category);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class CategorySet : IEnumerable
    {
        private readonly List<Category> items = new List<Category>();
        public bool Insert(Category category)
        {
            if (items.Any(c => c.Id == category.Id)) return false;
            items.Add(category);
            return true;
        }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class Settings
    {
        internal Settings() { }
        public Categories Categories { get; } = new Categories();
    }

    /// <summary>Revit 2021 values (the category ElementId equals the value).</summary>
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011,
        OST_Windows = -2000014,
        OST_Doors = -2000023,
        OST_Floors = -2000032,
        OST_Roofs = -2000035,
        OST_Ceilings = -2000038,
        OST_Lines = -2000051,
        OST_Furniture = -2000080,
        OST_Columns = -2000100,
        OST_Stairs = -2000120,
        OST_GenericAnnotation = -2000150,
        OST_GenericModel = -2000151,
        OST_Rooms = -2000160,
        OST_Grids = -2000220,
        OST_Levels = -2000240,
        OST_Views = -2000279,
        OST_Casework = -2001000,
        OST_ElectricalEquipment = -2001040,
        OST_LightingFixtures = -2001120,
        OST_MechanicalEquipment = -2001140,
        OST_PlumbingFixtures = -2001160,
        OST_Site = -2001260,
        OST_ProjectBasePoint = -2001271,
        OST_SharedBasePoint = -2001272,
        OST_StructuralFoundation = -2001300,
        OST_StructuralFraming = -2001320,
        OST_StructuralColumns = -2001330,
        OST_Topography = -2001340,
        OST_SpecialityEquipment = -2001350,
        OST_RvtLinks = -2001352,
        OST_DetailComponents = -2002000,
        OST_Areas = -2003200,
        OST_MEPSpaces = -2003600,
        OST_DuctCurves = -2008000,
        OST_PipeCurves = -2008044,
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        BASEPOINT_ANGLETON_PARAM = -1001580,
        BASEPOINT_EASTWEST_PARAM = -1001581,
        BASEPOINT_NORTHSOUTH_PARAM = -1001582,
        BASEPOINT_ELEVATION_PARAM = -1001583,
        SYMBOL_NAME_PARAM = -1002002,
        SYMBOL_FAMILY_NAME_PARAM = -1002003,
        SYMBOL_ID_PARAM = -1002050,
    }

    public enum FamilySource { Family = 0, Project = 1 }

    public interface IFamilyLoadOptions
    {
        bool OnFamilyFound(bool familyInUse, out bool overwriteParameterValues);
    }

    public static class ElementTransformUtils
    {
        /// <summary>Translates the element's location (and nested instances); needs a transaction.</summary>
        public static void MoveElement(Document document, ElementId elementToMove, XYZ translation)
        {
            var e = document.GetElement(elementToMove) ?? throw new Exceptions.ArgumentException("The element does not exist in the document.");
            if (e.Location == null && !(e is BasePoint)) throw new Exceptions.ArgumentException("The element cannot be moved.");
            document.RecordModified(e, () => e.Translate(-translation));
            e.Translate(translation);
        }
    }

    /// <summary>
    /// Empty in this stub, with only a parameterless constructor. Revit's AddInId is built from the
    /// add-in's Guid and returns it from GetGUID.
    /// </summary>
    public class AddInId { }

    public class UpdaterId
    {
        /// <summary>
        /// Both arguments are dropped in this stub. Revit's UpdaterId keeps them and returns them
        /// through GetAddInId and GetGUID.
        /// </summary>
        public UpdaterId(AddInId addInId, Guid updaterGuid) { }
    }

    public enum ChangePriority
    {
        GridsLevelsReferencePlanes = 0, Annotations, Views, FloorsRoofsStructuralWalls, DoorsWindowsOpenings,
        InteriorWalls, RoomsSpacesZones, Structure, FreeStandingComponents, MassingAndSite, MEPFixtures,
        MEPSystems, MEPCalculations, MEPAccessoriesFittingsSegmentsWires
    }

    public class UpdaterData
    {
        private readonly Document document;
        private readonly ICollection<ElementId> added, modified;
        /// <summary>Stand-in helper: the data an updater receives.</summary>
        public UpdaterData(Document document, ICollection<ElementId> added, ICollection<ElementId> modified)
        {
            this.document = document; this.added = added; this.modified = modified;
        }
        public Document GetDocument() => document;
        public ICollection<ElementId> GetAddedElementIds() => added.ToList();
        public ICollection<ElementId> GetModifiedElementIds() => modified.ToList();
    }

    /// <summary>
    /// Declares no members in this stub. In Revit an updater must implement Execute, GetUpdaterId,
    /// GetChangePriority, GetUpdaterName and GetAdditionalInformation.
    /// </summary>
    public interface IUpdater { }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural = 0, Beam = 1, Brace = 2, Column = 3, Footing = 4, UnknownFraming = 5 }
}
