// Stand-in for the Revit host API (README): documents and transactions. A model (.rvt) or family
// (.rfa) file is, for the stand-in, a JSON file of the document's elements; "$type" names an element
// class other than Element, parameters give their storage type:
//   {"Elements": [
//     {"$type": "Family", "Id": 1, "Name": "Desk"},
//     {"$type": "FamilySymbol", "Id": 2, "Name": "1200", "FamilyId": 1},
//     {"$type": "FamilyInstance", "Id": 3, "Name": "1200", "Category": "Furniture", "TypeId": 2,
//      "Parameters": [{"Name": "Mark", "Storage": "String", "Value": "D1"}]}]}
// Written from the suite's callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Autodesk.Revit.DB
{
    [JsonObject(MemberSerialization.OptIn)]
    public partial class Document
    {
        internal static readonly JsonSerializerSettings format = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new ClassNames(),
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter() },
            Formatting = Formatting.Indented,
        };

        [JsonProperty("Elements")] internal readonly List<Element> elements = new List<Element>();
        readonly List<Category> categories = Enum.GetValues(typeof(BuiltInCategory)).Cast<BuiltInCategory>()
            .Select(c => new Category(c.ToString().Substring("OST_".Length), (long)c)).ToList();
        internal Transaction transaction;

        internal Document(Application application, string pathName)
        {
            Application = application;
            PathName = pathName;
            Read(File.ReadAllText(pathName));
        }

        public Application Application { get; }
        public string PathName { get; private set; }

        public Element GetElement(ElementId id) => elements.FirstOrDefault(e => e.Id == id);

        public void Save() => File.WriteAllText(PathName, Write());

        public void SaveAs(string filepath)
        {
            PathName = filepath;
            Save();
        }

        internal string Write() => JsonConvert.SerializeObject(this, format);

        /// <summary>Loads the elements from a file's text: on opening, and when a transaction rolls back.</summary>
        internal void Read(string text)
        {
            elements.Clear();
            JsonConvert.PopulateObject(text, this, format);
            foreach (Element element in elements) element.Attach(this);
        }

        /// <summary>The category of that name; a name that is no BuiltInCategory gets a category of its own.</summary>
        internal Category Category(string name)
        {
            if (name == null) return null;
            Category category = categories.FirstOrDefault(c => c.Name == name);
            if (category == null) categories.Add(category = new Category(name, -1000000 - categories.Count));
            return category;
        }

        internal void CheckModifiable()
        {
            if (transaction == null) throw new InvalidOperationException("The document is modified outside a transaction.");
        }

        class ClassNames : ISerializationBinder
        {
            public Type BindToType(string assemblyName, string typeName) =>
                typeof(Element).Assembly.GetTypes().FirstOrDefault(t => t.Name == typeName) ?? throw new JsonSerializationException("No element class " + typeName);

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = null;
                typeName = serializedType.Name;
            }
        }
    }

    public enum TransactionStatus { Uninitialized, Started, Committed, RolledBack }

    /// <summary>Changes to a document need an open transaction; rolling back restores the document as it was at Start.</summary>
    public class Transaction : IDisposable
    {
        readonly Document document;
        string before;
        TransactionStatus status;

        public Transaction(Document document, string name) { this.document = document; }
        public Transaction(Document document) : this(document, null) { }

        public TransactionStatus Start()
        {
            if (document.transaction != null) throw new InvalidOperationException("Another transaction is open.");
            before = document.Write();
            document.transaction = this;
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Start(string name) => Start();

        public TransactionStatus Commit()
        {
            End();
            return status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            End();
            document.Read(before);
            return status = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started) RollBack();
        }

        void End()
        {
            if (status != TransactionStatus.Started) throw new InvalidOperationException("The transaction is not started.");
            document.transaction = null;
        }
    }
}
