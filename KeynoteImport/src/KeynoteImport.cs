using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TagObjectsDialog;

namespace KeynoteImportDialog
{
    /// <summary>
    /// The "Keynote Importer" button: opens the keynote dialog on the active model, modeless. Its Keynote
    /// Import button writes the journal view's entries to a keynote file and has the model's keynote
    /// table load it (PreviewCsv.SaveKeynoteFileAndImport, through ApplicationSharedInfo.s_exEvent).
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class KeynoteImport : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            new PreviewCsv(commandData.Application.ActiveUIDocument.Document.PathName).Show();
            return Result.Succeeded;
        }
    }
}
