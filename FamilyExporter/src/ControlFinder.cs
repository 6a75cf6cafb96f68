using System.Linq;
using Autodesk.Revit.UI;
using CALVIRA;

namespace FamilyExporter
{
    /// <summary>
    /// The account panel of the GLASSHOUSE tab that ExternalApp builds: its name and button texts,
    /// and the updates of its items (the ProjectName text box, the Login and Logout buttons).
    /// </summary>
    public static class ControlFinder
    {
        public static string s_account = "Account";
        public static string s_loginStr = "Login";
        public static string s_logoutStr = "Logout";
        public static string s_unlinkStr = "Unlink";
        public static string s_changeProjStr = "Change Project";

        /// <summary>Shows the project name; null shows the project of the current document settings.</summary>
        public static void UpdateProjectName(string projectName)
        {
            if (FindItem("ProjectName") is TextBox textBox)
                textBox.Value = projectName ?? GHSettings.Instance.CurrentDocSetting?.ProjectInfo?.NumberName ?? "";
        }

        /// <summary>Shows and enables either Login or Logout, and hides and disables the other.</summary>
        public static void ToggleLogInOut(bool showLogin)
        {
            foreach (RibbonItem button in new[] { FindItem("Login"), FindItem("Logout") }.Where(b => b != null))
                button.Visible = button.Enabled = (button.Name == "Login") == showLogin;
        }

        /// <summary>Null when there is no such item, or no GLASSHOUSE tab because the ribbon could not be built.</summary>
        static RibbonItem FindItem(string name)
        {
            try
            {
                return ExternalApp._cachedUiCtrApp?.GetRibbonPanels("GLASSHOUSE").FirstOrDefault(p => p.Name == s_account)?.GetItems().FirstOrDefault(i => i.Name == name);
            }
            catch (System.ArgumentException)
            {
                return null;
            }
        }
    }
}
