/*
 * Runs a localhost TCP server inside Revit that takes folder paths from a client and answers each
 * one with the outcome of exporting the .rvt models in that folder. Once Revit has initialized,
 * the external event is created and a background task starts listening. Each received path goes
 * onto requestQueue and the event is raised. ExtEvtHandler4FamilyUpdater then runs on Revit's
 * thread, calls RunFamilyExporter for each model and puts one reply onto responseQueue. The server
 * thread polls that queue and writes the reply back, and the request "quit" ends the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FamilyExporter;

namespace RevitDBApp
{
    /// <summary>
    /// entrance in dll. When dll is loaded, it will go into class - ExternalApplication
    /// </summary> 
    public class RevitApplicationDBLoader : IExternalDBApplication
    {
        /// <summary>
        /// This marker file is deleted before the listener task starts and is created again only
        /// after the listener has started, so its presence shows the port is open.
        /// </summary>
        string portOpenFile = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "addinPort.txt");

        /// <summary>
        /// Stream of the current client connection.
        /// </summary>
        NetworkStream networkStream = null;

        /// <summary>
        /// The server thread enqueues one request and then waits for its one response, and the
        /// handler enqueues a response for every request it dequeues, so at most one of each is
        /// pending.
        /// </summary>
        public static ConcurrentQueue<string> requestQueue = new ConcurrentQueue<string>();
        public static ConcurrentQueue<string> responseQueue = new ConcurrentQueue<string>();

        public static List<string> familySymbolNames = new List<string>();

        public static Family familyOut;

        //for updating family only
        public static ExternalEvent s_extEvt4FamilyUpdater;

        /// <summary>
        /// Shutdown the plugin, when Revit shuts down or the addin unloaded manually
        /// </summary>
        public ExternalDBApplicationResult OnShutdown(ControlledApplication application)
        {
            return ExternalDBApplicationResult.Succeeded;
        }

        /// <summary>
        /// Start the plugin, when Revit launch or the addin is loaded manually.
        /// </summary>
        public ExternalDBApplicationResult OnStartup(ControlledApplication application)
        {
            // The sender of ApplicationInitialized supplies the Application object that
            // RunFamilyExporter needs, so startup work waits for this event.
            application.ApplicationInitialized += new EventHandler<Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs>(application_ApplicationInitialized);

            return ExternalDBApplicationResult.Succeeded;
        }

        private void application_ApplicationInitialized(object sender, Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs e)
        {
            // RunFamilyExporter passes _app to the exporter, and it stays null if the sender is
            // not an Application.
            _app = sender as Autodesk.Revit.ApplicationServices.Application;

            //for updating family only
            s_extEvt4FamilyUpdater = ExternalEvent.Create(new ExtEvtHandler4FamilyUpdater());

            // StartProcessing returns at its first await, so this handler is not blocked by the
            // endless socket loop.
            StartProcessing();
        }

        private async void StartProcessing()
        {
            lock (fileLock)
            {
                if (File.Exists(portOpenFile))
                {
                    try
                    {
                        File.Delete(portOpenFile);
                    }
                    catch (IOException ex)
                    {
                        System.Console.WriteLine("Error deleting file: " + ex.Message);
                    }
                }
            }

            // The socket loop runs on a thread-pool thread. An exception escaping it is only
            // logged, after which nothing listens any more.
            await Task.Run(() =>
            {
                try
                {
                    ReceiveAndRespondRequests();
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Error ReceiveAndRespondRequests: " + e.Message);
                }
            });
        }

        /// <summary>
        /// Create a TCP socket to receive request and respond them.
        /// </summary>
        private void ReceiveAndRespondRequests()
        {
            int port = 13010;
            IPAddress localhostIP = IPAddress.Parse("127.0.0.1");
            TcpListener tcpServerSocket = new TcpListener(localhostIP, port);
            // The option is set before Start so that it applies when the socket binds to port
            // 13010.
            tcpServerSocket.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

            TcpClient client = null;

            tcpServerSocket.Start();

            if (!File.Exists(portOpenFile))
                File.Create(portOpenFile).Dispose();

            Console.WriteLine(" >> Server Started");
            while (true)
            {
                try
                {
                    // Clients are served one at a time, and each connection carries one request
                    // taken from a single Read.
                    client = tcpServerSocket.AcceptTcpClient();
                    System.Console.WriteLine(" >> Accept connection from client");

                    networkStream = client.GetStream();
                    byte[] buffer = new byte[client.ReceiveBufferSize];
                    networkStream.Read(buffer, 0, client.ReceiveBufferSize);
                    // The buffer starts zero-filled, so the text is cut at the first zero byte,
                    // leaving only the bytes the client sent.
                    string dataReceived = Encoding.ASCII.GetString(buffer);
                    dataReceived = dataReceived.Substring(0, dataReceived.IndexOf('\0'));

                    if (dataReceived != "quit")
                    {
                        System.Console.WriteLine(" >> Data from client - " + dataReceived);
                        requestQueue.Enqueue(dataReceived);

                        //for updating family only
                        s_extEvt4FamilyUpdater.Raise();

                        //blocking
                        while (responseQueue.Count() == 0)
                            System.Threading.Thread.Sleep(1000);
                        responseQueue.TryDequeue(out string response);
                        Reply2Client(dataReceived, response);
                    }
                    else
                    {
                        string serverResponse = "exit socket loop ";
                        Reply2Client(dataReceived, serverResponse);
                        client.Close();
                        break;
                    }
                }
                catch (Exception e)
                {
                    // A failure on one connection is logged and the loop goes back to accepting
                    // the next client.
                    Console.WriteLine(e.ToString());
                }
            }
            tcpServerSocket.Stop();

            System.Console.WriteLine(" >> exit");
        }

        /// <summary>
        /// Reply message to client.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="message"></param>
        public void Reply2Client(string path, string message)
        {
            // For a request "D:\Models" with result "FamilyExporter ran successful.", the client
            // receives "Request for 'D:\Models' processed, result is FamilyExporter ran
            // successful. ".
            string serverResponse = string.Format("Request for '{0}' processed, result is {1} ", path, message);
            Byte[] sendBytes = Encoding.ASCII.GetBytes(serverResponse);
            // networkStream belongs to the most recently accepted client, so a reply can only be
            // written after a connection has been accepted.
            networkStream.Write(sendBytes, 0, sendBytes.Length);
            networkStream.Flush();
            Console.WriteLine(" >> " + serverResponse);
        }

        /// <summary>
        /// Start to export selected revit model.      
        /// </summary>
        public static string RunFamilyExporter(string rvtPath, string ghProject = "")
        {
            // ExtEvtHandler4FamilyUpdater compares against this exact text, and any other return
            // value counts as a failed model.
            string exportInfo = "FamilyExporter ran successful.";

            try
            {
                string message = string.Empty;
                ElementSet set = new ElementSet();

                // The exporter fills message by ref. That text is appended to the result only when
                // the exporter does not return Succeeded.
                Result result = FamilyExporter.Command.CommandSynchronize_QuickSync.Execute_App(_app, ref message, set, rvtPath, ghProject);
                if (result != Result.Succeeded)
                {
                    exportInfo = "FamilyExporter did not run successful.";
                    exportInfo += Environment.NewLine + message;
                }


            }
            catch (Exception err)
            {
                System.Console.WriteLine(err.Message);
                // The message box blocks until it is dismissed, which delays the reply to the
                // waiting client.
                System.Windows.Forms.MessageBox.Show(err.Message);

                exportInfo = "exception: " + err.Message;
            }

            return exportInfo;
        }

        /// <summary>
        /// fileLock is static, so every instance shares one lock around deleting the marker file.
        /// </summary>
        private static readonly object fileLock = new object();

        private static Autodesk.Revit.ApplicationServices.Application _app = null;
    }
}
