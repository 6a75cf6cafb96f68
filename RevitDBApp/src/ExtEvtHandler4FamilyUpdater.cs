using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.IO;
using System.Linq;

namespace RevitDBApp
{
    public class ExtEvtHandler4FamilyUpdater : IExternalEventHandler
    {
        public void Execute(UIApplication app)
        {
            if (RevitApplicationDBLoader.requestQueue.Count() > 0)
            {
                RevitApplicationDBLoader.requestQueue.TryDequeue(out string folder);
                string exportInfo = "No .rvt file exists in folder.\n";
                // The outcomes of the models that failed; they make the reply when there are any.
                string failures = string.Empty;
                try
                {
                    DirectoryInfo di = new DirectoryInfo(folder);
                    FileInfo[] fis = di.GetFiles("*.rvt", SearchOption.TopDirectoryOnly);
                    foreach (FileInfo fi in fis)
                    {
                        exportInfo = RevitApplicationDBLoader.RunFamilyExporter(fi.FullName);
                        if (exportInfo != "FamilyExporter ran successful.")
                        {
                            failures += fi.Name + ": " + exportInfo + "\n";
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The server thread waits for a response to every request, so a folder that
                    // cannot be read is answered too.
                    exportInfo = "exception: " + ex.Message;
                }

                RevitApplicationDBLoader.responseQueue.Enqueue(failures == string.Empty ? exportInfo : failures);
            }
        }

        public string GetName()
        {
            return "ExtEvtHandler4FamilyUpdater";
        }
    }
}
