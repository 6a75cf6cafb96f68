using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CALVIRA;
using FamilyExporter.Views;

namespace FamilyExporter.Command
{
    /// <summary>
    /// "Export Data to Cloud": the Synchronize window for the active document and its Glasshouse
    /// project, where the user picks the model; after the upload the settings are saved in the
    /// settings XML and the document.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandSynchronize : CommandExport, IExternalCommand
    {
        /// <summary>Runs ExtEvtHandler4UpdateSettings, raised once an export has been handed to the upload.</summary>
        public static ExternalEvent s_exEvent4UpdateSettings;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (CommandUtility.IsExportImportUploadRunning())
                return Result.Cancelled;
            frmSynchronize window = CreateSynchronizeWindow(commandData, ref message);
            if (window == null)
                return Result.Failed;
            window.ShowDialog();
            return Result.Succeeded;
        }
    }
}
