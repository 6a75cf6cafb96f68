// Stand-in for Revit, the program that hosts the add-ins (README): its command line.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    static class Program
    {
        const string Usage = "usage: mono RevitHost.exe MANIFEST.addin|ASSEMBLY.dll... [--open MODEL.rvt|FAMILY.rfa] [--run BUTTON-NAME|CLASS-NAME [--select ID,ID...]] [--save] [--serve]";

        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length == 0) { Console.WriteLine(Usage); return 2; }
            var host = new Host();
            string open = null, command = null;
            bool serve = false, save = false;
            List<ElementId> selection = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--open" && i + 1 < args.Length) open = args[++i];
                else if (args[i] == "--run" && i + 1 < args.Length) command = args[++i];
                else if (args[i] == "--select" && i + 1 < args.Length) selection = args[++i].Split(',').Select(id => new ElementId(long.Parse(id))).ToList();
                else if (args[i] == "--serve") serve = true;
                else if (args[i] == "--save") save = true;
                else if (args[i].StartsWith("--")) { Console.WriteLine(Usage); return 2; }
                else host.Load(args[i]);
            }
            host.Initialized();
            host.PrintRibbon();
            Result result = Result.Succeeded;
            Document doc = open == null ? null : host.Open(open);
            if (doc != null) Console.WriteLine("Opened " + doc.PathName);
            if (command != null)
            {
                string message;
                try { result = host.Run(command, selection, out message); }
                catch (Exception e) { result = Result.Failed; message = e.ToString(); }
                Console.WriteLine(command + ": " + result + (message == "" ? "" : ": " + message));
            }
            host.RunEvents();
            if (serve) host.Serve();
            // As the user's Save after the command.
            if (save && doc != null) doc.Save();
            host.Shutdown();
            return result == Result.Succeeded ? 0 : 1;
        }
    }
}
