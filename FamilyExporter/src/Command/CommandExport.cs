using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CALVIRA;
using FamilyExporter.Views;

namespace FamilyExporter.Command
{
    /// <summary>The commands that export and import through the Synchronize window.</summary>
    public abstract class CommandExport
    {
        /// <summary>
        /// The Synchronize window for the active document, with the project of its settings and the
        /// event that saves the settings; null, with the message, when the document has no project.
        /// </summary>
        protected static frmSynchronize CreateSynchronizeWindow(ExternalCommandData commandData, ref string message)
        {
            frmSynchronize.S_projectConfigured = GHSettings.Instance.CurrentDocSetting?.ProjectInfo;
            if (frmSynchronize.S_projectConfigured == null)
            {
                message = "This document is linked to no Glasshouse project: choose one with Change Project.";
                return null;
            }
            if (CommandSynchronize.s_exEvent4UpdateSettings == null)
                CommandSynchronize.s_exEvent4UpdateSettings = ExternalEvent.Create(new ExtEvtHandler4UpdateSettings());
            return new frmSynchronize(commandData.Application.ActiveUIDocument.Document);
        }
    }
}
