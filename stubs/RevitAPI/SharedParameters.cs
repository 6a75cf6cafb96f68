// Stand-in for the Revit host API (README): shared parameter files and parameter bindings. A shared
// parameter file holds tab-separated lines "GROUP id name" and "PARAM guid name type category
// groupId visible"; binding a definition to categories gives their elements (instance binding) or
// types (type binding) that parameter, and is saved with the document: "ParameterBindings":
// [{"Name": "Code", "Guid": "...", "Type": "Text", "Instance": true, "Categories": ["Walls"]}].
// Written from the suite's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Newtonsoft.Json;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        /// <summary>
        /// Definitions are not held in memory. Each enumeration rereads the shared parameter file,
        /// and each Create appends a line to it. Binding a definition records it in the document's
        /// bound list and gives the parameter to the matching elements or types already in the
        /// document. It also adds a SharedParameterElement that carries the parameter's GUID.
        /// </summary>
        public Creation.Application Create { get; } = new Creation.Application();
        public string SharedParametersFilename { get; set; }

        /// <summary>Null when no shared parameter file is set or it does not exist.</summary>
        public DefinitionFile OpenSharedParameterFile() => File.Exists(SharedParametersFilename) ? new DefinitionFile(SharedParametersFilename) : null;
    }
}

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        internal Application() { }
        public CategorySet NewCategorySet() => new CategorySet();
        public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new InstanceBinding(categorySet);
        public TypeBinding NewTypeBinding(CategorySet categorySet) => new TypeBinding(categorySet);
    }
}

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Only these kinds exist here, fewer than Revit's ParameterType, which also has kinds such as
    /// URL, Material and many discipline units.
    /// </summary>
    public enum ParameterType { Invalid, Text, Integer, Number, Length, Area, Volume, YesNo }

    public partial class CategorySet : IEnumerable<Category>
    {
        readonly List<Category> categories = new List<Category>();

        public bool IsEmpty => categories.Count == 0;

        public bool Insert(Category category)
        {
            if (categories.Contains(category)) return false;
            categories.Add(category);
            return true;
        }

        public IEnumerator<Category> GetEnumerator() => categories.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DefinitionFile
    {
        internal DefinitionFile(string path) { Groups = new DefinitionGroups(path); }
        public DefinitionGroups Groups { get; }
    }

    public class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        readonly string path;

        internal DefinitionGroups(string path) { this.path = path; }

        internal IEnumerable<string[]> Lines(string kind) => File.ReadAllLines(path).Select(l => l.Split('\t')).Where(l => l[0] == kind);

        internal void Append(params object[] fields) => File.AppendAllText(path, string.Join("\t", fields) + Environment.NewLine);

        public DefinitionGroup Create(string name)
        {
            int id = Lines("GROUP").Select(l => int.Parse(l[1])).DefaultIfEmpty().Max() + 1;
            Append("GROUP", id, name);
            return new DefinitionGroup(this, id.ToString(), name);
        }

        public IEnumerator<DefinitionGroup> GetEnumerator() =>
            Lines("GROUP").Where(l => l.Length == 3).Select(l => new DefinitionGroup(this, l[1], l[2])).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(DefinitionGroups file, string id, string name)
        {
            Name = name;
            Definitions = new Definitions(file, id, this);
        }

        public string Name { get; }
        public Definitions Definitions { get; }
    }

    public class Definitions : IEnumerable<Definition>
    {
        readonly DefinitionGroups file;
        readonly string groupId;
        readonly DefinitionGroup owner;

        internal Definitions(DefinitionGroups file, string groupId, DefinitionGroup owner)
        {
            this.file = file;
            this.groupId = groupId;
            this.owner = owner;
        }

        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            var definition = new ExternalDefinition(options.Name, Guid.NewGuid(), options.Type, options.Visible);
            file.Append("PARAM", definition.GUID, definition.Name, definition.ParameterType, "", groupId, definition.Visible ? 1 : 0);
            return definition;
        }

        public IEnumerator<Definition> GetEnumerator() => file.Lines("PARAM").Where(l => l.Length == 7 && l[5] == groupId)
            .Select(l => (Definition)new ExternalDefinition(l[2], new Guid(l[1]), Enum.TryParse(l[3], out ParameterType type) ? type : ParameterType.Text, l[6] == "1") { OwnerGroup = owner })
            .ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ParameterType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public ParameterType Type { get; }
        public bool Visible { get; set; } = true;
    }

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, Guid guid, ParameterType type, bool visible) : base(name)
        {
            GUID = guid;
            ParameterType = type;
            Visible = visible;
        }

        public Guid GUID { get; }
        public ParameterType ParameterType { get; }
        public bool Visible { get; }
        public DefinitionGroup OwnerGroup { get; internal set; }
    }

    /// <summary>A parameter bound in a document.</summary>
    public class InternalDefinition : Definition
    {
        readonly SharedParameterElement element;

        internal InternalDefinition(string name, SharedParameterElement element) : base(name) { this.element = element; }

        public bool VariesAcrossGroups => element?.VariesAcrossGroups ?? false;

        public void SetAllowVaryBetweenGroups(Document document, bool allowVaryBetweenGroups)
        {
            document.CheckModifiable();
            element.VariesAcrossGroups = allowVaryBetweenGroups;
        }
    }

    public class SharedParameterElement : Element
    {
        [JsonProperty] internal Guid Guid { get; set; }
        [JsonProperty] internal bool VariesAcrossGroups { get; set; }

        public static SharedParameterElement Lookup(Document document, Guid guid) => document.elements.OfType<SharedParameterElement>().FirstOrDefault(e => e.Guid == guid);
        public InternalDefinition GetDefinition() => new InternalDefinition(Name, this);
    }

    public abstract class Binding { }

    public abstract class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories; }
        public CategorySet Categories { get; }
    }

    public class InstanceBinding : ElementBinding
    {
        public InstanceBinding(CategorySet categories) : base(categories) { }
    }

    public class TypeBinding : ElementBinding
    {
        public TypeBinding(CategorySet categories) : base(categories) { }
    }

    [JsonObject(MemberSerialization.OptIn)]
    class BoundParameter
    {
        [JsonProperty] internal string Name;
        [JsonProperty] internal Guid Guid;
        [JsonProperty] internal ParameterType Type;
        [JsonProperty] internal bool Instance;
        [JsonProperty] internal List<string> Categories;
    }

    public partial class Document
    {
        [JsonProperty("ParameterBindings")] readonly List<BoundParameter> boundParameters = new List<BoundParameter>();

        public BindingMap ParameterBindings => new BindingMap(this, boundParameters);
    }

    public class BindingMap
    {
        readonly Document document;
        readonly List<BoundParameter> bound;

        internal BindingMap(Document document, List<BoundParameter> bound)
        {
            this.document = document;
            this.bound = bound;
        }

        [System.Runtime.CompilerServices.IndexerName("BindingOf")]
        public Binding this[Definition definition] => Binding(bound.FirstOrDefault(b => b.Name == definition.Name));
        public Binding get_Item(Definition key) => this[key];

        public DefinitionBindingMapIterator ForwardIterator() =>
            new DefinitionBindingMapIterator(bound.Select(b => (Definition)new InternalDefinition(b.Name, SharedParameterElement.Lookup(document, b.Guid))).ToList());

        /// <summary>Binds the parameter, giving it to the elements or types of the categories; false when a parameter of that name is bound already.</summary>
        public bool Insert(Definition definition, Binding binding)
        {
            document.CheckModifiable();
            if (bound.Any(b => b.Name == definition.Name)) return false;
            var external = definition as ExternalDefinition;
            var parameter = new BoundParameter
            {
                Name = definition.Name, Guid = external?.GUID ?? Guid.NewGuid(), Type = external?.ParameterType ?? ParameterType.Text,
                Instance = binding is InstanceBinding, Categories = ((ElementBinding)binding).Categories.Select(c => c.Name).ToList(),
            };
            bound.Add(parameter);
            Give(parameter);
            var shared = Element.Create<SharedParameterElement>(document, document.elements.Max(e => e.Id.Value) + 1);
            shared.Name = definition.Name;
            shared.Guid = parameter.Guid;
            document.elements.Add(shared);
            return true;
        }

        /// <summary>The stand-in keeps no parameter groups.</summary>
        public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup) => Insert(key, item);

        /// <summary>Binds a bound parameter to the binding's categories instead; false when it is not bound.</summary>
        public bool ReInsert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            document.CheckModifiable();
            BoundParameter parameter = bound.FirstOrDefault(b => b.Name == key.Name);
            if (parameter == null) return false;
            // Elements of categories dropped by the new binding keep the parameter here, unlike
            // Revit, which removes it from them.
            parameter.Instance = item is InstanceBinding;
            parameter.Categories = ((ElementBinding)item).Categories.Select(c => c.Name).ToList();
            Give(parameter);
            return true;
        }

        void Give(BoundParameter parameter)
        {
            // Only elements already in the document get the parameter, so elements added later do
            // not have it, unlike Revit, where a binding applies to every element of its
            // categories. Instance bindings go to non-type elements, and type bindings go to
            // ElementTypes.
            foreach (Element element in document.elements.Where(e => e.Category != null && parameter.Categories.Contains(e.Category.Name) && e is ElementType != parameter.Instance))
                element.AddParameter(parameter.Name, parameter.Type == ParameterType.Text ? StorageType.String
                    : parameter.Type == ParameterType.Integer || parameter.Type == ParameterType.YesNo ? StorageType.Integer : StorageType.Double);
        }

        Binding Binding(BoundParameter parameter)
        {
            if (parameter == null) return null;
            var categories = new CategorySet();
            foreach (Category category in document.AllCategories().Where(c => parameter.Categories.Contains(c.Name))) categories.Insert(category);
            return parameter.Instance ? new InstanceBinding(categories) : (Binding)new TypeBinding(categories);
        }
    }

    /// <summary>
    /// Has no Current, unlike Revit's iterator, whose Current gives the binding of the definition
    /// at Key.
    /// </summary>
    public class DefinitionBindingMapIterator
    {
        readonly List<Definition> definitions;
        int index = -1;

        internal DefinitionBindingMapIterator(List<Definition> definitions) { this.definitions = definitions; }

        public Definition Key => definitions[index];
        public void Reset() => index = -1;
        public bool MoveNext() => ++index < definitions.Count;
    }

    public partial class Element
    {
        internal void AddParameter(string name, StorageType storageType)
        {
            if (LookupParameter(name) == null) parameters.Add(new Parameter(name, storageType) { Element = this });
        }
    }

    public partial class Parameter
    {
        Parameter() { }

        internal Parameter(string name, StorageType storageType)
        {
            this.name = name;
            this.storageType = storageType;
        }
    }
}
