using System.ComponentModel;
using System.Diagnostics;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CALVIRA;
using ProjectInfo = GlassHouseClient.ProjectInfo;

namespace FamilyExporter.Command
{
    /// <summary>"Open Glasshouse App": the project of the active document on the web app, in the default browser.</summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandWebAppsite : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            ProjectInfo project = GHSettings.Instance.CurrentDocSetting?.ProjectInfo;
            if (project == null)
            {
                message = "This document is linked to no Glasshouse project: choose one with Change Project.";
                return Result.Failed;
            }
            return OpenInBrowser("https://projectportal.example/projects/" + project.id, ref message);
        }

        /// <summary>Opens the URL with the shell's default browser; when none starts, fails with the URL in the message.</summary>
        public static Result OpenInBrowser(string url, ref string message)
        {
            try
            {
                Process.Start(url);
            }
            catch (Win32Exception ex)
            {
                message = ex.Message + ": " + url;
                return Result.Failed;
            }
            return Result.Succeeded;
        }
    }
}
