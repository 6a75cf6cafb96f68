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
                bool b = RevitApplicationDBLoader.requestQueue.TryDequeue(out string folder);
                DirectoryInfo di = new DirectoryInfo(folder);
                FileInfo[] fis = di.GetFiles("*.rvt", SearchOption.TopDirectoryOnly);
                string exportInfo = "No .rvt file exists in folder.\n";
                foreach (FileInfo fi in fis)
                {
                    exportInfo = RevitApplicationDBLoader.RunFamilyExporter(fi.FullName);
                }

                RevitApplicationDBLoader.responseQueue.Enqueue(exportInfo);
            }
        }

        public string GetName()
        {
            return "ExtEvtHandler4FamilyUpdater";
        }
    }
}
