/*
 * Loads FamilyExporter by its dll instead of a manifest, opens a model and runs CommandSetting.
 * The settings dialog is answered through CommandTests.Answer, which records the dialog's title
 * and server before setting the API version to v2. The test then reloads settings from disk to
 * confirm the change was saved.
 */
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CALVIRA;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RevitHost;
using Tests.FamilyExporter;

namespace Tests.Help
{
    [TestClass]
    public class SettingsButtonTests
    {
        [TestMethod, Timeout(60000)]
        public void SettingsButtonOpensTheSettingsOfTheActiveDocumentAndSavesThem()
        {
            // Saved and then cleared, so the server shown in the dialog can only come from loading
            // the file.
            GHSettings.Instance = new GHSettings { Server = "localhost", ApiVersion = "v1" };
            GHSettings.SaveSettings();
            GHSettings.Instance = new GHSettings();
            var host = new Host();
            host.Load(Path.Combine(Path.GetDirectoryName(typeof(SettingsButtonTests).Assembly.Location), "FamilyExporter.dll"));
            Document doc = host.Open(Models.Write(Models.Dir("settingsbutton"), 0));
            string shown = null;
            CommandTests.Answer("textBoxAPIversion", version =>
            {
                // The title is expected to name the active document.
                Form form = version.FindForm();
                shown = form.Text + ", " + form.Controls.Find("textBoxServer", true)[0].Text;
                version.Text = "v2";
            });
            Assert.AreEqual(Result.Succeeded, host.Run("FamilyExporter.Command.CommandSetting", null, out _));
            Assert.AreEqual("Glasshouse settings - " + doc.Title + ", localhost", shown);
            GHSettings.LoadSettings();
            Assert.AreEqual("v2", GHSettings.Instance.ApiVersion);
        }
    }
}
