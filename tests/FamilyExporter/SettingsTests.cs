using System;
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using CALVIRA;
using FamilyExporter;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RevitHost;

namespace Tests.FamilyExporter
{
    [TestClass]
    public class SettingsTests
    {
        static readonly string GlasshouseDir = Path.GetDirectoryName(GHSettings.settingsFilePath);

        [TestMethod]
        public void OpeningAModelLoadsItsDocumentSettingsAndTheRememberedLogin()
        {
            string model = Models.Write(Models.Dir("settings"), 0);
            Document doc = new Host().Open(model);
            using (var transaction = new Transaction(doc, "DocSettings Refresh"))
            {
                transaction.Start();
                EntityDocSettingsUtils.Update(doc, new DocumentSettings { ProjectInfo = new GlassHouseClient.ProjectInfo { id = "p1", NumberName = "P001 - Tower" } });
                transaction.Commit();
            }
            doc.Save();
            GHSettings.Instance = new GHSettings { Server = "localhost", rememberLogin = true };
            GHSettings.SaveSettings();
            GHSettings.Instance = new GHSettings();
            SettingForm.S_LoggedIn = false;

            var host = new Host();
            host.Load(Path.Combine(Path.GetDirectoryName(typeof(SettingsTests).Assembly.Location), "FamilyExporter.addin"));
            host.Open(model);
            Assert.AreEqual("P001 - Tower", GHSettings.Instance.CurrentDocSetting.ProjectInfo.NumberName);
            Assert.AreEqual("localhost", GHSettings.Instance.Server);
            Assert.IsTrue(SettingForm.S_LoggedIn);
        }

        [TestMethod, Timeout(60000)]
        public void SettingFormSignsInAndKeepsTheCredentialsEncrypted()
        {
            GHSettings.Instance = new GHSettings();
            using (var form = new SettingForm(null))
            {
                form.Show();
                foreach (var (name, value) in new[] { ("Server", "localhost"), ("APIversion", "v1"), ("APIkey", "<access-token>"), ("Username", "user@mail.example"), ("Password", "<password>") })
                    form.Controls.Find("textBox" + name, true)[0].Text = value;
                ((CheckBox)form.Controls.Find("checkBoxRememberLogin", true)[0]).Checked = true;
                ((Button)form.Controls.Find("buttonOk", true)[0]).PerformClick();
                Assert.AreEqual(DialogResult.OK, form.DialogResult);
            }
            Assert.IsFalse(File.ReadAllText(GHSettings.settingsFilePath).Contains("password"));
            GHSettings.Instance = new GHSettings();
            GHSettings.LoadSettings();
            Assert.AreEqual("<access-token>", GHSettings.Instance.GetDecodedApiKey());
            Assert.AreEqual("user@mail.example", GHSettings.Instance.GetDecodedUserName());
            Assert.AreEqual("<password>", GHSettings.Instance.GetDecodedPassWord());
            Assert.IsTrue(GHSettings.Instance.rememberLogin && SettingForm.S_LoggedIn);
        }

        [TestMethod, Timeout(60000)]
        public void ConfigFilesAreDownloadedIntoANewGlasshouseFolder()
        {
            if (Directory.Exists(GlasshouseDir)) Directory.Delete(GlasshouseDir, true);
            CommandUtility.CheckAndDownloadConfigFiles();
            foreach (string name in CommandUtility.RequiredFiles)
                Assert.IsTrue(File.Exists(Path.Combine(GlasshouseDir, name)), name);
        }
    }
}
