/*
 * Holds one family type's export row: family and type names, element ID, GUID, category and an
 * optional editable flag. ToString joins these into one delimited line. Equality and hashing use
 * only the GUID, so records sharing a GUID count as duplicates in sets and dictionaries.
 */
using System;

namespace FamilyExporter
{
    [Serializable]
    public class FamilyRecord
    {
        public readonly string FamilyName;
        public readonly string TypeName;
        public readonly int ID;
        public readonly string Guid;
        public readonly string IsEditable;

        public string Category;
        public string Split;

        /// <summary>
        /// The default editable value "undefined" leaves the editable column out of ToString.
        /// </summary>
        public FamilyRecord(string familyName, string typeName, int id, string guid, string split = ",", string editable = "undefined")
        {
            FamilyName = familyName;
            TypeName = typeName;
            ID = id;
            Guid = guid;
            Split = split;
            IsEditable = editable;
        }

        public override string ToString()
        {
            // For example, split ",", Category "Doors", family "D1", type "T", ID 5 and GUID "g"
            // give "Doors,D1,T,5,g".
            var result = Category + Split + FamilyName + Split + TypeName + Split + ID.ToString() + Split + Guid;

            if (IsEditable != "undefined")
                result += Split + IsEditable;
            
            return result;
        }

        public override bool Equals(object? obj)
        {
            var item = obj as FamilyRecord;
            if (item == null)
                return false;

            return Guid == item.Guid;
        }

        public override int GetHashCode()
        {
            // A null GUID hashes to 0, consistent with Equals treating two null GUIDs as equal.
            return Guid != null ? Guid.GetHashCode() : 0;
        }
    }
}
