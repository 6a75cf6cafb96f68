/*
 * Holds the in-memory export configuration, its mode values, and the shared assembly path and file
 * name used to locate the config file.
 */
using System.Collections.Generic;

namespace GlasshouseExporter
{
  internal class ExportConfig
  {
    public List<Export> Exports { get; set; }
  }

  internal class Export
  {
    public Mode Mode { get; set; }
    public string RevitProject { get; set; }
    public string GHProject { get; set; }
  }

  enum Mode
  {
    None,
    Local,
    ProjectName,
    EntityInfo
  }

  internal class Globals
  {
    public static string ExecutingAssemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
    public static string ConfigFileName = "ExportConfig.xml";
  }
}
