/*
 * Checks two start-up paths for settings. Opening a linked model through the loaded add-in puts
 * the document's stored project and the remembered login into GHSettings and SettingForm.
 * CheckAndDownloadConfigFiles fills a missing settings folder with every file listed in
 * RequiredFiles.
 */
using System.IO;
using CALVIRA;
using FamilyExporter;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RevitHost;

namespace Tests.FamilyExporter
{
    [TestClass]
    public class SettingsTests
    {
        /// <summary>
        /// The settings folder is the one holding the settings file, and the download test deletes
        /// it.
        /// </summary>
        static readonly string GlasshouseDir = Path.GetDirectoryName(GHSettings.settingsFilePath);

        [TestMethod]
        public void OpeningAModelLoadsItsDocumentSettingsAndTheRememberedLogin()
        {
            string model = Models.Write(Models.Dir("settings"), 0);
            Models.Link(model, new DocumentSettings { ProjectInfo = new GlassHouseClient.ProjectInfo { id = "p1", NumberName = "P001 - Tower" } });
            // The remembered login is saved to disk and memory is then cleared, so the asserted
            // values can only come from loading at document open.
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
        public void ConfigFilesAreDownloadedIntoANewGlasshouseFolder()
        {
            // Deleting the whole folder makes the download create it from scratch.
            if (Directory.Exists(GlasshouseDir)) Directory.Delete(GlasshouseDir, true);
            CommandUtility.CheckAndDownloadConfigFiles();
            foreach (string name in CommandUtility.RequiredFiles)
                Assert.IsTrue(File.Exists(Path.Combine(GlasshouseDir, name)), name);
        }
    }
}
