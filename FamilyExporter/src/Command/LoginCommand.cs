using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace FamilyExporter.Command
{
    /// <summary>
    /// "Login": the settings dialog, whose OK signs the user in on the server; once signed in, the
    /// account panel shows Logout. Available while nobody is logged in.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class LoginCommand : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            using (var form = new SettingForm(commandData.Application.ActiveUIDocument?.Document))
                if (form.ShowDialog() != DialogResult.OK || !SettingForm.S_LoggedIn)
                    return Result.Cancelled;
            ControlFinder.ToggleLogInOut(false);
            return Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories) => !SettingForm.S_LoggedIn;
    }
}
