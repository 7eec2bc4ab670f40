// Plain stand-in for the Revit 2021 API (Revit is a host program, not rebuilt here): only the members
// the project calls. Parameters and definitions (UnitType / ParameterType / ForgeTypeId side by side),
// shared parameter files (*META / *GROUP / *PARAM, tab separated) and parameter bindings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum StorageType { None = 0, Integer = 1, Double = 2, String = 3, ElementId = 4 }

    /// <summary>Revit 2021 legacy unit types (deprecated in 2021, removed in 2022).</summary>
    public enum UnitType { UT_Undefined = -2, UT_Custom = -1, UT_Length = 0, UT_Area = 1, UT_Volume = 2, UT_Angle = 3, UT_Number = 4 }

    /// <summary>Revit 2021 parameter types (deprecated in 2022).</summary>
    public enum ParameterType { Invalid = 0, Text = 1, Integer = 2, Number = 3, Length = 4, Area = 5, Volume = 6, Angle = 7, URL = 8, Material = 9, YesNo = 10 }

    /// <summary>Parameter groups (pre-2022 enum); the project uses the names only.</summary>
    public enum BuiltInParameterGroup { INVALID = -1, PG_TEXT, PG_IDENTITY_DATA, PG_CONSTRAINTS }

    internal static class ParameterTypes
    {
        internal static StorageType Storage(ParameterType t)
        {
            switch (t)
            {
                case ParameterType.Text: case ParameterType.URL: return StorageType.String;
                case ParameterType.Integer: case ParameterType.YesNo: return StorageType.Integer;
                case ParameterType.Material: return StorageType.ElementId;
                case ParameterType.Invalid: return StorageType.None;
                default: return StorageType.Double;
            }
        }

        internal static UnitType Unit(ParameterType t)
        {
            switch (t)
            {
                case ParameterType.Length: return UnitType.UT_Length;
                case ParameterType.Area: return UnitType.UT_Area;
                case ParameterType.Volume: return UnitType.UT_Volume;
                case ParameterType.Angle: return UnitType.UT_Angle;
                case ParameterType.Number: case ParameterType.Integer: return UnitType.UT_Number;
                default: return UnitType.UT_Undefined;
            }
        }

        /// <summary>Shared parameter file DATATYPE, e.g. LENGTH -> Length.</summary>
        internal static ParameterType FromDataType(string dataType)
        {
            switch (dataType.Trim().ToUpperInvariant())
            {
                case "TEXT": return ParameterType.Text;
                case "INTEGER": return ParameterType.Integer;
                case "NUMBER": return ParameterType.Number;
                case "LENGTH": return ParameterType.Length;
                case "AREA": return ParameterType.Area;
                case "VOLUME": return ParameterType.Volume;
                case "ANGLE": return ParameterType.Angle;
                case "URL": return ParameterType.URL;
                case "MATERIAL": return ParameterType.Material;
                case "YESNO": return ParameterType.YesNo;
                // Any other DATATYPE gives Invalid in this stub, while Revit's shared parameter
                // files also accept further types such as CURRENCY. A parameter made from such a
                // definition gets StorageType.None here, so it holds no value.
                default: return ParameterType.Invalid;
            }
        }
    }

    public abstract class Definition
    {
        public abstract string Name { get; }
        public abstract ParameterType ParameterType { get; }
        public UnitType UnitType => ParameterTypes.Unit(ParameterType);
    }

    public class InternalDefinition : Definition
    {
        private readonly string name;
        private readonly ParameterType type;
        internal InternalDefinition(string name, ParameterType type) { this.name = name; this.type = type; }
        internal InternalDefinition(BuiltInParameter bip, ParameterType type) : this(bip.ToString(), type) { BuiltInParameter = bip; }
        public override string Name => name;
        public override ParameterType ParameterType => type;
        public BuiltInParameter BuiltInParameter { get; } = BuiltInParameter.INVALID;
    }

    public class ExternalDefinition : Definition
    {
        private readonly string name;
        private readonly ParameterType type;
        internal ExternalDefinition(Guid guid, string name, ParameterType type)
        {
            GUID = guid; this.name = name; this.type = type;
        }
        public Guid GUID { get; }
        public override string Name => name;
        public override ParameterType ParameterType => type;
    }

    public class Parameter
    {
        internal object RawValue;
        internal Parameter(Element element, Definition definition, bool isReadOnly)
        {
            Element = element; Definition = definition; IsReadOnly = isReadOnly;
            StorageType = ParameterTypes.Storage(definition.ParameterType);
            RawValue = StorageType == StorageType.Double ? 0.0 : StorageType == StorageType.Integer ? (object)0 :
                       StorageType == StorageType.ElementId ? ElementId.InvalidElementId : null;
        }

        public Element Element { get; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly { get; }

        public double AsDouble() => RawValue is double d ? d : 0.0;
        public int AsInteger() => RawValue is int i ? i : 0;
        public string AsString() => StorageType == StorageType.String ? RawValue as string : null;
        public ElementId AsElementId() => RawValue as ElementId ?? ElementId.InvalidElementId;

        /// <summary>Display units of the document for measurable values, otherwise the unit-less value.</summary>
        public ForgeTypeId GetUnitTypeId()
        {
            if (StorageType != StorageType.Double || Definition.UnitType == UnitType.UT_Undefined)
                throw new Exceptions.InvalidOperationException("The parameter does not have a unit.");
            return Element.Document.GetUnits().GetFormatOptions(Definition.UnitType).GetUnitTypeId();
        }

        /// <summary>The value as shown in the UI: display units, rounded to the document's accuracy.</summary>
        public string AsValueString()
        {
            switch (StorageType)
            {
                case StorageType.Double:
                    if (Definition.UnitType == UnitType.UT_Undefined) return AsDouble().ToString(CultureInfo.CurrentCulture);
                    var fo = Element.Document.GetUnits().GetFormatOptions(Definition.UnitType);
                    return fo.Format(AsDouble());
                case StorageType.Integer: return AsInteger().ToString(CultureInfo.CurrentCulture);
                case StorageType.String: return AsString();
                case StorageType.ElementId:
                    var e = Element.Document.GetElement(AsElementId());
                    return e?.Name;
                default: return null;
            }
        }

        public bool Set(double value) => SetRaw(StorageType.Double, value);
        public bool Set(int value) => SetRaw(StorageType.Integer, value);
        public bool Set(string value) => SetRaw(StorageType.String, value);

        /// <summary>Needs a transaction; false for a value of another storage type.</summary>
        private bool SetRaw(StorageType type, object value)
        {
            if (IsReadOnly) throw new Exceptions.InvalidOperationException("The parameter is read-only.");
            Element.Document.RequireTransaction();
            if (type != StorageType) return false;
            var old = RawValue;
            Element.Document.RecordModified(Element, () => RawValue = old);
            RawValue = value;
            return true;
        }
    }

    public class ParameterSet : IEnumerable
    {
        private readonly List<Parameter> items;
        internal ParameterSet(IEnumerable<Parameter> items) { this.items = items.ToList(); }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    // ---------------------------------------------------------------- shared parameter file

    public class DefinitionFile
    {
        internal DefinitionFile() { Groups = new DefinitionGroups(); }
        public DefinitionGroups Groups { get; }

        /// <summary>Parses the *META / *GROUP / *PARAM sections; each header row names its columns.</summary>
        internal static DefinitionFile Parse(string path)
        {
            var file = new DefinitionFile();
            var headers = new Dictionary<string, string[]>();
            var groupsById = new Dictionary<string, DefinitionGroup>();
            foreach (var raw in File.ReadAllLines(path))
            {
                if (raw.Length == 0 || raw.StartsWith("#")) continue;
                var cells = raw.Split('\t');
                if (cells[0].StartsWith("*")) { headers[cells[0].Substring(1)] = cells; continue; }
                if (!headers.TryGetValue(cells[0], out var head)) continue;
                string Cell(string column)
                {
                    var i = Array.IndexOf(head, column);
                    return i >= 0 && i < cells.Length ? cells[i] : "";
                }
                if (cells[0] == "GROUP")
                {
                    var g = new DefinitionGroup(Cell("NAME"));
                    groupsById[Cell("ID")] = g;
                    file.Groups.items.Add(g);
                }
                else if (cells[0] == "PARAM")
                {
                    if (!groupsById.TryGetValue(Cell("GROUP"), out var g)) throw new Exceptions.InvalidOperationException("The shared parameter file names an unknown group.");
                    var def = new ExternalDefinition(Guid.Parse(Cell("GUID")), Cell("NAME"), ParameterTypes.FromDataType(Cell("DATATYPE")));
                    g.Definitions.items.Add(def);
                }
            }
            return file;
        }
    }

    public class DefinitionGroups : IEnumerable
    {
        internal readonly List<DefinitionGroup> items = new List<DefinitionGroup>();
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(string name) { Name = name; }
        public string Name { get; }
        public Definitions Definitions { get; } = new Definitions();
    }

    public class Definitions : IEnumerable
    {
        internal readonly List<Definition> items = new List<Definition>();
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    // ---------------------------------------------------------------- bindings

    public abstract class Binding { }

    public abstract class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories; }
        public CategorySet Categories { get; set; }
    }

    public class InstanceBinding : ElementBinding
    {
        public InstanceBinding(CategorySet categories) : base(categories) { }
    }

    /// <summary>
    /// Project parameter bindings. Insert adds the definition as a parameter to every element of the
    /// bound categories (instance binding: instances, type binding: element types), and to elements
    /// added later. Shared definitions match by GUID, others by name.
    /// </summary>
    public class BindingMap
    {
        private readonly Document document;
        private readonly List<KeyValuePair<Definition, ElementBinding>> map = new List<KeyValuePair<Definition, ElementBinding>>();
        internal BindingMap(Document document) { this.document = document; }

        private static bool Same(Definition a, Definition b) =>
            a is ExternalDefinition ea && b is ExternalDefinition eb ? ea.GUID == eb.GUID : a.Name == b.Name;

        public bool Contains(Definition key) => map.Any(kv => Same(kv.Key, key));
        /// <summary>
        /// This stub ignores the parameterGroup argument. In Revit, that argument sets the group
        /// under which the bound parameter appears in the element properties.
        /// </summary>
        public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            document.RequireTransaction();
            if (key == null || !(item is ElementBinding binding)) throw new Exceptions.ArgumentNullException(nameof(item));
            if (Contains(key)) return false;
            var entry = new KeyValuePair<Definition, ElementBinding>(key, binding);
            map.Add(entry);
            var touched = new List<Element>();
            foreach (var e in document.AllElements)
                if (AddTo(e, key, binding)) touched.Add(e);
            document.RecordChange(() =>
            {
                map.Remove(entry);
                foreach (var e in touched) e.parameters.RemoveAll(p => ReferenceEquals(p.Definition, key));
            });
            return true;
        }

        private static bool AddTo(Element e, Definition def, ElementBinding binding)
        {
            if (!e.categoryId.HasValue || (binding is InstanceBinding) == (e is ElementType)) return false;
            if (!binding.Categories.Cast<Category>().Any(c => c.Id.IntegerValue == (int)e.categoryId.Value)) return false;
            if (e.parameters.Any(p => Same(p.Definition, def))) return false;
            e.parameters.Add(new Parameter(e, def, false));
            return true;
        }

        internal void ApplyTo(Element e)
        {
            foreach (var kv in map) AddTo(e, kv.Key, kv.Value);
        }
    }
}
