// Stand-in for the Revit host API (README): materials, layered host types, rooms, hosts and MEP
// systems. In the document file: {"$type": "HostObjAttributes", "Id": 20, "Name": "Wall 200",
// "Layers": [{"Material": 30, "Width": 0.65, "Function": "Structure"}], "ExteriorLayers": 0,
// "InteriorLayers": 0}; a family instance's "Host", "Room", "ToRoom", "FromRoom" ids; an MEP
// curve's ("$type": "Duct" or "Pipe") "System" id. Written from the suite's callers.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Builds layered host types, a family instance's host and rooms, and an MEP curve's system
    /// from ids in the document file, and looks each id up in the document only when the property
    /// is read. Material has no members of its own here, unlike Revit's Material, which carries
    /// colour, appearance and other settings.
    /// </summary>
    public class Material : Element { }

    public partial class HostObjAttributes : ElementType
    {
        [JsonProperty("Layers")] List<CompoundStructureLayer> layers;
        [JsonProperty("ExteriorLayers")] int exteriorLayers;
        [JsonProperty("InteriorLayers")] int interiorLayers;

        /// <summary>Null for a type without layers.</summary>
        public CompoundStructure GetCompoundStructure() => layers == null ? null : new CompoundStructure(layers, exteriorLayers, interiorLayers);
    }

    public enum ShellLayerType { Exterior, Interior }
    public enum MaterialFunctionAssignment { None, Structure, Substrate, Insulation, Finish1, Finish2, Membrane }

    public partial class CompoundStructure
    {
        List<CompoundStructureLayer> layers;
        int exteriorLayers, interiorLayers;

        internal CompoundStructure(List<CompoundStructureLayer> layers, int exteriorLayers, int interiorLayers)
        {
            this.layers = layers;
            this.exteriorLayers = exteriorLayers;
            this.interiorLayers = interiorLayers;
        }

        public int GetNumberOfShellLayers(ShellLayerType shellLayerType) => shellLayerType == ShellLayerType.Exterior ? exteriorLayers : interiorLayers;
        public IList<CompoundStructureLayer> GetLayers() => new List<CompoundStructureLayer>(layers);
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class CompoundStructureLayer
    {
        [JsonProperty("Material")] long material = -1;

        public ElementId MaterialId => new ElementId(material);
        [JsonProperty] public double Width { get; private set; }
        [JsonProperty] public MaterialFunctionAssignment Function { get; private set; }
    }

    public partial class FamilyInstance
    {
        [JsonProperty("Host")] long? host;
        [JsonProperty("Room")] long? room;
        [JsonProperty("ToRoom")] long? toRoom;
        [JsonProperty("FromRoom")] long? fromRoom;

        public Element Host => Find<Element>(host);
        public Architecture.Room Room => Find<Architecture.Room>(room);
        public Architecture.Room ToRoom => Find<Architecture.Room>(toRoom);
        public Architecture.Room FromRoom => Find<Architecture.Room>(fromRoom);

        T Find<T>(long? id) where T : Element => id == null ? null : (T)Document.GetElement(new ElementId(id.Value));
    }

    public class MEPSystem : Element { }

    public class MEPCurve : Element
    {
        [JsonProperty("System")] long? system;

        public MEPSystem MEPSystem => system == null ? null : (MEPSystem)Document.GetElement(new ElementId(system.Value));
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : Element { }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Duct : MEPCurve { }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public class Pipe : MEPCurve { }
}

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>
    /// Only NonStructural exists here, while Revit's StructuralType also has Beam, Brace, Column,
    /// Footing and UnknownFraming.
    /// </summary>
    public enum StructuralType { NonStructural }
}
