using System;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Toolkit.Logging;

namespace Tests.Toolkit
{
    [TestClass]
    public class LoggingTests
    {
        [TestMethod]
        public void WriteLogCreatesItsFolder()
        {
            GHLogUtil.WriteLog("hello");
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Brightfield");
            Assert.IsTrue(Directory.GetFiles(dir, "BrightfieldRevitPlugin_log_*.txt").Length > 0);
        }
    }
}
