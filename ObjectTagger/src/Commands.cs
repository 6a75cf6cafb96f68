using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FamilyExporter;
using TagObjectsDialog;

namespace ObjectTagger
{
    /// <summary>
    /// "Journal": the journal dialog of the active document, open beside Revit; its select, isolate,
    /// tag and family requests reach the model through the shared external event.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ObjectTagger : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            ApplicationSharedInfo.CreateEvent();
            new PreviewCsv(commandData.Application.ActiveUIDocument.Document.PathName).Show();
            return Result.Succeeded;
        }
    }

    /// <summary>"Open Brightvale": the website in the default browser.</summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandWebsite : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return FamilyExporter.Command.CommandWebAppsite.OpenInBrowser("https://brightvale.example/", ref message);
        }
    }

    /// <summary>"Open Live Link": elements the web app selects or isolates are selected or isolated in the model.</summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandWebView : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) => Open(false);

        internal static Result Open(bool filterApp)
        {
            ApplicationSharedInfo.CreateEvent();
            return new PusherControl { is_filterapp = filterApp }.OpenWebView() ? Result.Succeeded : Result.Failed;
        }
    }

    /// <summary>"Filter App": the live link, also listing the GUIDs of each selection the filter app sends.</summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandFilterApp : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) => CommandWebView.Open(true);
    }

    /// <summary>"Close Live Link": ends all live-link subscriptions.</summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandDisconnect : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            PusherControl.DisconnectPusher();
            return Result.Succeeded;
        }
    }
}
