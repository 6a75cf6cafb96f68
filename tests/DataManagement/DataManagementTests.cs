using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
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
    /// <summary>The jobs run through the example's commands, on its files (DataManagement/example/data).</summary>
    [TestClass]
    public class DataManagementTests
    {
        /// <summary>
        /// Folder of the example assembly; its data subfolder holds the shipped models, the
        /// families folder and the shared parameter file that the cases read.
        /// </summary>
        static readonly string Dir = Path.GetDirectoryName(typeof(FamilyUpdaterExample).Assembly.Location);
        /// <summary>
        /// Where the example's commands are expected to write their models, exports and log.txt.
        /// </summary>
        static readonly string Output = Path.Combine(Dir, "output");

        /// <summary>
        /// Loads the example assembly into a fresh Host and runs the command named by its full type
        /// name, with no selection. Unless it succeeds, the case fails with the command's message.
        /// It then opens the named model from Output in the same host.
        /// </summary>
        static Document Run(string command, string model)
        {
            // The output of earlier runs is removed, so that only this run's output is found.
            foreach (string file in Directory.Exists(Output) ? Directory.GetFiles(Output) : new string[0]) File.Delete(file);
            var host = new Host();
            host.Load(typeof(FamilyUpdaterExample).Assembly.Location);
            Assert.AreEqual(Result.Succeeded, host.Run(command, null, out string message), message);
            return host.Open(Path.Combine(Output, model));
        }

        /// <summary>
        /// Opens a copy in the temp folder, overwriting any earlier copy, so that edits a case
        /// makes never reach the shipped file under data.
        /// </summary>
        static Document Open(string model)
        {
            string copy = Path.Combine(Path.GetTempPath(), model);
            File.Copy(Path.Combine(Dir, "data", model), copy, true);
            return new Host().Open(copy);
        }

        /// <summary>
        /// Every line of a file but the first; the export checks compare these lines with the sheet
        /// names.
        /// </summary>
        static IEnumerable<string> Lines(string file) => File.ReadAllLines(file).Skip(1);

        /// <summary>Runs a job in the host, as the example's commands do, on a case's own files; closes the
        /// message boxes that tell of failed steps.</summary>
        static void RunCase(Func<ExternalCommandData, Result> job)
        {
            // Static, so that the CaseCommand instance the host creates can reach the job; it is
            // set anew before each run.
            CaseCommand.Job = job;
            var host = new Host();
            // Loading this test assembly is what lets the host find CaseCommand by its full name
            // below.
            host.Load(typeof(DataManagementTests).Assembly.Location);
            // A Windows Forms timer ticks on the thread's message loop, which a modal box keeps
            // running, so every 50 ms the open forms are closed and the job can go on.
            using (var timer = new Timer { Interval = 50, Enabled = true })
            {
                // The forms are copied to a list first because closing one removes it from
                // OpenForms while it is being walked.
                timer.Tick += (sender, e) => { foreach (Form box in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList()) box.Close(); };
                Assert.AreEqual(Result.Succeeded, host.Run(typeof(CaseCommand).FullName, null, out string message), message);
            }
        }

        /// <summary>
        /// The command the host runs for RunCase; it hands the host's command data to the static
        /// Job and leaves message and elements untouched.
        /// </summary>
        public class CaseCommand : IExternalCommand
        {
            internal static Func<ExternalCommandData, Result> Job;

            public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) => Job(commandData);
        }

        /// <summary>
        /// Gives each case its own empty folder under the temp path, deleting what an earlier run
        /// left there.
        /// </summary>
        static string CaseDir(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "DataManagementTests", name);
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            return Directory.CreateDirectory(dir).FullName;
        }

        [TestMethod]
        public void FamilyUpdaterSwapsFamiliesSetsGlobalParametersAndExportsSheets()
        {
            // Runs the family updater example on the shipped data, then opens its Office-North
            // output.
            Document model = Run("DataManagementExample.FamilyUpdaterExample", "Office-North.rvt");
            // Lamp-A is not placed, so it is not reloaded.
            CollectionAssert.AreEquivalent(new[] { "Desk-B", "Lamp-A" }, new FilteredElementCollector(model).OfClass(typeof(Family)).Select(f => f.Name).ToList());
            ParameterValue value(string name) => ((GlobalParameter)model.GetElement(GlobalParametersManager.FindByName(model, name))).GetValue();
            // 3600 / 304.8 is the expected height in feet: 3600 millimetres at 304.8 millimetres
            // per foot, about 11.811.
            Assert.AreEqual(3600 / 304.8, ((DoubleParameterValue)value("Height")).Value, 1e-9);
            Assert.AreEqual("Northwind", ((StringParameterValue)value("Client")).Value);
            string[] sheets = { "A101 - Plan", "A102 - Sections" };
            // The DWG export goes to Output and the PDF to the user's Personal folder; after their
            // first line, both list the two sheets in this order.
            CollectionAssert.AreEqual(sheets, Lines(Path.Combine(Output, "Office-North.dwg")).ToList());
            CollectionAssert.AreEqual(sheets, Lines(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Office-North.pdf")).ToList());
            StringAssert.Contains(File.ReadAllText(Path.Combine(Output, "log.txt")), "2 Global Parameters updated.");
        }

        /// <summary>
        /// The 60 s timeout ends the case if the job blocks, instead of leaving the run hanging.
        /// </summary>
        [TestMethod, Timeout(60000)]
        public void FamilyUpdaterLoadsAColumnWithoutMappedTypeWithAllItsTypes()
        {
            string dir = CaseDir("typedata"), model = Path.Combine(dir, "Office-North.rvt");
            // A model with one placed instance each of Desk-A type 1200 and Lamp-A type 60W, and a
            // DWG export setup named Sheets, which SelectedSetupName picks below.
            File.WriteAllText(model, "{'DWGExportSetups':['Sheets'],'Elements':[{'$type':'View','Id':1,'Name':'Level 1'}," +
                "{'$type':'Family','Id':10,'Name':'Desk-A','FamilyCategory':'Furniture'},{'$type':'FamilySymbol','Id':11,'Name':'1200','FamilyId':10,'Category':'Furniture'}," +
                "{'$type':'FamilyInstance','Id':12,'Name':'1200','Category':'Furniture','TypeId':11},{'$type':'Family','Id':20,'Name':'Lamp-A','FamilyCategory':'Lighting'}," +
                "{'$type':'FamilySymbol','Id':21,'Name':'60W','FamilyId':20,'Category':'Lighting'},{'$type':'FamilyInstance','Id':22,'Name':'60W','Category':'Lighting','TypeId':21}]}");
            ConfigureData.JournalFileNameFilePath = Path.Combine(dir, "Records.csv");
            ConfigureData.OutputFilesLocation = dir;
            ConfigureData.SelectedSetupName = "Sheets";
            // Two records: the Office row maps Desk to D-A and Lamp to Lamp-A, and the
            // Office-North row maps Desk to D-B and Lamp to Lamp-B.
            File.WriteAllText(ConfigureData.JournalFileNameFilePath, "GlasshouseGUID,SkeletonFileName,BIMObjectName,Desk,Lamp\ng-0,Office,Office,D-A,Lamp-A\ng-1,Office,Office-North,D-B,Lamp-B\n");
            // Only the desks' IDs are mapped, the new one to one of its types.
            File.WriteAllText(Path.Combine(dir, DataManagementUtils.TypedataCsvFileName), "ID,Family,Category,Type\nD-A,Desk-A,Furniture,\nD-B,Desk-B,Furniture,1600\n");
            RunCase(data =>
            {
                DataTable records = Utils.GetDataTableFromCSVFile(ConfigureData.JournalFileNameFilePath);
                string message = "";
                // The Office-North record is passed before the Office one. The replacement
                // families come from the shipped data/families folder, and the model path is given
                // both as input and as output.
                return new global::DataManagement.FamilyUpdater.Command().Run(data.Application.Application, model, ref message, model,
                    new[] { records.Rows[1], records.Rows[0] }, Path.Combine(Dir, "data", "families") + Path.DirectorySeparatorChar, records.Columns.Cast<DataColumn>().ToList());
            });
            Document office = new Host().Open(model);
            // No type of Desk-A or Lamp-A is left. Lamp-B, with no type mapped, arrives with both
            // its types, and Desk-B has the mapped 1600 as well as a 1200 type.
            CollectionAssert.AreEquivalent(new[] { "Desk-B 1200", "Desk-B 1600", "Lamp-B 60W", "Lamp-B LED" },
                new FilteredElementCollector(office).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().Select(t => t.Family.Name + " " + t.Name).ToList());
        }

        [TestMethod]
        public void TypeGeneratorSavesEachTypeWithItsLayersAndParameters()
        {
            // Runs the type generator example and opens its Wall 350 output; a Wall 250 model must
            // be written beside it.
            Document model = Run("DataManagementExample.TypeGeneratorExample", "Wall 350.rvt");
            Assert.IsTrue(File.Exists(Path.Combine(Output, "Wall 250.rvt")));
            List<HostObjAttributes> types = new FilteredElementCollector(model).OfClass(typeof(HostObjAttributes)).Cast<HostObjAttributes>().ToList();
            CollectionAssert.AreEqual(new[] { "Generic 200", "Wall 350" }, types.Select(t => t.Name).ToList());
            // Element 11 of the output uses the generated Wall 350 type, the second in collector
            // order.
            Assert.AreEqual(types[1].Id, model.GetElement(new ElementId(11)).GetTypeId());
            IList<CompoundStructureLayer> layers = types[1].GetCompoundStructure().GetLayers();
            // Brick and Insulation come from the material file.
            CollectionAssert.AreEqual(new[] { "Brick", "Concrete", "Insulation" }, layers.Select(l => model.GetElement(l.MaterialId).Name).ToList());
            // 200 mm at 0.00328084 feet per millimetre gives 0.656168 feet, the expected width of
            // the Concrete layer.
            Assert.AreEqual(200 * 0.00328084, layers[1].Width, 1e-9);
            // Fire Rating and Acoustic Rating come back as text values.
            Assert.AreEqual("90", types[1].LookupParameter("Fire Rating").AsString());
            Assert.AreEqual("52", types[1].LookupParameter("Acoustic Rating").AsString());
        }

        [TestMethod, Timeout(60000)]
        public void TypeGeneratorBringsAFloorToTheOriginAndCountsTheShellLayersKept()
        {
            string dir = CaseDir("floors"), model = Path.Combine(dir, "Floors.rvt"), records = Path.Combine(dir, "FloorTypes.csv");
            string output = Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "output")).FullName, "Floors.rvt");
            // A floor type Generic 300 with one Concrete structure layer, and floor instance 11 of
            // that type at point (10, 4, 3).
            File.WriteAllText(model, "{'Elements':[{'$type':'View','Id':1,'Name':'Level 1'},{'$type':'Material','Id':2,'Name':'Concrete','Category':'Materials'}," +
                "{'$type':'Material','Id':3,'Name':'Plaster','Category':'Materials'},{'$type':'HostObjAttributes','Id':10,'Name':'Generic 300','Category':'Floors'," +
                "'Layers':[{'Material':2,'Width':1,'Function':'Structure'}]},{'$type':'HostObject','Id':11,'Name':'Generic 300','Category':'Floors','TypeId':10,'Point':[10,4,3]}]}");
            // The output model starts as a copy of the input; the job is given both paths.
            File.Copy(model, output);
            // Tiles is in neither the model nor a material file, so the exterior layer is dropped.
            File.WriteAllText(records, "GlasshouseGUID,BIMObjectName,TypeHeader,MaterialSetName\nf-1,Floor-300,Floor 300,x|Tiles|10|4<br>CORE<br>x|Concrete|200|1<br>CORE<br>x|Plaster|15|4\n");
            RunCase(data =>
            {
                DataTable table = Utils.GetDataTableFromCSVFile(records);
                string message = "";
                return new SystemFamilyGeneratorArranger.Command().Run(data, model, ref message, output, table.Rows.Cast<DataRow>(), "", table.Columns.Cast<DataColumn>().ToList());
            });
            // The generated model is saved in the output folder under the record's TypeHeader
            // value, Floor 300.
            Document floors = new Host().Open(Path.Combine(dir, "output", "Floor 300.rvt"));
            Element floor = floors.GetElement(new ElementId(11));
            XYZ point = ((LocationPoint)floor.Location).Point;
            // X and Y move from 10 and 4 to the origin while Z keeps its 3.
            CollectionAssert.AreEqual(new[] { 0.0, 0.0, 3.0 }, new[] { point.X, point.Y, point.Z });
            CompoundStructure structure = ((HostObjAttributes)floors.GetElement(floor.GetTypeId())).GetCompoundStructure();
            CollectionAssert.AreEqual(new[] { "Concrete", "Plaster" }, structure.GetLayers().Select(l => floors.GetElement(l.MaterialId).Name).ToList());
            // Tiles, before the first CORE marker, was dropped, so no exterior shell layer is
            // left; Plaster, after the second marker, is the one interior shell layer.
            Assert.AreEqual(0, structure.GetNumberOfShellLayers(ShellLayerType.Exterior));
            Assert.AreEqual(1, structure.GetNumberOfShellLayers(ShellLayerType.Interior));
        }

        [TestMethod]
        public void CsvByUrlIsDownloadedAlsoBeforeItsFolderExists()
        {
            // The FamilyUpdater folder under Personal is removed first, so the read starts with no
            // such folder.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "FamilyUpdater");
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            // Needs a server answering HTTPS on localhost for this path.
            DataTable table = Utils.GetDataTableFromCSVFile("https://localhost/RevitPlugInDefaultFiles/DefaultSyncProperties.csv");
            CollectionAssert.AreEqual(new[] { "Revit name", "Glasshouse name", "Sync" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList());
        }

        [TestMethod]
        public void CsvReadingTrimsHeadersAndKeepsTheFirstAndTheSelectedRecords()
        {
            string csv = Path.GetTempFileName();
            // A header cell of *GUID* and three records g0, g1 and g2; only g2 is put in the
            // shared value list.
            File.WriteAllText(csv, "*GUID*,Name\ng0,a\ng1,b\ng2,c\n");
            ApplicationSharedInfo.parameterValueList.Add("g2");
            // The finally clears the static list so that later cases do not see g2.
            try
            {
                var table = Utils.GetDataTableFromCSVFile(csv, false);
                Assert.AreEqual("GUID", table.Columns[0].ColumnName);
                // a is the first record's Name and c belongs to the record whose GUID is in the
                // list; g1's b is left out.
                CollectionAssert.AreEqual(new[] { "a", "c" }, table.Rows.Cast<System.Data.DataRow>().Select(r => r["Name"]).ToList());
            }
            finally { ApplicationSharedInfo.parameterValueList.Clear(); }
        }

        [TestMethod]
        public void SharedParameterFileParsingFindsGroupsAndFallsBackToTheCommonGroup()
        {
            string file = Path.GetTempFileName();
            // Group 1 is Data. Code names group 1 and has visible flag 1. Note names group 9,
            // which no GROUP line declares, and has flag 0, so it lands in Standard parameters and
            // is hidden.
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
                // The transaction is started but never committed; the calls edit the model inside
                // it.
                transaction.Start();
                // Each failed update returns its own negative code: -7 for the text value tall on
                // Height, -3 for Width.
                Assert.AreEqual(-7, Utils.UpdateGlobalParameter(model, "Height", "tall"));
                Assert.AreEqual(-3, Utils.UpdateGlobalParameter(model, "Width", "1"));
            }
        }

        [TestMethod]
        public void BindingFailsForAParameterMissingInTheSharedParameterFile()
        {
            Document model = Open("Walls.rvt");
            // Points the application at the shipped shared parameter file, in which the case
            // expects no Colour parameter.
            model.Application.SharedParametersFilename = Path.Combine(Dir, "data", "SharedParameters.txt");
            using (var transaction = new Transaction(model, "test"))
            {
                transaction.Start();
                // Binding Colour to walls must return false for the case to pass.
                Assert.IsFalse(Utils.CreateRebindingSharedParameter(model, new[] { BuiltInCategory.OST_Walls }, "", new ShareParameterData("Colour", ParameterType.Text, "Data", true), transaction));
            }
        }

        [TestMethod]
        public void SettingsKeepTheProjectListAndDropDocumentsWithoutProject()
        {
            // The settings file for this case goes under the temp folder.
            Settings.settingsFilePath = Path.Combine(Path.GetTempPath(), "DataManagementTests", "Settings.xml");
            Settings.Instance = new Settings { Server = "localhost", ApiVersion = "v1", ApiKey = "<access-token>" };
            // a.rvt has no project and b.rvt has project p.
            Settings.Instance.DocSettings["a.rvt"] = new DocumentSettings();
            Settings.Instance.DocSettings["b.rvt"] = new DocumentSettings { Project = new ProjectInfo { id = "p" } };
            // GetProjectIDs answers 3 in this setup, and three project infos must still be there
            // after the save and reload below.
            Assert.AreEqual(3, Settings.GetProjectIDs());
            Assert.IsTrue(Settings.SaveSettings());
            // With Instance cleared, LoadSettings has to build it from the file just saved.
            Settings.Instance = null;
            Assert.IsTrue(Settings.LoadSettings());
            Assert.AreEqual(3, Settings.Instance.ProjectInfos.Count);
            // Only b.rvt, which has a project, is still in DocSettings after the reload.
            CollectionAssert.AreEqual(new[] { "b.rvt" }, Settings.Instance.DocSettings.Keys.ToList());
        }

        [TestMethod]
        public void SettingsThatDoNotLoadLeaveTheCurrentOnes()
        {
            Settings.settingsFilePath = Path.GetTempFileName();
            // A settings file that is not XML: LoadSettings must return false and keep the very
            // same Settings object.
            File.WriteAllText(Settings.settingsFilePath, "not xml");
            Settings current = Settings.Instance = new Settings();
            Assert.IsFalse(Settings.LoadSettings());
            Assert.AreSame(current, Settings.Instance);
        }
    }
}
