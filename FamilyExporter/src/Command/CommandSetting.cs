using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CALVIRA;

namespace FamilyExporter.Command
{
    /// <summary>
    /// "Settings" (Help's Settings panel): loads the settings XML and the active document's settings,
    /// then opens the settings dialog for the active document.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandSetting : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            GHSettings.LoadSettings(commandData);
            using (var form = new SettingForm(commandData.Application.ActiveUIDocument.Document))
                return form.ShowDialog() == DialogResult.OK ? Result.Succeeded : Result.Cancelled;
        }
    }
}
