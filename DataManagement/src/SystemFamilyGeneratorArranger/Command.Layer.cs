using System;
using System.IO;
using Autodesk.Revit.DB;
using DataManagement;

namespace SystemFamilyGeneratorArranger
{
    public partial class Command
    {
        /// <summary>
        /// Builds a layer from {material name, thickness in mm, layer function number}. A material
        /// that the output document lacks is copied from the material file. A thickness of 0 or
        /// less becomes Thickness_ForInvalid mm and is reported; an unknown material or function
        /// is reported and gives null.
        /// </summary>
        private CompoundStructureLayer SetSingleLayer(string[] layer, ref string errors)
        {
            double thickness = double.Parse(layer[1]);
            if (thickness <= 0)
            {
                _HasInvalidThickness = true;
                thickness = Thickness_ForInvalid;
                errors += string.Format("\nThickness of {0} changed to {1}", layer[0], Thickness_ForInvalid);
            }
            if (!materialDic.ContainsKey(layer[0]) && File.Exists(m_materialFilePath))
            {
                ElementId copied = GetExternalMaterial(m_commandData.Application.Application.OpenDocumentFile(m_materialFilePath), layer[0]);
                if (copied != ElementId.InvalidElementId)
                    materialDic.Add(layer[0], copied);
            }
            var function = (MaterialFunctionAssignment)int.Parse(layer[2]);
            if (!materialDic.ContainsKey(layer[0]) || !Enum.IsDefined(typeof(MaterialFunctionAssignment), function))
            {
                string error = string.Format("\nLayer {0}|{1}|{2}: unknown material or layer function", layer[0], layer[1], layer[2]);
                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_failedStr, "NA", error);
                errors += error;
                return null;
            }
            return new CompoundStructureLayer(ConvertMMToFeet(thickness), function, materialDic[layer[0]]);
        }
    }
}
