/*
 * Round-trips a settings class that holds a SerializableDictionary through XmlFile's file and
 * string forms, and checks that a missing file or broken XML reads back as null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Toolkit.Utility;

namespace Tests.Toolkit
{
    public class SampleSettings
    {
        public string Server { get; set; }
        /// <summary>
        /// Initialized so that Add works on a freshly made instance.
        /// </summary>
        public SerializableDictionary<string, int> Counts { get; set; } = new SerializableDictionary<string, int>();
    }

    [TestClass]
    public class XmlFileTests
    {
        [TestMethod]
        public void SettingsWithDictionaryRoundTripThroughFile()
        {
            // The GUID folder does not exist yet, so Write has to create it.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "settings.xml");
            // A 500-character server is written first and a shorter one then goes over the same
            // file. Reading back localhost shows that the second write replaces the whole file and
            // leaves no tail of the longer one.
            var settings = new SampleSettings { Server = new string('x', 500) };
            settings.Counts.Add("walls", 3);
            settings.Counts.Add("doors", 7);
            Assert.IsTrue(XmlFile.Write(path, settings));
            settings.Server = "localhost";
            Assert.IsTrue(XmlFile.Write(path, settings));

            var read = XmlFile.Read<SampleSettings>(path);
            Assert.AreEqual("localhost", read.Server);
            CollectionAssert.AreEquivalent(settings.Counts, read.Counts);
            // The same object goes through the in-memory string forms, with no file involved.
            Assert.AreEqual(7, XmlFile.ReadFromContent<SampleSettings>(XmlFile.WriteToContent(settings)).Counts["doors"]);
        }

        [TestMethod]
        public void MissingOrBrokenXmlGivesNull()
        {
            Assert.IsNull(XmlFile.Read<SampleSettings>(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml")));
            Assert.IsNull(XmlFile.ReadFromContent<SampleSettings>("<SampleSettings><Server>"));
        }
    }
}
