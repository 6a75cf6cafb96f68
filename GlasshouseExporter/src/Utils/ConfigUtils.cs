/*
 * Converts between ExportConfig objects and an XML file whose ExportConfig root holds Export
 * elements, each with Mode, RevitProject and GHProject children. SaveConfig writes mode names in
 * exactly the spelling GetMode matches, so saved valid entries load back unchanged.
 */
using System.Xml;
using System.Collections.Generic;

namespace GlasshouseExporter.Utils
{
  internal class ConfigUtils
  {
    public static ExportConfig LoadConfig(string path)
    {
      ExportConfig config = new ExportConfig();
      config.Exports = new List<Export>();

      XmlDocument xmlFile = new XmlDocument();
      xmlFile.Load(path);

      // Matches only a root element named ExportConfig; any other root yields an empty list.
      XmlNodeList mainNodes = xmlFile.SelectNodes("/ExportConfig");

      foreach (XmlNode mainNode in mainNodes)
      {
        foreach (XmlNode childNode in mainNode.ChildNodes) // /ExportConfig/...
        {
          // Skips other children, such as comments or differently named elements.
          if (childNode.Name != "Export") continue;
          var mode = GetMode(childNode.SelectSingleNode("Mode").InnerText);

          var rvtProj = childNode.SelectSingleNode("RevitProject").InnerText;
          var ghProj = childNode.SelectSingleNode("GHProject").InnerText;

          // Invalid entries are dropped silently: Mode text "local" maps to None because matching
          // is case-sensitive, and an empty RevitProject or GHProject also excludes the entry.
          if (mode != Mode.None && !string.IsNullOrEmpty(rvtProj) && !string.IsNullOrEmpty(ghProj))
          {
            Export export = new Export()
            {
              Mode = mode,
              RevitProject = rvtProj,
              GHProject = ghProj
            };

            config.Exports.Add(export);
          }
        }
      }

      return config;
    }

    public static void SaveConfig(ExportConfig config, string path)
    {
      XmlDocument xmlFile = new XmlDocument();
      XmlDeclaration xmlNode = xmlFile.CreateXmlDeclaration("1.0", "utf-8", null);
      xmlFile.AppendChild(xmlNode);

      XmlNode mainNode = AddXmlNode(xmlFile, xmlFile, "ExportConfig", null);
      foreach (Export export in config.Exports)
      {
        XmlNode confNode = AddXmlNode(xmlFile, mainNode, "Export", null);
        AddXmlNode(xmlFile, confNode, "Mode", export.Mode.ToString());
        AddXmlNode(xmlFile, confNode, "RevitProject", export.RevitProject);
        AddXmlNode(xmlFile, confNode, "GHProject", export.GHProject);
      }

      // Save replaces any existing file at path.
      xmlFile.Save(path);
    }

    private static XmlNode AddXmlNode(XmlDocument doc, XmlNode parentNode, string nodeName, string innerTxt)
    {
      XmlElement element = doc.CreateElement(nodeName);
      // A null value leaves the element empty, which LoadConfig then treats as missing and drops.
      if (innerTxt != null) element.InnerText = innerTxt;
      parentNode.AppendChild(element);
      return element;
    }

    private static Mode GetMode(string modeStr)
    {
      switch (modeStr)
      {
        case "Local":
          return Mode.Local;
        case "ProjectName":
          return Mode.ProjectName;
        case "EntityInfo":
          return Mode.EntityInfo;
        default:
          return Mode.None;
      }
    }
  }
}
