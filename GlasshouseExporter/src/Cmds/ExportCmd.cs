/*
 * Runs when the Export button is clicked: it looks for ExportConfig.xml in the add-in assembly's
 * folder, reads it, and writes a newly built configuration back to the same path through
 * ConfigUtils. When the file is absent, it hands Revit a message naming the expected path and
 * returns Failed.
 */
#region Namespaces
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.IO;
#endregion

namespace GlasshouseExporter.Cmds
{
  [Transaction(TransactionMode.Manual)]
  public class ExportCmd : IExternalCommand
  {
    public Result Execute(
      ExternalCommandData commandData, 
      ref string message, 
      ElementSet elements)
    {
      Document document = commandData.Application.ActiveUIDocument.Document;
      FileInfo execFileInfo = new FileInfo(Globals.ExecutingAssemblyPath);

      // For an assembly in folder D this gives D joined with ExportConfig.xml; the open document's
      // location plays no part.
      string configPath = Path.Combine(execFileInfo.DirectoryName, Globals.ConfigFileName);

      if (File.Exists(configPath))
      {
        var config = Utils.ConfigUtils.LoadConfig(configPath);

        // write Export Config file.
        var newConfig = new ExportConfig() 
        { 
          Exports = new List<Export>() 
        };
        var export = new Export()
        {
          Mode = Mode.EntityInfo,
          RevitProject = "1",
          GHProject = "2"
        };
        newConfig.Exports.Add(export);
        newConfig.Exports.Add(export);
        Utils.ConfigUtils.SaveConfig(newConfig, configPath);
      }
      else
      {
        message = "Could not find file '" + configPath + "'";
        return Result.Failed;
      }
  
      return Result.Succeeded;
    }
  }
}
