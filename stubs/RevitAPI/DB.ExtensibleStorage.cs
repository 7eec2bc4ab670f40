// Plain stand-in for the Revit 2021 API (Revit is a host program, not rebuilt here): only the members
// the project calls. Extensible storage: schemas live process-wide (Schema.ListSchemas), entities
// are stored on elements (Element.GetEntity / SetEntity); simple and array fields round-trip.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public = 1, Vendor = 2, Application = 3 }

    public enum ContainerType { Simple = 0, Array = 1, Map = 2 }

    public class Schema
    {
        private static readonly List<Schema> registry = new List<Schema>();
        private readonly List<Field> fields = new List<Field>();

        internal Schema(Guid guid, IEnumerable<FieldBuilder> builders)
        {
            GUID = guid;
            foreach (var b in builders) fields.Add(new Field(this, b));
        }

        public Guid GUID { get; }

        /// <summary>Every schema in memory in this session.</summary>
        public static IList<Schema> ListSchemas() { lock (registry) return registry.ToList(); }

        public Field GetField(string name) => fields.FirstOrDefault(f => f.FieldName == name);

        internal static Schema Register(Schema schema)
        {
            lock (registry)
            {
                if (registry.Any(s => s.GUID == schema.GUID))
                    throw new Exceptions.InvalidOperationException("A schema with this GUID already exists.");
                registry.Add(schema);
            }
            return schema;
        }
    }

    public class SchemaBuilder
    {
        private readonly Guid guid;
        private readonly List<FieldBuilder> fields = new List<FieldBuilder>();
        private string name, vendorId;
        private AccessLevel read = AccessLevel.Public, write = AccessLevel.Public;

        public SchemaBuilder(Guid guid) { this.guid = guid; }

        public SchemaBuilder SetReadAccessLevel(AccessLevel level) { read = level; return this; }
        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) { write = level; return this; }
        public SchemaBuilder SetVendorId(string vendorId) { this.vendorId = vendorId; return this; }
        public SchemaBuilder SetSchemaName(string schemaName) { name = schemaName; return this; }

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType) => Add(fieldName, fieldType, ContainerType.Simple);
        public FieldBuilder AddArrayField(string fieldName, Type fieldType) => Add(fieldName, fieldType, ContainerType.Array);

        private FieldBuilder Add(string fieldName, Type type, ContainerType container)
        {
            if (fields.Any(f => f.Name == fieldName)) throw new Exceptions.ArgumentException($"A field named '{fieldName}' already exists.");
            var b = new FieldBuilder(fieldName, type, container);
            fields.Add(b);
            return b;
        }

        /// <summary>Builds and registers the schema; a second schema with the same GUID throws.</summary>
        public Schema Finish()
        {
            if (string.IsNullOrEmpty(name)) throw new Exceptions.InvalidOperationException("The schema has no name.");
            if ((read == AccessLevel.Vendor || write == AccessLevel.Vendor) && string.IsNullOrEmpty(vendorId))
                throw new Exceptions.InvalidOperationException("Vendor access needs a vendor id.");
            return Schema.Register(new Schema(guid, fields));
        }
    }

    public class FieldBuilder
    {
        internal FieldBuilder(string name, Type type, ContainerType container) { Name = name; ValueType = type; Container = container; }
        internal string Name { get; }
        internal Type ValueType { get; }
        internal ContainerType Container { get; }
        public FieldBuilder SetDocumentation(string documentation) { return this; }
    }

    public class Field
    {
        internal Field(Schema schema, FieldBuilder b)
        {
            Schema = schema; FieldName = b.Name; ValueType = b.ValueType; ContainerType = b.Container;
        }
        public Schema Schema { get; }
        public string FieldName { get; }
        public Type ValueType { get; }
        public ContainerType ContainerType { get; }

        /// <summary>The T that Get/Set take: the value type, or IList of it for an array field.</summary>
        internal Type AccessType => ContainerType == ContainerType.Array ? typeof(IList<>).MakeGenericType(ValueType) : ValueType;
    }

    /// <summary>Values of one schema; an Entity made without a schema is invalid (IsValid() false).</summary>
    public class Entity
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Entity() { }
        public Entity(Schema schema) { Schema = schema ?? throw new Exceptions.ArgumentNullException(nameof(schema)); }

        public Schema Schema { get; }
        public bool IsValid() => Schema != null;

        private Field Resolve(Field field, Type t)
        {
            if (!IsValid()) throw new Exceptions.InvalidOperationException("The entity is not valid.");
            if (field == null || field.Schema != Schema) throw new Exceptions.ArgumentException("The field does not belong to the entity's schema.");
            if (t != field.AccessType) throw new Exceptions.ArgumentException($"The field '{field.FieldName}' is accessed as {field.AccessType.Name}, not {t.Name}.");
            return field;
        }

        public void Set<FieldType>(Field field, FieldType value)
        {
            Resolve(field, typeof(FieldType));
            values[field.FieldName] = field.ContainerType == ContainerType.Array ? CopyList(value) : value;
        }

        public void Set<FieldType>(string fieldName, FieldType value) => Set(Schema?.GetField(fieldName), value);

        public FieldType Get<FieldType>(Field field)
        {
            Resolve(field, typeof(FieldType));
            if (!values.TryGetValue(field.FieldName, out var v))
                return field.ContainerType == ContainerType.Array ? (FieldType)CopyList(null, field.ValueType) : default;
            return field.ContainerType == ContainerType.Array ? (FieldType)CopyList(v) : (FieldType)v;
        }

        private static object CopyList(object source, Type itemType = null)
        {
            var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(
                itemType ?? source.GetType().GetInterfaces().Concat(new[] { source.GetType() })
                    .First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>)).GetGenericArguments()[0]));
            if (source is System.Collections.IEnumerable items) foreach (var i in items) list.Add(i);
            return list;
        }

        internal Entity Copy()
        {
            var e = Schema == null ? new Entity() : new Entity(Schema);
            foreach (var kv in values) e.values[kv.Key] = kv.Value is System.Collections.IList ? CopyList(kv.Value) : kv.Value;
            return e;
        }
    }
}
