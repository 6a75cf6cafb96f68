using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace FamilyExporter
{
    public partial class InstanceExporter
    {
        /// <summary>The system (name and GUID) a duct or pipe belongs to; nothing for other elements.</summary>
        public void AddMEPSystemNode(Element ele, XmlNode connectNode)
        {
            MEPSystem system = ele is Duct || ele is Pipe ? ((MEPCurve)ele).MEPSystem : null;
            if (system == null)
                return;
            var systemNode = connectNode.AppendChild(m_xmlDoc.CreateElement("MEPSystem"));
            systemNode.AppendChild(m_xmlDoc.CreateElement("Name")).InnerText = system.Name;
            systemNode.AppendChild(m_xmlDoc.CreateElement("GUID")).InnerText = system.UniqueId;
        }
    }
}
