// Stand-in for Revit's API (RevitAPI.dll), written from the add-in's calls so that it builds and
// its tests run without Revit; not Autodesk's code. Schemas live for the session; entities are
// copied in and out of the elements that hold them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public class Field
    {
        internal Field(string name, Type valueType, Type keyType)
        {
            FieldName = name; ValueType = valueType; KeyType = keyType;
        }

        public string FieldName { get; }
        public Type ValueType { get; }
        public Type KeyType { get; }
        public string Documentation { get; internal set; }
    }

    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> Schemas = new Dictionary<Guid, Schema>();
        private readonly List<Field> _fields;

        internal Schema(Guid guid, string name, string vendorId, Guid applicationGuid, List<Field> fields)
        {
            GUID = guid; SchemaName = name; VendorId = vendorId; ApplicationGUID = applicationGuid; _fields = fields;
        }

        public Guid GUID { get; }
        public string SchemaName { get; }
        public string VendorId { get; }
        public Guid ApplicationGUID { get; }

        public static Schema Lookup(Guid guid) => Schemas.TryGetValue(guid, out var schema) ? schema : null;

        public Field GetField(string name) => _fields.FirstOrDefault(t => t.FieldName == name);

        internal static Schema Register(Schema schema)
        {
            if (Schemas.ContainsKey(schema.GUID)) throw new InvalidOperationException("A schema with this GUID already exists.");
            return Schemas[schema.GUID] = schema;
        }
    }

    public class FieldBuilder
    {
        private readonly Field _field;
        internal FieldBuilder(Field field) { _field = field; }

        public FieldBuilder SetDocumentation(string documentation)
        {
            _field.Documentation = documentation;
            return this;
        }
    }

    public class SchemaBuilder
    {
        private readonly Guid _guid;
        private readonly List<Field> _fields = new List<Field>();
        private string _name, _vendorId;
        private Guid _applicationGuid;

        public SchemaBuilder(Guid guid) { _guid = guid; }

        public SchemaBuilder SetSchemaName(string name) { _name = name; return this; }
        /// <summary>
        /// The documentation passed in is dropped in this stub, while Revit keeps it and returns it
        /// from the finished schema's Documentation.
        /// </summary>
        public SchemaBuilder SetDocumentation(string documentation) => this;
        public SchemaBuilder SetVendorId(string vendorId) { _vendorId = vendorId; return this; }
        public SchemaBuilder SetApplicationGUID(Guid applicationGuid) { _applicationGuid = applicationGuid; return this; }

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType) => Add(new Field(fieldName, fieldType, null));

        public FieldBuilder AddMapField(string fieldName, Type keyType, Type valueType) => Add(new Field(fieldName, valueType, keyType));

        private FieldBuilder Add(Field field)
        {
            if (_fields.Any(t => t.FieldName == field.FieldName)) throw new ArgumentException("The field already exists.");
            _fields.Add(field);
            return new FieldBuilder(field);
        }

        public Schema Finish()
        {
            if (string.IsNullOrEmpty(_name)) throw new InvalidOperationException("The schema has no name.");
            return Schema.Register(new Schema(_guid, _name, _vendorId, _applicationGuid, _fields.ToList()));
        }
    }

    public class Entity
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>
        /// An entity of no schema, as an element without data gives.
        /// </summary>
        public Entity() { }

        public Entity(Schema schema) { Schema = schema ?? throw new ArgumentNullException(nameof(schema)); }

        public Entity(Entity other)
        {
            Schema = other.Schema;
            foreach (var pair in other._values) _values[pair.Key] = Copy(pair.Value);
        }

        public Schema Schema { get; }

        public bool IsValid() => Schema != null;

        public T Get<T>(string fieldName)
        {
            var field = FieldOf(fieldName);
            if (_values.TryGetValue(fieldName, out var value)) return (T)Copy(value);
            if (field.KeyType != null) return (T)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(field.KeyType, field.ValueType));
            return field.ValueType == typeof(ElementId) ? (T)(object)ElementId.InvalidElementId : default;
        }

        public void Set<T>(string fieldName, T value)
        {
            var field = FieldOf(fieldName);
            var expected = field.KeyType != null
                ? typeof(IDictionary<,>).MakeGenericType(field.KeyType, field.ValueType)
                : field.ValueType;
            if (expected != typeof(T)) throw new ArgumentException("Requested type does not match the field type.");
            _values[fieldName] = Copy(value);
        }

        private Field FieldOf(string fieldName) =>
            Schema?.GetField(fieldName) ?? throw new ArgumentException($"The schema has no field {fieldName}.");

        private static object Copy(object value)
        {
            if (!(value is IDictionary map)) return value;
            var copy = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(value.GetType().GetGenericArguments()));
            foreach (DictionaryEntry entry in map) copy.Add(entry.Key, entry.Value);
            return copy;
        }
    }
}
