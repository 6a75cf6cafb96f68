/*
 * Starts the RevitDBApp add-in in a scripted host and talks to its TCP service on localhost port
 * 13010. A background task waits for the port file, then sends four requests in turn: an empty
 * folder, a missing folder, a folder with two linked models, and quit. Meanwhile host.Serve runs
 * the service on the test thread until quit ends it. The replies are compared in full, and each
 * model in the synced folder is then reopened to check that its model id is listed on the service.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FamilyExporter;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RevitHost;
using Tests.FamilyExporter;
using static Tests.UILessExporter.UILessExportTests;

namespace Tests.RevitDBApp
{
    [TestClass]
    public class RevitDBAppTests
    {
        static string Request(string text)
        {
            using (var client = new TcpClient("localhost", 13010))
            {
                NetworkStream stream = client.GetStream();
                // Writing text.Length bytes matches the encoded length only because ASCII gives
                // one byte per character.
                stream.Write(Encoding.ASCII.GetBytes(text), 0, text.Length);
                var reply = new byte[1024];
                // A single Read of up to 1024 bytes is taken as the whole reply.
                return Encoding.ASCII.GetString(reply, 0, stream.Read(reply, 0, reply.Length));
            }
        }

        [TestMethod, Timeout(120000)]
        public void EachModelOfARequestedFolderIsSyncedThenQuitStopsTheService()
        {
            string dir = Models.Dir("quicksync"), empty = Models.Dir("quicksync-empty"), missing = Path.Combine(empty, "missing");
            string[] models = { LinkedModel(dir, "a.rvt"), LinkedModel(dir, "b.rvt") };
            var host = new Host();
            host.Load(Path.Combine(Path.GetDirectoryName(typeof(RevitDBAppTests).Assembly.Location), "RevitDBApp.addin"));
            host.Initialized();
            string portOpen = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "addinPort.txt");
            // Waits up to 10 seconds for addinPort.txt in the Personal folder. If it never
            // appears, the task yields null and the comparison below fails instead of hanging on a
            // connect.
            Task<string[]> replies = Task.Run(() => SpinWait.SpinUntil(() => File.Exists(portOpen), 10000)
                ? new[] { Request(empty), Request(missing), Request(dir), Request("quit") } : null);
            // Serve blocks until the quit request arrives, which is why the requests are sent from
            // another thread.
            host.Serve();
            CollectionAssert.AreEqual(new[]
            {
                $"Request for '{empty}' processed, result is No .rvt file exists in folder.\n ",
                $"Request for '{missing}' processed, result is exception: Could not find a part of the path '{missing}'. ",
                $"Request for '{dir}' processed, result is FamilyExporter ran successful. ",
                "Request for 'quit' processed, result is exit socket loop  "
            }, replies.Result);
            foreach (string model in models)
                Assert.IsTrue(Listed(EntityDocSettingsUtils.Load(new Host().Open(model)).Model.id), model);
        }
    }
}
