using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CALVIRA;

namespace FamilyExporter.Command
{
    /// <summary>
    /// "Logout": ends the session's login and forgets the remembered one in the saved settings, so
    /// that the next document or view does not log in again; the account panel shows Login.
    /// Available while logged in.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class LogoutCommand : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            SettingForm.S_LoggedIn = GHSettings.Instance.rememberLogin = false;
            GHSettings.SaveSettings();
            ControlFinder.ToggleLogInOut(true);
            return Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories) => SettingForm.S_LoggedIn;
    }
}
