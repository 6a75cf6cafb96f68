/*
 * Opens a help web page in the user's default browser when the command runs, changing no document
 * and always reporting success to Revit.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Diagnostics;

namespace Help.Command
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CommandHelp : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Process.Start("http://help.vendor.example/knowledgebase/revit-plug-in-landing-page/");

            return Result.Succeeded;
        }
    }
}
