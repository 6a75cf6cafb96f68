using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace FamilyExporter
{
    /// <summary>
    /// Gross areas and volumes: the hosts (walls, floors, ...) that inserts such as doors and windows
    /// cut, with the area and volume those openings take out of them.
    /// </summary>
    public static class OpeningUtils
    {
        /// <summary>Host ElementId to its OpeningCalculator.</summary>
        public static Hashtable S_hostOpeningCalculatorTable = new Hashtable();

        public static void CollectHostWithOpeningIds(Document doc)
        {
            foreach (FamilyInstance insert in new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(i => i.Host != null))
            {
                if (!(S_hostOpeningCalculatorTable[insert.Host.Id] is OpeningCalculator calculator))
                    S_hostOpeningCalculatorTable[insert.Host.Id] = calculator = new OpeningCalculator(insert.Host.Id);
                calculator.OpeningIds.Add(insert.Id);
            }
        }

        public static void CalculateHostPreAreaVolume(Document doc)
        {
            foreach (OpeningCalculator calculator in S_hostOpeningCalculatorTable.Values)
                calculator.Calculate(doc);
        }
    }

    /// <summary>
    /// The openings of one host: each takes its Width x Height (of the insert, or else its type) out
    /// of the host's area, and that area times the host type's Width (thickness) out of its volume.
    /// The host's gross area is its area plus CuttingArea.
    /// </summary>
    public class OpeningCalculator
    {
        public OpeningCalculator(ElementId hostId) { HostId = hostId; }

        public ElementId HostId { get; }
        public List<ElementId> OpeningIds { get; } = new List<ElementId>();
        public double CuttingArea { get; private set; }
        public double CuttingVolume { get; private set; }

        public void Calculate(Document doc)
        {
            double thickness = Value(doc.GetElement(doc.GetElement(HostId).GetTypeId()), "Width");
            CuttingArea = OpeningIds.Select(doc.GetElement).Sum(insert => Dimension(insert, "Width") * Dimension(insert, "Height"));
            CuttingVolume = CuttingArea * thickness;
        }

        static double Dimension(Element insert, string name)
        {
            double value = Value(insert, name);
            return value != 0 ? value : Value(insert.Document.GetElement(insert.GetTypeId()), name);
        }

        static double Value(Element element, string name) => element?.LookupParameter(name)?.AsDouble() ?? 0;
    }
}
