/*
 * Runs the second add-in's ExportCmd in a new host on a model with no elements, and checks how it
 * treats ExportConfig.xml next to the test assembly. When the file is present, the command
 * rewrites it and succeeds. When the file has been deleted, the command fails with the
 * file-not-found message.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.UI;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RevitHost;

namespace Tests.GlasshouseExporter
{
    [TestClass]
    public class ExportCmdTests
    {
        static readonly string Dir = Path.GetDirectoryName(typeof(ExportCmdTests).Assembly.Location);
        static readonly string ConfigPath = Path.Combine(Dir, "ExportConfig.xml");

        static Result RunExport(out string message)
        {
            var host = new Host();
            host.Load(Path.Combine(Dir, "GlasshouseExporter.addin"));
            string model = Path.Combine(Path.GetTempPath(), "ExportCmdTests.rvt");
            // The model file holds an empty JSON object, so the document has no elements.
            File.WriteAllText(model, "{}");
            host.Open(model);
            return host.Run("GlasshouseExporter.Cmds.ExportCmd", null, out message);
        }

        [TestMethod]
        public void ExportRewritesTheConfigFile()
        {
            File.WriteAllText(ConfigPath, "<ExportConfig><Export><Mode>Local</Mode><RevitProject>a</RevitProject><GHProject>b</GHProject></Export></ExportConfig>");
            Assert.AreEqual(Result.Succeeded, RunExport(out _));
            var exports = XDocument.Load(ConfigPath).Root.Elements("Export")
                .Select(e => e.Element("Mode").Value + "," + e.Element("RevitProject").Value + "," + e.Element("GHProject").Value);
            // Two Export entries come back although one was written, each with mode EntityInfo and
            // projects 1 and 2.
            CollectionAssert.AreEqual(new[] { "EntityInfo,1,2", "EntityInfo,1,2" }, exports.ToList());
        }

        [TestMethod]
        public void ExportFailsWithoutTheConfigFile()
        {
            File.Delete(ConfigPath);
            Assert.AreEqual(Result.Failed, RunExport(out string message));
            // The message is the text of the missing-file exception, so the path must match
            // ConfigPath exactly.
            Assert.AreEqual("Could not find file '" + ConfigPath + "'", message);
        }
    }
}
