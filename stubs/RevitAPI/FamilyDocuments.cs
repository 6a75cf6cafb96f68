// Stand-in for the Revit host API (README): a family document's parameters and types, which are the
// FamilySymbols of the family file (Families.cs) with their parameters, and placing an instance of
// a family type from the user interface. Written from the suite's callers.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        public FamilyManager FamilyManager => IsFamilyDocument ? new FamilyManager(this) : null;
    }

    public class FamilyManager
    {
        readonly Document document;

        internal FamilyManager(Document document) { this.document = document; }

        public IEnumerable<FamilyType> Types => document.elements.OfType<FamilySymbol>().Select(s => new FamilyType(s)).ToList();

        /// <summary>The parameter of that name that the family's types have; null when none has it.</summary>
        public FamilyParameter get_Parameter(string name)
        {
            Parameter parameter = document.elements.OfType<FamilySymbol>().Select(s => s.LookupParameter(name)).FirstOrDefault(p => p != null);
            return parameter == null ? null : new FamilyParameter(parameter);
        }
    }

    public class FamilyParameter
    {
        internal FamilyParameter(Parameter parameter)
        {
            Name = parameter.Definition.Name;
            StorageType = parameter.StorageType;
        }

        internal string Name { get; }
        public StorageType StorageType { get; }
    }

    /// <summary>A type of the family, with the values of its parameters.</summary>
    public class FamilyType
    {
        readonly FamilySymbol type;

        internal FamilyType(FamilySymbol type) { this.type = type; }

        public string Name => type.Name;
        public bool HasValue(FamilyParameter familyParameter) => Value(familyParameter) != null;
        public string AsValueString(FamilyParameter familyParameter) => Value(familyParameter).AsValueString();
        public double AsDouble(FamilyParameter familyParameter) => Value(familyParameter).AsDouble();
        public int AsInteger(FamilyParameter familyParameter) => Value(familyParameter).AsInteger();
        public ElementId AsElementId(FamilyParameter familyParameter) => Value(familyParameter).AsElementId();
        public string AsString(FamilyParameter familyParameter) => Value(familyParameter).AsString();

        Parameter Value(FamilyParameter familyParameter) => type.LookupParameter(familyParameter.Name);
    }

    public partial class Element
    {
        /// <summary>Adds an instance of the type at the point, in the type's category.</summary>
        internal static FamilyInstance NewInstance(FamilySymbol type, XYZ point)
        {
            Document document = type.Document;
            document.CheckModifiable();
            var instance = Create<FamilyInstance>(document, document.elements.Max(e => e.id) + 1);
            instance.name = type.name;
            instance.category = type.category;
            instance.typeId = type.id;
            instance.point = new[] { point.X, point.Y, point.Z };
            document.elements.Add(instance);
            return instance;
        }
    }
}

namespace Autodesk.Revit.UI
{
    public partial class UIDocument
    {
        public bool CanPlaceElementType(DB.ElementType type) => type is DB.FamilySymbol;

        /// <summary>RevitHost is a console program: the user places one instance, at the origin, in a
        /// transaction of its own (so none may be open).</summary>
        public void PromptForFamilyInstancePlacement(DB.FamilySymbol familySymbol)
        {
            using (var transaction = new DB.Transaction(Document, "Place " + familySymbol.Name))
            {
                transaction.Start();
                DB.Element.NewInstance(familySymbol, new DB.XYZ());
                transaction.Commit();
            }
            System.Console.WriteLine("Placed " + familySymbol.Name + " at the origin.");
        }
    }
}
