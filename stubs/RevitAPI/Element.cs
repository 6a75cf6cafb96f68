// Stand-in for the Revit host API (README): elements with their ids, categories and parameters,
// families and their types, as a document file holds them (Document.cs). Written from the suite's
// callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>
    {
        public ElementId(long id) { Value = id; }

        public static ElementId InvalidElementId { get; } = new ElementId(-1);
        public long Value { get; }
        public int IntegerValue => (int)Value;

        public bool Equals(ElementId other) => other is object && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    /// <summary>A built-in category is named as its member without "OST_" (OST_Walls: "Walls").</summary>
    public enum BuiltInCategory
    {
        OST_Areas = -2001, OST_Cameras = -2002, OST_Ceilings = -2003, OST_Floors = -2004,
        OST_Materials = -2005, OST_Roofs = -2006, OST_Rooms = -2007, OST_Walls = -2008,
    }

    public class Category
    {
        internal Category(string name, long id)
        {
            Name = name;
            Id = new ElementId(id);
        }

        public ElementId Id { get; }
        public string Name { get; }
        /// <summary>A category of the stand-in's files has no material of its own.</summary>
        public Material Material => null;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class Element
    {
        [JsonProperty("Id")] long id;
        [JsonProperty("Name")] string name;
        [JsonProperty("Category")] string category;
        [JsonProperty("TypeId")] long? typeId;
        [JsonProperty("Parameters")] readonly List<Parameter> parameters = new List<Parameter>();

        public Document Document { get; private set; }
        public ElementId Id => new ElementId(id);
        public Category Category => Document.Category(category);

        public string Name
        {
            get => name;
            set
            {
                Document.CheckModifiable();
                name = value;
            }
        }

        public ElementId GetTypeId() => new ElementId(typeId ?? -1);
        public Parameter LookupParameter(string name) => parameters.FirstOrDefault(p => p.Definition.Name == name);
        public IList<Parameter> GetParameters(string name) => parameters.Where(p => p.Definition.Name == name).ToList();
        public Parameter get_Parameter(Definition parameterDefinition) => LookupParameter(parameterDefinition.Name);

        internal void Attach(Document document)
        {
            Document = document;
            foreach (Parameter parameter in parameters) parameter.Element = this;
        }
    }

    public partial class ElementType : Element
    {
        [JsonProperty("FamilyName")] string familyName;

        public virtual string FamilyName => familyName;
    }

    public partial class Family : Element
    {
        public ISet<ElementId> GetFamilySymbolIds() =>
            new HashSet<ElementId>(Document.elements.OfType<FamilySymbol>().Where(s => s.Family == this).Select(s => s.Id));
    }

    public class FamilySymbol : ElementType
    {
        [JsonProperty("FamilyId")] internal long familyId;

        public Family Family => (Family)Document.GetElement(new ElementId(familyId));
        public override string FamilyName => Family.Name;
    }

    public partial class FamilyInstance : Element
    {
        public FamilySymbol Symbol => (FamilySymbol)Document.GetElement(GetTypeId());
    }

    public enum StorageType { None, Integer, Double, String, ElementId }

    public partial class Definition
    {
        internal Definition(string name) { Name = name; }
        public string Name { get; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class Parameter
    {
        [JsonProperty("Name")] string name;
        [JsonProperty("Storage")] StorageType storageType;
        [JsonProperty("Value")] object value;
        [JsonProperty("ReadOnly", DefaultValueHandling = DefaultValueHandling.Ignore)] bool readOnly;
        internal Element Element;

        public Definition Definition => new Definition(name, dataType);
        public StorageType StorageType => storageType;
        public bool IsReadOnly => readOnly;

        public string AsString() => storageType == StorageType.String ? (string)value : null;
        public double AsDouble() => storageType == StorageType.Double ? Convert.ToDouble(value) : 0;
        public int AsInteger() => storageType == StorageType.Integer ? Convert.ToInt32(value) : 0;
        public ElementId AsElementId() => storageType == StorageType.ElementId ? new ElementId(Convert.ToInt64(value)) : ElementId.InvalidElementId;
        /// <summary>
        /// Gives the raw stored value in invariant culture, while Revit formats it with the
        /// document's display units.
        /// </summary>
        public string AsValueString() => Convert.ToString(value, CultureInfo.InvariantCulture);

        public bool Set(string value) => Set(StorageType.String, value);
        public bool Set(double value) => Set(StorageType.Double, value);
        public bool Set(int value) => Set(StorageType.Integer, value);
        public bool Set(ElementId value) => Set(StorageType.ElementId, value.Value);

        /// <summary>A read-only parameter, or a value of another storage type, is refused.</summary>
        bool Set(StorageType type, object newValue)
        {
            if (readOnly || type != storageType) return false;
            Element.Document.CheckModifiable();
            value = newValue;
            return true;
        }
    }

    /// <summary>What a command gives back to be shown on failure; no caller fills it.</summary>
    public class ElementSet { }

    /// <summary>The selected categories handed to an availability check.</summary>
    public partial class CategorySet { }
}
