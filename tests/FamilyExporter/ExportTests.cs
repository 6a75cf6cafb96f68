/*
 * Exercises CommandUtility's XML export on models written by Models.Write: a single file, chunked
 * files, a zipped package of per-category files, a category list with no objects, no category
 * filter, an unknown phase filter, and hosts with openings. Reset clears GHSettings and the static
 * property_sets and opening table before each test, because static state would otherwise carry
 * over from a previous export. Each test opens its own model in a new Host under a per-test temp
 * folder and reads the output back with LINQ to XML.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using CALVIRA;
using FamilyExporter;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RevitHost;

namespace Tests.FamilyExporter
{
    [TestClass]
    public class ExportTests
    {
        string dir;

        [TestInitialize]
        public void Reset()
        {
            GHSettings.Instance = new GHSettings();
            // These are static and survive between tests, so each test starts with none.
            CommandUtility.property_sets = null;
            OpeningUtils.S_hostOpeningCalculatorTable.Clear();
        }

        CommandUtility Open(string test, int doors)
        {
            dir = Models.Dir(test);
            // Write adds the doors as elements 100 upward, each hosted by wall 21.
            return new CommandUtility(new Host().Open(Models.Write(dir, doors)));
        }

        /// <summary>
        /// Counts exported instances by the prefix of their element name, since each instance is
        /// written as an element named InstanceID_ followed by its id.
        /// </summary>
        static int Instances(string file) => XDocument.Load(file).Descendants().Count(e => e.Name.LocalName.StartsWith("InstanceID_"));

        [TestMethod]
        public void SingleXmlHoldsFamiliesAndSystemFamiliesOfTheMainModel()
        {
            CommandUtility util = Open("single", 1);
            string xml = Path.Combine(dir, "model.xml");
            // A result of 0 means the export succeeded.
            Assert.AreEqual(0, util.OutPutXmlFile(xml, -1, Models.Categories(util, "Walls", "Doors"), null, null, ExportMethodType.No_Chunks));
            XElement geometry = XDocument.Load(xml).Root.Element("GeometryElementformation");
            // The path runs family 10, then type 11, then door instance 100.
            XElement door = geometry.Element("FamilyInstances").Element("FamilyId_10").Element("Type_Id11").Element("InstanceID_100");
            // The door sits at X = 1 foot, which is written in millimetres: 1 × 304.8 = 304.8.
            Assert.AreEqual("304.8", door.Element("OriginCoordiantes").Element("OriginCoordinateX").Value);
            XElement wallType = geometry.Element("SystemFamilies").Element("CategoryId_-2008").Element("Type_Id20");
            Assert.AreEqual("Basic Wall", wallType.Attribute("Family").Value);
            XElement wall = wallType.Elements().Single(e => e.Name.LocalName.StartsWith("InstanceID_"));
            // An area of 100 square feet becomes 9.290 m²: 100 × 0.09290304 = 9.290304, written to
            // three decimals.
            Assert.AreEqual("9.290", wall.Element("InstanceParameters").Element("ParaId_5").Attribute("_Value").Value);
        }

        [TestMethod]
        public void ChunkedExportStartsANewFileAfter500Objects()
        {
            CommandUtility util = Open("chunks", 501);
            // 501 doors plus wall 21 make 502 instances: 500 go into the first file and 2 into the
            // second. Wall 41, which is in a secondary design option, is not among them.
            Assert.AreEqual(0, util.OutPutXmlFile(Path.Combine(dir, "model.xml"), -1, Models.Categories(util, "Walls", "Doors"), null, null, ExportMethodType.All_model_object));
            Assert.AreEqual(500, Instances(Path.Combine(dir, "model_001.xml")));
            Assert.AreEqual(2, Instances(Path.Combine(dir, "model_002.xml")));
        }

        [TestMethod]
        public void MultiXmlPackageHoldsStartFinishAndOneFilePerCategory()
        {
            // The finish file's header takes its project id from the current document settings, so
            // one is set before the export.
            GHSettings.Instance.CurrentDocSetting = new DocumentSettings { ProjectInfo = new GlassHouseClient.ProjectInfo { id = "p1" } };
            CommandUtility util = Open("multi", 1);
            string package = Path.Combine(dir, "model.ghzip");
            Assert.AreEqual(0, util.OutPutXmlFiles(package, -1, Models.Categories(util, "Walls", "Doors"), null, null, ExportMethodType.All_model_object));
            // No folder named after the package is left beside it.
            Assert.IsFalse(Directory.Exists(Path.Combine(dir, "model")));
            using (ZipArchive zip = ZipFile.OpenRead(package))
            {
                // Walls and Doors each get one numbered file, alongside the start and finish
                // files.
                CollectionAssert.AreEquivalent(new[] { "Export_start.xml", "Walls_001.xml", "Doors_001.xml", "Export_finish.xml" }, zip.Entries.Select(e => e.FullName).ToList());
                XElement finish = XElement.Load(zip.GetEntry("Export_finish.xml").Open());
                Assert.AreEqual("p1", finish.Element("Header").Attribute("GHProjectGUID").Value);
                // Each category counts 1 object, wall 21 and door 100, with wall 41 left out.
                CollectionAssert.AreEquivalent(new[] { "Walls 1", "Doors 1" },
                    finish.Element("FileList").Elements("File").Select(f => f.Attribute("Category").Value + " " + f.Attribute("ObjectCount").Value).ToList());
            }
        }

        [TestMethod]
        public void ExportOfCategoriesWithoutObjectsGivesMinus2()
        {
            CommandUtility util = Open("empty", 1);
            // The model has no rooms, so choosing only Rooms gives the result -2 instead of 0.
            Assert.AreEqual(-2, util.OutPutXmlFile(Path.Combine(dir, "model.xml"), -1, Models.Categories(util, "Rooms"), null, null, ExportMethodType.No_Chunks));
        }

        [TestMethod]
        public void ExportWithoutCategoriesHoldsEveryObject()
        {
            CommandUtility util = Open("all", 1);
            string xml = Path.Combine(dir, "model.xml");
            // An empty category list applies no filter, so both door 100 and wall 21 are exported.
            Assert.AreEqual(0, util.OutPutXmlFile(xml, -1, new List<Category>(), null, null, ExportMethodType.No_Chunks));
            CollectionAssert.IsSubsetOf(new[] { "InstanceID_100", "InstanceID_21" }, XDocument.Load(xml).Descendants().Select(e => e.Name.LocalName).ToList());
        }

        [TestMethod]
        public void PhaseFilterMissingFromTheModelIsSkipped()
        {
            GHSettings.Instance.CurrentDocSetting = new DocumentSettings { ProjectInfo = new GlassHouseClient.ProjectInfo { id = "p1" } };
            CommandUtility util = Open("phase", 1);
            string package = Path.Combine(dir, "model.ghzip");
            // Neither the phase filter name nor the phase name exists in the model, yet the export
            // still returns 0 and writes the package.
            Assert.AreEqual(0, util.OutPutXmlFiles(package, -1, Models.Categories(util, "Doors"), null, null, ExportMethodType.All_model_object, 0, "Show Complete", "New Construction"));
            Assert.IsTrue(File.Exists(package));
        }

        [TestMethod]
        public void GrossAreaExportGivesHostsTheAreaAndVolumeOfTheirOpenings()
        {
            CommandUtility util = Open("gross", 2);
            // The opening table must be filled and the host areas computed before the export reads
            // them.
            OpeningUtils.CollectHostWithOpeningIds(util.m_document);
            OpeningUtils.CalculateHostPreAreaVolume(util.m_document);
            string xml = Path.Combine(dir, "model.xml");
            util.OutPutXmlFile(xml, -1, Models.Categories(util, "Walls"), null, null, ExportMethodType.No_Chunks);
            XElement cutting = XDocument.Load(xml).Descendants("InstanceID_21").Single().Element("OpeningCutting");
            // Two doors of 3 × 7 feet in wall 21 give a cutting area of 2 × 21 = 42. At a wall
            // width of 0.5 the volume is 42 × 0.5 = 21.
            Assert.AreEqual("42", cutting.Attribute("CuttingArea").Value);
            Assert.AreEqual("21", cutting.Attribute("CuttingVolume").Value);
        }
    }
}
