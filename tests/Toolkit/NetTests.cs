/*
 * Exercises the FTP client against a server named by TOOLKIT_TEST_FTP, and the web page fetcher
 * against an in-process HttpListener. The FTP tests end as inconclusive when the variable is
 * unset. The web test counts the requests its listener serves to see how many times each page is
 * fetched.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Toolkit.Utility;
using Toolkit.Utility.Ftp;

namespace Tests.Toolkit
{
    [TestClass]
    public class NetTests
    {
        // The local FTP server that build-and-test.sh starts (root with docs/readme.txt).
        private static FtpClient Ftp()
        {
            var server = Environment.GetEnvironmentVariable("TOOLKIT_TEST_FTP");
            // Inconclusive throws, so no client is built when there is no server.
            if (string.IsNullOrEmpty(server)) Assert.Inconclusive("TOOLKIT_TEST_FTP is not set; run build-and-test.sh");
            return new FtpClient("ftp://" + server, "tester", "secret");
        }

        [TestMethod]
        public void FtpListsAndDownloadsFiles()
        {
            var ftp = Ftp();
            var folder = ftp.GetFolderContent("/docs");
            // Listed files come back as full paths under the listed folder.
            CollectionAssert.Contains(folder.FileList, "/docs/readme.txt");
            var dest = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "readme.txt");
            // The download path is relative, while the listing used an absolute one. The local
            // folder is a new GUID folder that does not exist yet, so DownloadFile has to create
            // it.
            Assert.IsTrue(ftp.DownloadFile("docs/readme.txt", dest));
            Assert.AreEqual("ftp file", File.ReadAllText(dest).Trim());
            Assert.AreEqual("ftp file", ftp.GetFileString("docs/readme.txt").Trim());
        }

        [TestMethod]
        public void FailedFtpDownloadLeavesTheLocalFile()
        {
            var dest = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            File.WriteAllText(dest, "kept");
            // A failed download returns false and leaves the existing local file as it was.
            Assert.IsFalse(Ftp().DownloadFile("docs/missing.txt", dest));
            Assert.AreEqual("kept", File.ReadAllText(dest));
        }

        [TestMethod]
        public void WebPageIsFetchedAndShortRepliesTwice()
        {
            // Port 0 lets the system pick a free port, which is released again so that
            // HttpListener can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            int requests = 0;
            var server = new Thread(() =>
            {
                // Stop makes the pending GetContext throw, and the catch then ends the thread.
                while (http.IsListening)
                {
                    try
                    {
                        var context = http.GetContext();
                        Interlocked.Increment(ref requests);
                        // /short gets a 4-character body, and any other path gets 60 characters.
                        var body = Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath == "/short" ? "tiny" : new string('p', 60));
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                    catch (Exception) { return; }
                }
            }) { IsBackground = true };
            server.Start();
            try
            {
                Assert.AreEqual(new string('p', 60), WebPageUtils.GetWebPageContent("http://127.0.0.1:" + port + "/long"));
                Assert.AreEqual(1, requests);
                Assert.AreEqual("tiny", WebPageUtils.GetWebPageContent("http://127.0.0.1:" + port + "/short"));
                // The short reply takes the count from 1 to 3, so a 4-character page is fetched
                // twice, while the 60-character page took one request.
                Assert.AreEqual(3, requests);
            }
            finally { http.Stop(); }
        }
    }
}
