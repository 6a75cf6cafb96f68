/*
 * Checks the Toolkit logger: its default log file and an overriding one, block timers, the error
 * history list, error reporting with the dialog turned off, and GHLogUtil's text log, which
 * recreates its folder.
 */
using System;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Toolkit.Logging;

namespace Tests.Toolkit
{
    [TestClass]
    public class LoggingTests
    {
        /// <summary>
        /// FileShare.ReadWrite lets the file be read while the logger still holds it open for
        /// writing.
        /// </summary>
        internal static string ReadShared(string path)
        {
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        [TestMethod]
        public void LoggerWritesToTheConfiguredFileAndItsOverride()
        {
            // With no arguments, Config writes to Toolkit\Toolkit.log under the local application
            // data folder.
            Logger.Config();
            // A fresh GUID marks this run's line in a file that other runs also write to.
            var id = Guid.NewGuid().ToString();
            Logger.Info(id);
            var configured = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Toolkit", "Toolkit.log");
            StringAssert.Contains(ReadShared(configured), id);

            var own = Path.Combine(Path.GetTempPath(), id + ".log");
            Logger.Config(null, null, own);
            Logger.EndBlockTimer(Logger.StartBlockTimer("block"));
            StringAssert.Contains(ReadShared(own), "End Timer - 'block'");
        }

        [TestMethod]
        public void ErrorHistoryHoldsOnlyPlainErrorsOfTheOpenList()
        {
            Logger.StartHistErrorList("run");
            // An error logged with an exception is not kept in the history. Only the formatted one
            // is kept, and LastError returns its text.
            Logger.Error(new Exception("x"), "not kept");
            Assert.IsFalse(Logger.HasError());
            Logger.ErrorFormat("boom {0}", 1);
            Assert.AreEqual("boom 1", Logger.LastError());
            Logger.EndHistErrorList();
            // Once the list is closed, HasError reports nothing.
            Assert.IsFalse(Logger.HasError());
        }

        [TestMethod]
        public void ReportErrorLogsMessageAndException()
        {
            var own = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            Logger.Config(null, null, own);
            // Turned off so that ReportError only logs and opens no window.
            ReportMsg.ShowDialog = false;
            ReportMsg.ReportError(new InvalidOperationException("disk full"), "Saving {0} failed", "model");
            var text = ReadShared(own);
            StringAssert.Contains(text, "Saving model failed");
            StringAssert.Contains(text, "disk full");
        }

        [TestMethod]
        public void WriteLogKeepsOneFileAndRecreatesItsFolder()
        {
            GHLogUtil.WriteLog("first");
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Brightfield");
            // The whole folder is removed between the two writes. The second write must recreate
            // it, and the one file left holds only the second line.
            Directory.Delete(dir, true);
            GHLogUtil.WriteLog("second");
            var files = Directory.GetFiles(dir, "BrightfieldRevitPlugin_log_*.txt");
            Assert.AreEqual(1, files.Length);
            StringAssert.EndsWith(File.ReadAllText(files[0]).Trim(), " : second");
        }
    }
}
