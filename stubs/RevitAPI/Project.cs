// Stand-in for the Revit host API (README): what a document tells of its project (information,
// site, survey position, units) and where its elements stand. In the document file:
//   "SiteLocation": {"PlaceName": "Berlin", "Longitude": 0.23, "Latitude": 0.91, "TimeZone": 1},
//   "ProjectPosition": [eastWest, northSouth, elevation],
//   elements {"$type": "ProjectInfo", "Number": "P1", ...}, an element's "Point": [x, y, z] or
//   "Curve": [[x, y, z], [x, y, z]] (internal units: feet), parameters' "DataType" (a spec id).
// Written from the suite's callers.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        /// <summary>
        /// Answers a document's project questions from fields of the document file and from fixed
        /// tables. Locations come from stored points and curves, and survey positions are plain
        /// offsets by the stored project position with no rotation. Values are formatted through
        /// fixed metric display units.
        /// </summary>
        [JsonProperty("SiteLocation")] public SiteLocation SiteLocation { get; private set; } = new SiteLocation();
        [JsonProperty("ProjectPosition")] double[] projectPosition = new double[3];

        public string Title => Path.GetFileNameWithoutExtension(PathName);
        /// <summary>
        /// Decided only by the ".rfa" extension of PathName, unlike Revit, which goes by the kind
        /// of document, so an unsaved family with an empty path counts as a project here.
        /// </summary>
        public bool IsFamilyDocument => Path.GetExtension(PathName).ToLowerInvariant() == ".rfa";
        public Family OwnerFamily => IsFamilyDocument ? Own<Family>() : null;
        public ProjectInfo ProjectInformation => IsFamilyDocument ? null : Own<ProjectInfo>();
        public ProjectLocation ActiveProjectLocation => new ProjectLocation(new XYZ(projectPosition[0], projectPosition[1], projectPosition[2]));
        public Settings Settings => new Settings(this);
        /// <summary>
        /// Always the same fixed metric units, whatever the document holds, unlike Revit, which
        /// returns the units set in the document.
        /// </summary>
        public Units GetUnits() => new Units();
        public Element GetElement(string uniqueId) => elements.FirstOrDefault(e => e.UniqueId == uniqueId);

        /// <summary>The element of that class the document always has; a file without one gets it.</summary>
        T Own<T>() where T : Element, new()
        {
            T own = elements.OfType<T>().FirstOrDefault();
            if (own == null) elements.Add(own = Element.Create<T>(this, elements.Select(e => e.Id.Value).DefaultIfEmpty().Max() + 1));
            return own;
        }

        internal IEnumerable<Category> AllCategories()
        {
            foreach (Element element in elements) _ = element.Category;
            return categories;
        }
    }

    public partial class Element
    {
        [JsonProperty("UniqueId")] string uniqueId;
        [JsonProperty("GroupId")] long? groupId;
        [JsonProperty("Point")] double[] point;
        [JsonProperty("Curve")] double[][] curve;

        /// <summary>Given in the file, or made from the id.</summary>
        public string UniqueId => uniqueId ?? "00000000-0000-0000-0000-" + id.ToString("x12");
        public ElementId GroupId => new ElementId(groupId ?? -1);
        public ParameterSet Parameters => new ParameterSet(parameters);
        public Location Location => point != null ? new LocationPoint(new XYZ(point[0], point[1], point[2]))
            : curve != null ? new LocationCurve(new Curve(curve.Select(p => new XYZ(p[0], p[1], p[2])).ToArray())) : (Location)null;

        /// <summary>The types of the element's category.</summary>
        public ICollection<ElementId> GetValidTypes() => Document.elements.OfType<ElementType>().Where(t => t.Category == Category).Select(t => t.Id).ToList();

        internal static T Create<T>(Document document, long id) where T : Element, new()
        {
            var element = new T { id = id };
            element.Attach(document);
            return element;
        }
    }

    public class ParameterSet : IEnumerable<Parameter>
    {
        readonly List<Parameter> parameters;

        internal ParameterSet(List<Parameter> parameters) { this.parameters = parameters.ToList(); }
        public IEnumerator<Parameter> GetEnumerator() => parameters.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Settings
    {
        internal Settings(Document document) { Categories = new Categories(document.AllCategories()); }
        public Categories Categories { get; }
    }

    /// <summary>The built-in categories and those the document's elements name.</summary>
    public class Categories : IEnumerable<Category>
    {
        readonly List<Category> categories;

        internal Categories(IEnumerable<Category> categories) { this.categories = categories.ToList(); }
        public Category get_Item(BuiltInCategory category) => categories.FirstOrDefault(c => c.Id.Value == (long)category);
        public IEnumerator<Category> GetEnumerator() => categories.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ProjectInfo : Element
    {
        [JsonProperty] public string Address { get; private set; }
        [JsonProperty] public string Author { get; private set; }
        [JsonProperty] public string BuildingName { get; private set; }
        [JsonProperty] public string ClientName { get; private set; }
        [JsonProperty] public string IssueDate { get; private set; }
        [JsonProperty] public string Number { get; private set; }
        [JsonProperty] public string OrganizationDescription { get; private set; }
        [JsonProperty] public string OrganizationName { get; private set; }
        [JsonProperty] public string Status { get; private set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class SiteLocation
    {
        [JsonProperty] public string PlaceName { get; private set; } = "";
        [JsonProperty] public double Longitude { get; private set; }
        [JsonProperty] public double Latitude { get; private set; }
        [JsonProperty] public double TimeZone { get; private set; }
    }

    public class XYZ
    {
        public XYZ() { }
        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static XYZ operator -(XYZ point) => new XYZ(-point.X, -point.Y, -point.Z);
    }

    /// <summary>A move by Origin (the stand-in's locations are not rotated).</summary>
    public class Transform
    {
        internal Transform(XYZ origin) { Origin = origin; }
        public XYZ Origin { get; }
        public Transform Inverse => new Transform(-Origin);
        public XYZ OfPoint(XYZ point) => new XYZ(point.X + Origin.X, point.Y + Origin.Y, point.Z + Origin.Z);
    }

    /// <summary>The survey position of the project's internal origin.</summary>
    public class ProjectLocation
    {
        readonly XYZ position;

        internal ProjectLocation(XYZ position) { this.position = position; }
        /// <summary>From shared (survey) coordinates to internal ones.</summary>
        public Transform GetTotalTransform() => new Transform(position).Inverse;
        public ProjectPosition GetProjectPosition(XYZ point) => new ProjectPosition(position.X + point.X, position.Y + point.Y, position.Z + point.Z);
    }

    public class ProjectPosition
    {
        internal ProjectPosition(double eastWest, double northSouth, double elevation)
        {
            EastWest = eastWest;
            NorthSouth = northSouth;
            Elevation = elevation;
        }

        public double EastWest { get; }
        public double NorthSouth { get; }
        public double Elevation { get; }
    }

    public abstract class Location { }

    public class LocationPoint : Location
    {
        internal LocationPoint(XYZ point) { Point = point; }
        public XYZ Point { get; }
    }

    public class LocationCurve : Location
    {
        internal LocationCurve(Curve curve) { Curve = curve; }
        public Curve Curve { get; }
    }

    public class Curve
    {
        readonly XYZ[] points;

        internal Curve(XYZ[] points) { this.points = points; }
        public XYZ GetEndPoint(int index) => points[index];
    }

    public class ForgeTypeId
    {
        public ForgeTypeId(string typeId) { TypeId = typeId ?? ""; }
        public string TypeId { get; }

        public override bool Equals(object obj) => obj is ForgeTypeId other && other.TypeId == TypeId;
        public override int GetHashCode() => TypeId.GetHashCode();
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Length { get; } = new ForgeTypeId("autodesk.spec.aec:length-2.0.0");
        public static ForgeTypeId Area { get; } = new ForgeTypeId("autodesk.spec.aec:area-2.0.0");
        public static ForgeTypeId Volume { get; } = new ForgeTypeId("autodesk.spec.aec:volume-2.0.0");
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Millimeters { get; } = new ForgeTypeId("autodesk.unit.unit:millimeters-1.0.1");
        public static ForgeTypeId SquareMeters { get; } = new ForgeTypeId("autodesk.unit.unit:squareMeters-1.0.1");
        public static ForgeTypeId CubicMeters { get; } = new ForgeTypeId("autodesk.unit.unit:cubicMeters-1.0.1");
    }

    /// <summary>A document's display units: millimetres, square and cubic metres.</summary>
    public class Units
    {
        /// <summary>
        /// Any spec other than Area or Volume gets millimetres, angles included, unlike Revit,
        /// which gives each spec the unit set for it in the document.
        /// </summary>
        public FormatOptions GetFormatOptions(ForgeTypeId specTypeId) => new FormatOptions(
            specTypeId == SpecTypeId.Area ? UnitTypeId.SquareMeters : specTypeId == SpecTypeId.Volume ? UnitTypeId.CubicMeters : UnitTypeId.Millimeters);
    }

    public class FormatOptions
    {
        readonly ForgeTypeId unitTypeId;

        internal FormatOptions(ForgeTypeId unitTypeId) { this.unitTypeId = unitTypeId; }
        public double Accuracy { get; set; } = 0.01;
        public ForgeTypeId GetUnitTypeId() => unitTypeId;
    }

    public static class UnitUtils
    {
        /// <summary>Internal units are feet, square feet and cubic feet.</summary>
        static readonly Dictionary<string, double> perInternalUnit = new Dictionary<string, double>
        {
            ["autodesk.unit.unit:millimeters-1.0.1"] = 304.8, ["autodesk.unit.unit:squareMeters-1.0.1"] = 0.09290304,
            ["autodesk.unit.unit:cubicMeters-1.0.1"] = 0.028316846592,
        };

        /// <summary>
        /// A unit missing from the table gives factor 1, so the value comes back unchanged, unlike
        /// Revit, which throws for a unit it cannot convert to. With millimetres, 1 foot gives
        /// 304.8.
        /// </summary>
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) =>
            value * (perInternalUnit.TryGetValue(unitTypeId.TypeId, out double factor) ? factor : 1);
    }

    public partial class Definition
    {
        readonly string dataType;

        internal Definition(string name, string dataType) : this(name) { this.dataType = dataType; }
        public ForgeTypeId GetDataType() => new ForgeTypeId(dataType);
    }

    public partial class Parameter
    {
        [JsonProperty("Id")] long id;
        [JsonProperty("DataType")] string dataType;

        public ElementId Id => new ElementId(id);

        /// <summary>A number in the given unit, rounded to the given accuracy.</summary>
        public string AsValueString(FormatOptions options)
        {
            if (storageType != StorageType.Double) return AsValueString();
            // The accuracy sets only the number of decimals, not the step the value is rounded to,
            // unlike Revit. Accuracy 0.5 gives ceil(0.30) = 1 decimal, so 12.34 shows as "12.3"
            // rather than a multiple of 0.5.
            int digits = System.Math.Max(0, (int)System.Math.Ceiling(-System.Math.Log10(options.Accuracy)));
            return UnitUtils.ConvertFromInternalUnits(AsDouble(), options.GetUnitTypeId()).ToString("F" + digits, CultureInfo.InvariantCulture);
        }
    }
}
