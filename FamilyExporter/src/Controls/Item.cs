/*
 * Pairs a name string with a Revit Category object.
 */
using Autodesk.Revit.DB;

namespace FamilyExporter.Controls
{
    public class Item
    {
        public string Name { get; set; }
        public Category category { get; set; }
    }
}
