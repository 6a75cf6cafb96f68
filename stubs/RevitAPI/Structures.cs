// Stand-in for the Revit host API (README): changing the layers of host types (HostObjects.cs),
// host elements (walls, floors, ceilings, roofs: {"$type": "HostObject", ...}) and their plain
// bounding boxes. Written from the suite's callers.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public class HostObject : Element { }

    public partial class HostObjAttributes
    {
        public void SetCompoundStructure(CompoundStructure structure)
        {
            Document.CheckModifiable();
            layers = structure.GetLayers().ToList();
            exteriorLayers = structure.GetNumberOfShellLayers(ShellLayerType.Exterior);
            interiorLayers = structure.GetNumberOfShellLayers(ShellLayerType.Interior);
        }
    }

    public enum EndCapCondition { None, Adjust_From_Both }
    public enum StructDeckEmbeddingType { Invalid }

    public partial class CompoundStructure
    {
        public static CompoundStructure CreateSimpleCompoundStructure(IList<CompoundStructureLayer> layers) => new CompoundStructure(layers.ToList(), 0, 0);

        public EndCapCondition EndCap { get; set; }
        /// <summary>The stand-in's structures have layers only, no vertical regions.</summary>
        public bool IsVerticallyCompound => false;

        public void SetLayers(IList<CompoundStructureLayer> layers) { this.layers = layers.ToList(); }

        public void SetNumberOfShellLayers(ShellLayerType shellLayerType, int numLayers)
        {
            if (shellLayerType == ShellLayerType.Exterior) exteriorLayers = numLayers;
            else interiorLayers = numLayers;
        }
    }

    public partial class CompoundStructureLayer
    {
        [JsonConstructor] CompoundStructureLayer() { }

        public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
        {
            Width = width;
            Function = function;
            material = materialId.Value;
        }

        public StructDeckEmbeddingType DeckEmbeddingType { get; set; }
        public ElementId DeckProfileId { get; set; } = ElementId.InvalidElementId;
        public bool LayerCapFlag { get; set; }
        public int LayerId { get; set; }
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }
        public XYZ Max { get; set; }
    }

    public partial class Element
    {
        /// <summary>The box around the element's point or curve (the same in every view); null without either.</summary>
        public BoundingBoxXYZ get_BoundingBox(View view)
        {
            double[][] points = curve ?? (point == null ? null : new[] { point });
            if (points == null) return null;
            XYZ corner(System.Func<IEnumerable<double>, double> pick) => new XYZ(pick(points.Select(p => p[0])), pick(points.Select(p => p[1])), pick(points.Select(p => p[2])));
            return new BoundingBoxXYZ { Min = corner(Enumerable.Min), Max = corner(Enumerable.Max) };
        }
    }
}
