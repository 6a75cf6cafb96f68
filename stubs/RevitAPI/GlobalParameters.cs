// Stand-in for the Revit host API (README): global parameters, parameter values, reading numbers in
// display units (Units, Project.cs), parameter groups. In the document file: {"$type":
// "GlobalParameter", "Id": 20, "Name": "Height", "UnitType": "Length", "Value": {"$type":
// "DoubleParameterValue", "Value": 9.84}} (internal units: feet). Written from the suite's callers.
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public enum UnitType { Number, Length }

    public static class UnitFormatUtils
    {
        /// <summary>Reads a number in the display unit of its unit type, giving it in internal units.</summary>
        public static bool TryParse(Units units, UnitType unitType, string stringToParse, out double value)
        {
            bool parsed = double.TryParse(stringToParse, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            if (unitType == UnitType.Length) value /= UnitUtils.ConvertFromInternalUnits(1, units.GetFormatOptions(SpecTypeId.Length).GetUnitTypeId());
            return parsed;
        }
    }

    public partial class Parameter
    {
        /// <summary>A number in display units (a length in the document's length unit); false for other text or storage.</summary>
        public bool SetValueString(string valueString)
        {
            if (storageType == StorageType.Integer) return int.TryParse(valueString, out int integer) && Set(integer);
            UnitType unitType = dataType == SpecTypeId.Length.TypeId ? UnitType.Length : UnitType.Number;
            return storageType == StorageType.Double && UnitFormatUtils.TryParse(Element.Document.GetUnits(), unitType, valueString, out double number) && Set(number);
        }
    }

    public partial class Definition
    {
        public UnitType UnitType { get; internal set; }
        /// <summary>The stand-in keeps no parameter groups.</summary>
        public BuiltInParameterGroup ParameterGroup => BuiltInParameterGroup.INVALID;
    }

    public enum BuiltInParameterGroup { INVALID = -1, General, Data, Construction }

    public static class LabelUtils
    {
        public static string GetLabelFor(BuiltInParameterGroup parameterGroup) => parameterGroup.ToString();
    }

    public abstract class ParameterValue
    {
        public bool IsSameType(ParameterValue other) => other.GetType() == GetType();
    }

    public class StringParameterValue : ParameterValue
    {
        public StringParameterValue() { }
        public StringParameterValue(string value) { Value = value; }
        public string Value { get; set; }
    }

    public class IntegerParameterValue : ParameterValue
    {
        public IntegerParameterValue() { }
        public IntegerParameterValue(int value) { Value = value; }
        public int Value { get; set; }
    }

    public class DoubleParameterValue : ParameterValue
    {
        public DoubleParameterValue() { }
        public DoubleParameterValue(double value) { Value = value; }
        public double Value { get; set; }
    }

    public class ElementIdParameterValue : ParameterValue
    {
        public ElementIdParameterValue() { }
        public ElementIdParameterValue(ElementId value) { Value = value.Value; }
        public long Value { get; set; }
    }

    public class NullParameterValue : ParameterValue { }

    public class GlobalParameter : Element
    {
        [JsonProperty("Value")] ParameterValue value = new NullParameterValue();
        [JsonProperty("UnitType")] UnitType unitType;

        public Definition GetDefinition() => new Definition(Name) { UnitType = unitType };
        public ParameterValue GetValue() => value;

        public void SetValue(ParameterValue parameterValue)
        {
            Document.CheckModifiable();
            value = parameterValue;
        }
    }

    public static class GlobalParametersManager
    {
        public static bool AreGlobalParametersAllowed(Document document) => !document.IsFamilyDocument;

        public static ElementId FindByName(Document document, string name) =>
            document.elements.OfType<GlobalParameter>().FirstOrDefault(g => g.Name == name)?.Id ?? ElementId.InvalidElementId;
    }
}
