// Stand-in for the Revit host API (README): extensible storage, data of registered schemas kept on
// elements and saved with the document: an element's "Entities": {"<schema guid>": {"<field>": value}}.
// Written from the suite's callers.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB.ExtensibleStorage;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        [JsonProperty("Entities")] readonly Dictionary<Guid, Dictionary<string, object>> entities = new Dictionary<Guid, Dictionary<string, object>>();

        /// <summary>An entity that is not valid when the element holds no data of that schema.</summary>
        public Entity GetEntity(Schema schema) =>
            entities.TryGetValue(schema.GUID, out Dictionary<string, object> values) ? new Entity(schema, values) : new Entity(null, null);

        public void SetEntity(Entity entity)
        {
            Document.CheckModifiable();
            entities[entity.Schema.GUID] = new Dictionary<string, object>(entity.Values);
        }

        public bool DeleteEntity(Schema schema)
        {
            Document.CheckModifiable();
            return entities.Remove(schema.GUID);
        }
    }
}

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public, Vendor, Application }

    public class Schema
    {
        static readonly Dictionary<Guid, Schema> registered = new Dictionary<Guid, Schema>();
        readonly List<string> fieldNames;

        internal Schema(Guid guid, string name, List<string> fieldNames)
        {
            GUID = guid;
            SchemaName = name;
            this.fieldNames = fieldNames;
            lock (registered) registered[guid] = this;
        }

        public Guid GUID { get; }
        public string SchemaName { get; }

        public static Schema Lookup(Guid guid)
        {
            lock (registered) return registered.TryGetValue(guid, out Schema schema) ? schema : null;
        }

        public Field GetField(string name) => fieldNames.Contains(name) ? new Field(name) : null;
    }

    public class Field
    {
        internal Field(string name) { FieldName = name; }
        public string FieldName { get; }
    }

    public class FieldBuilder
    {
        internal FieldBuilder(string name) { FieldName = name; }
        public string FieldName { get; }
    }

    /// <summary>Access levels and documentation are taken and not enforced: every add-in reads and writes.</summary>
    public class SchemaBuilder
    {
        readonly Guid guid;
        readonly List<string> fieldNames = new List<string>();
        string name;

        public SchemaBuilder(Guid guid) { this.guid = guid; }

        public void SetReadAccessLevel(AccessLevel level) { }
        public void SetWriteAccessLevel(AccessLevel level) { }
        public void SetDocumentation(string documentation) { }
        public void SetSchemaName(string schemaName) { name = schemaName; }

        /// <summary>
        /// The field type is ignored, so entities take any value type under this field; Revit keeps
        /// the type with the schema.
        /// </summary>
        public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
        {
            fieldNames.Add(fieldName);
            return new FieldBuilder(fieldName);
        }

        public Schema Finish() => new Schema(guid, name, fieldNames);
    }

    public class Entity
    {
        internal readonly Dictionary<string, object> Values;

        public Entity(Schema schema) : this(schema, new Dictionary<string, object>()) { }

        internal Entity(Schema schema, Dictionary<string, object> values)
        {
            Schema = schema;
            Values = values == null ? null : new Dictionary<string, object>(values);
        }

        public Schema Schema { get; }
        public bool IsValid() => Schema != null;
        public void Set<T>(Field field, T value) { Values[field.FieldName] = value; }
        public T Get<T>(Field field) => Values.TryGetValue(field.FieldName, out object value) ? (T)Convert.ChangeType(value, typeof(T)) : default(T);
    }
}
