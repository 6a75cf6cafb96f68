using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CALVIRA;

namespace FamilyExporter.Command
{
    /// <summary>
    /// "Unlink": the active document is linked to no Glasshouse project (nor model) any more, in
    /// its stored settings. Available while the active document is linked.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class UnlinkCommand : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            GHSettings.Instance.LoadDocSettingsFromEntity(commandData);
            ChangeProjectCommand.Link(commandData.Application.ActiveUIDocument.Document, null);
            return Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories) =>
            applicationData.ActiveUIDocument != null && GHSettings.Instance.CurrentDocSetting?.ProjectInfo != null;
    }
}
