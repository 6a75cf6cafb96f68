using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FamilyExporter.Views;

namespace FamilyExporter.Command
{
    /// <summary>
    /// "Import Data from Cloud": the Synchronize window's import of the object links of the
    /// document's model, after the mapping rule is chosen, into the objects' parameters.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandSynchronize_ObjectLinksImportMapData : CommandExport, IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (CommandUtility.IsExportImportUploadRunning())
                return Result.Cancelled;
            frmSynchronize window = CreateSynchronizeWindow(commandData, ref message);
            if (window == null)
                return Result.Failed;
            window.ExecuteProcess(5);
            return Result.Succeeded;
        }
    }
}
