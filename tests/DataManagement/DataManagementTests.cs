using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DataManagement;
using DataManagementExample;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RevitHost;
using ProjectInfo = GlassHouseClient.ProjectInfo;
using Settings = DataManagement.Settings;

namespace Tests.DataManagement
{
    /// <summary>The jobs run through the example's commands, on its files (002_DataManagement/example/data).</summary>
    [TestClass]
    public class DataManagementTests
    {
        static readonly string Dir = Path.GetDirectoryName(typeof(FamilyUpdaterExample).Assembly.Location);
        static readonly string Output = Path.Combine(Dir, "output");

        static Document Run(string command, string model)
        {
            var host = new Host();
            host.Load(typeof(FamilyUpdaterExample).Assembly.Location);
            Assert.AreEqual(Result.Succeeded, host.Run(command, null, out string message), message);
            return host.Open(Path.Combine(Output, model));
        }

        static Document Open(string model)
        {
            string copy = Path.Combine(Path.GetTempPath(), model);
            File.Copy(Path.Combine(Dir, "data", model), copy, true);
            return new Host().Open(copy);
        }

        static IEnumerable<string> Lines(string file) => File.ReadAllLines(file).Skip(1);

        [TestMethod]
        public void FamilyUpdaterSwapsFamiliesSetsGlobalParametersAndExportsSheets()
        {
            Document model = Run("DataManagementExample.FamilyUpdaterExample", "Office-North.rvt");
            // Lamp-A is not placed, so it is not reloaded.
            CollectionAssert.AreEquivalent(new[] { "Desk-B", "Lamp-A" }, new FilteredElementCollector(model).OfClass(typeof(Family)).Select(f => f.Name).ToList());
            ParameterValue value(string name) => ((GlobalParameter)model.GetElement(GlobalParametersManager.FindByName(model, name))).GetValue();
            Assert.AreEqual(3600 / 304.8, ((DoubleParameterValue)value("Height")).Value, 1e-9);
            Assert.AreEqual("Northwind", ((StringParameterValue)value("Client")).Value);
            string[] sheets = { "A101 - Plan", "A102 - Sections" };
            CollectionAssert.AreEqual(sheets, Lines(Path.Combine(Output, "Office-North.dwg")).ToList());
            CollectionAssert.AreEqual(sheets, Lines(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Office-North.pdf")).ToList());
            StringAssert.Contains(File.ReadAllText(Path.Combine(Output, "log.txt")), "2 Global Parameters updated.");
        }

        [TestMethod]
        public void TypeGeneratorSavesEachTypeWithItsLayersAndParameters()
        {
            Document model = Run("DataManagementExample.TypeGeneratorExample", "Wall 350.rvt");
            Assert.IsTrue(File.Exists(Path.Combine(Output, "Wall 250.rvt")));
            List<HostObjAttributes> types = new FilteredElementCollector(model).OfClass(typeof(HostObjAttributes)).Cast<HostObjAttributes>().ToList();
            CollectionAssert.AreEqual(new[] { "Generic 200", "Wall 350" }, types.Select(t => t.Name).ToList());
            Assert.AreEqual(types[1].Id, model.GetElement(new ElementId(11)).GetTypeId());
            IList<CompoundStructureLayer> layers = types[1].GetCompoundStructure().GetLayers();
            // Brick and Insulation come from the material file.
            CollectionAssert.AreEqual(new[] { "Brick", "Concrete", "Insulation" }, layers.Select(l => model.GetElement(l.MaterialId).Name).ToList());
            Assert.AreEqual(200 * 0.00328084, layers[1].Width, 1e-9);
            Assert.AreEqual("90", types[1].LookupParameter("Fire Rating").AsString());
            Assert.AreEqual("52", types[1].LookupParameter("Acoustic Rating").AsString());
        }

        [TestMethod]
        public void CsvReadingTrimsHeadersAndKeepsTheFirstAndTheSelectedRecords()
        {
            string csv = Path.GetTempFileName();
            File.WriteAllText(csv, "*GUID*,Name\ng0,a\ng1,b\ng2,c\n");
            ApplicationSharedInfo.parameterValueList.Add("g2");
            try
            {
                var table = Utils.GetDataTabletFromCSVFile(csv, false);
                Assert.AreEqual("GUID", table.Columns[0].ColumnName);
                CollectionAssert.AreEqual(new[] { "a", "c" }, table.Rows.Cast<System.Data.DataRow>().Select(r => r["Name"]).ToList());
            }
            finally { ApplicationSharedInfo.parameterValueList.Clear(); }
        }

        [TestMethod]
        public void SharedParameterFileParsingFindsGroupsAndFallsBackToTheCommonGroup()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "GROUP\t1\tData\nPARAM\tg\tCode\tText\t\t1\t1\nPARAM\tg\tNote\tText\t\t9\t0\n");
            List<ShareParameterData> parameters = Utils.ParseParamsFromFile(file);
            CollectionAssert.AreEqual(new[] { "Code Data True", "Note Standard parameters False" }, parameters.Select(p => p.ParamName + " " + p.GroupName + " " + p.Visible).ToList());
        }

        [TestMethod]
        public void UpdateGlobalParameterTellsWhyAValueIsNotSet()
        {
            Document model = Open("Office.rvt");
            using (var transaction = new Transaction(model, "test"))
            {
                transaction.Start();
                Assert.AreEqual(-7, Utils.UpdateGlobalParameter(model, "Height", "tall"));
                Assert.AreEqual(-3, Utils.UpdateGlobalParameter(model, "Width", "1"));
            }
        }

        [TestMethod]
        public void BindingFailsForAParameterMissingInTheSharedParameterFile()
        {
            Document model = Open("Walls.rvt");
            model.Application.SharedParametersFilename = Path.Combine(Dir, "data", "SharedParameters.txt");
            using (var transaction = new Transaction(model, "test"))
            {
                transaction.Start();
                Assert.IsFalse(Utils.CreateRebindingSharedParameter(model, new[] { BuiltInCategory.OST_Walls }, "", new ShareParameterData("Colour", ParameterType.Text, "Data", true), transaction));
            }
        }

        [TestMethod]
        public void SettingsKeepTheProjectListAndDropDocumentsWithoutProject()
        {
            Settings.settingsFilePath = Path.Combine(Path.GetTempPath(), "DataManagementTests", "Settings.xml");
            Settings.Instance = new Settings { Server = "localhost", ApiVersion = "v1", ApiKey = "<access-token>" };
            Settings.Instance.DocSettings["a.rvt"] = new DocumentSettings();
            Settings.Instance.DocSettings["b.rvt"] = new DocumentSettings { Project = new ProjectInfo { id = "p" } };
            Assert.AreEqual(3, Settings.GetProjectIDs());
            Assert.IsTrue(Settings.SaveSettings());
            Settings.Instance = null;
            Assert.IsTrue(Settings.LoadSettings());
            Assert.AreEqual(3, Settings.Instance.ProjectInfos.Count);
            CollectionAssert.AreEqual(new[] { "b.rvt" }, Settings.Instance.DocSettings.Keys.ToList());
        }

        [TestMethod]
        public void SettingsThatDoNotLoadLeaveTheCurrentOnes()
        {
            Settings.settingsFilePath = Path.GetTempFileName();
            File.WriteAllText(Settings.settingsFilePath, "not xml");
            Settings current = Settings.Instance = new Settings();
            Assert.IsFalse(Settings.LoadSettings());
            Assert.AreSame(current, Settings.Instance);
        }
    }
}
