using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CALVIRA;
using FamilyExporter;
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
            GHSettings.Instance = new GHSettings { Server = "localhost", ApiVersion = "v1" };
            GHSettings.SaveSettings();
            GHSettings.Instance = new GHSettings();
            var host = new Host();
            host.Load(Path.Combine(Path.GetDirectoryName(typeof(SettingsButtonTests).Assembly.Location), "FamilyExporter.dll"));
            Document doc = host.Open(Models.Write(Models.Dir("settingsbutton"), 0));
            string shown = null;
            var timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                Form form = Application.OpenForms.OfType<SettingForm>().FirstOrDefault();
                if (form == null) return;
                timer.Stop();
                shown = form.Text + ", " + form.Controls.Find("textBoxServer", true)[0].Text;
                form.Controls.Find("textBoxAPIversion", true)[0].Text = "v2";
                ((Button)form.Controls.Find("buttonOk", true)[0]).PerformClick();
            };
            timer.Start();
            Assert.AreEqual(Result.Succeeded, host.Run("FamilyExporter.Command.CommandSetting", null, out _));
            Assert.AreEqual("Glasshouse settings - " + doc.Title + ", localhost", shown);
            GHSettings.LoadSettings();
            Assert.AreEqual("v2", GHSettings.Instance.ApiVersion);
        }
    }
}
