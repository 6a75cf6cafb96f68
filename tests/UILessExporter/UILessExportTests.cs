/*
 * Runs the UILessExporter add-in's ExportXML_Command against a config file and a linked model
 * placed under the common application data folder. It then checks the written XML, the model's
 * listing on the service and the JSON result file. LinkedModel and Listed are shared with
 * RevitDBAppTests, which imports them statically.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.UI;
using CALVIRA;
using GlassHouseClient;
using GlassHouseClient.Token;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RevitHost;
using Tests.FamilyExporter;

namespace Tests.UILessExporter
{
    [TestClass]
    public class UILessExportTests
    {
        /// <summary>
        /// This project id is used both when linking models and when querying the service.
        /// </summary>
        internal const string Tower = "55dfcfdb33373000110b0000";
        static readonly string BaseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "lfaddinManager");
        static readonly string ResultFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "export-result.json");

        /// <summary>A model file linked to the Tower project, exporting its walls and doors, and settings
        /// with the service stand-in's key and a remembered login.</summary>
        internal static string LinkedModel(string dir, string name)
        {
            string model = Path.Combine(dir, name);
            File.Move(Models.Write(dir, 1), model);
            Models.Link(model, new DocumentSettings { ProjectInfo = new GlassHouseClient.ProjectInfo { id = Tower }, CategoriesList = { "Walls", "Doors" } });
            GHSettings.Instance = new GHSettings { Server = "localhost", ApiVersion = "v1", rememberLogin = true };
            GHSettings.Instance.SetEncryptedApiKey("<access-token>");
            GHSettings.Instance.Categories[Tower] = new GHCategories();
            GHSettings.SaveSettings();
            return model;
        }

        /// <summary>
        /// Matching by name or id serves both callers: the export test passes the XML file name,
        /// and the sync test passes a model id.
        /// </summary>
        internal static bool Listed(string name) => new GlassHouseClientServiceClient(new ServiceParam("localhost", "v1"), true)
            .GetModelInfos(new ProjectToken { Token = "<access-token>", ProjectId = Tower }).Any(m => m.name == name || m.id == name);

        static Result RunExportXml(params string[] config)
        {
            // Clearing earlier runs leaves only this run's XML in the upload folder, which Single
            // below requires.
            if (Directory.Exists(BaseDir)) Directory.Delete(BaseDir, true);
            LinkedModel(Directory.CreateDirectory(Path.Combine(BaseDir, "models")).FullName, "tower.rvt");
            File.WriteAllText(Path.Combine(BaseDir, "placeholder.rvt"), "{'Elements':[]}");
            File.WriteAllLines(Path.Combine(BaseDir, "lfaddinConfig.lfaddin"), config);
            var host = new Host();
            host.Load(Path.Combine(Path.GetDirectoryName(typeof(UILessExportTests).Assembly.Location), "UILessExporter.addin"));
            return host.Run("ExportXML_Command", null, out _);
        }

        [TestMethod, Timeout(120000)]
        public void ExportXmlExportsTheModelUploadsItAsANewModelAndWritesTheResult()
        {
            // Four config lines: the models folder, the upload folder, the model name and a
            // number.
            Assert.AreEqual(Result.Succeeded, RunExportXml("models", "upload", "tower.rvt", "42"));
            string xml = Directory.GetFiles(Path.Combine(BaseDir, "upload"), "*.xml").Single();
            Assert.IsTrue(XDocument.Load(xml).Descendants("InstanceID_100").Any());
            Assert.IsTrue(Listed(Path.GetFileNameWithoutExtension(xml)));
            // The result file is compared as exact text.
            Assert.AreEqual("{\"reqId\":0,\"resultStr\":\"Succeedded\",\"resultVal\":0}", File.ReadAllText(ResultFile));
        }

        [TestMethod]
        public void ConfigWithoutFourLinesFailsWithItsResult()
        {
            // With three lines instead of four the command fails, and the result file names the
            // required count.
            Assert.AreEqual(Result.Failed, RunExportXml("models", "upload", "42"));
            StringAssert.Contains(File.ReadAllText(ResultFile), "there are not sufficient parameters (4)");
        }
    }
}
