// Stand-in for the Revit host API (README): the user-interface side that starts add-ins, runs their
// commands and external events, with the active document and its selection. Written from the
// suite's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded, Failed, Cancelled }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public class ExternalCommandData
    {
        internal ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    /// <summary>What add-ins get at start-up: the application's events and the ribbon.</summary>
    public class UIControlledApplication
    {
        /// <summary>The ribbon built so far, tab by tab in the order created; RevitHost prints it.</summary>
        internal readonly Dictionary<string, List<RibbonPanel>> Tabs = new Dictionary<string, List<RibbonPanel>>();

        internal UIControlledApplication(Application application)
        {
            ControlledApplication = application;
            Autodesk.Windows.ComponentManager.Ribbon = new Autodesk.Windows.RibbonControl();
        }

        public ControlledApplication ControlledApplication { get; }
        /// <summary>The add-in being started (its manifest's ClientId), set by RevitHost.</summary>
        public AddInId ActiveAddInId { get; internal set; }
        public event EventHandler<ViewActivatedEventArgs> ViewActivated;

        internal void OnViewActivated(UIApplication sender, Document document) => ViewActivated?.Invoke(sender, new ViewActivatedEventArgs(document));

        public void CreateRibbonTab(string tabName)
        {
            if (Tabs.ContainsKey(tabName)) throw new ArgumentException("The tab " + tabName + " already exists.");
            Tabs.Add(tabName, new List<RibbonPanel>());
            Autodesk.Windows.ComponentManager.Ribbon.Tabs.Add(new Autodesk.Windows.RibbonTab { Name = tabName });
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            List<RibbonPanel> panels = Panels(tabName);
            if (panels.Any(p => p.Name == panelName)) throw new ArgumentException("The panel " + panelName + " already exists.");
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            Autodesk.Windows.ComponentManager.Ribbon.Tabs.First(t => t.Name == tabName).Panels.Add(new Autodesk.Windows.RibbonPanel { Source = new Autodesk.Windows.RibbonPanelSource { Title = panelName } });
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) => new List<RibbonPanel>(Panels(tabName));

        List<RibbonPanel> Panels(string tabName) =>
            Tabs.TryGetValue(tabName, out List<RibbonPanel> panels) ? panels : throw new ArgumentException("There is no tab " + tabName + ".");
    }

    /// <summary>The running application with its active document.</summary>
    public class UIApplication
    {
        readonly UIControlledApplication controlled;

        internal UIApplication(UIControlledApplication controlled) { this.controlled = controlled; }

        public Application Application => (Application)controlled.ControlledApplication;
        public UIDocument ActiveUIDocument { get; private set; }

        /// <summary>Opens a file (DocumentOpened), makes it the active document and raises ViewActivated.</summary>
        public UIDocument OpenAndActivateDocument(string fileName)
        {
            ActiveUIDocument = new UIDocument(Application.OpenDocumentFile(fileName)) { Application = this };
            controlled.OnViewActivated(this, ActiveUIDocument.Document);
            return ActiveUIDocument;
        }
    }

    public partial class UIDocument
    {
        internal UIDocument(Document document) { Document = document; }
        public Document Document { get; }
        public UIApplication Application { get; internal set; }
        public Selection.Selection Selection { get; } = new Selection.Selection();
    }

    /// <summary>Raise queues the handler; RevitHost runs the queue when Revit would (after a command, while windows are open).</summary>
    public class ExternalEvent
    {
        static readonly Queue<ExternalEvent> raised = new Queue<ExternalEvent>();
        readonly IExternalEventHandler handler;
        bool pending;

        ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public ExternalEventRequest Raise()
        {
            lock (raised)
            {
                if (pending) return ExternalEventRequest.Pending;
                pending = true;
                raised.Enqueue(this);
                return ExternalEventRequest.Accepted;
            }
        }

        /// <summary>Runs the handlers of the events raised so far; a handler's error is printed, as Revit reports it.</summary>
        internal static void RunRaised(UIApplication application)
        {
            while (true)
            {
                ExternalEvent next;
                lock (raised)
                {
                    if (raised.Count == 0) return;
                    next = raised.Dequeue();
                    next.pending = false;
                }
                try { next.handler.Execute(application); }
                catch (Exception e) { Console.WriteLine("External event " + next.handler.GetName() + " failed: " + e); }
            }
        }
    }

    public enum ExternalEventRequest { Accepted, Pending }

    /// <summary>RevitHost is a console program: a task dialog is printed there.</summary>
    public class TaskDialog
    {
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Console.WriteLine("[" + title + "] " + mainInstruction);
            return TaskDialogResult.Close;
        }

        readonly string title;
        readonly List<string> commandLinks = new List<string>();

        public TaskDialog(string title) { this.title = title; }
        public string MainContent { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public void AddCommandLink(TaskDialogCommandLinkId id, string mainInstruction) => commandLinks.Add(id + ": " + mainInstruction);

        /// <summary>Printed with its command links; no one answers, so it closes, as with Cancel where it has that button.</summary>
        public TaskDialogResult Show()
        {
            Console.WriteLine("[" + title + "] " + MainContent + string.Concat(commandLinks.Select(link => "\n  " + link)));
            return CommonButtons == TaskDialogCommonButtons.Cancel ? TaskDialogResult.Cancel : TaskDialogResult.Close;
        }
    }

    public enum TaskDialogResult { Close, Cancel, CommandLink1, CommandLink2 }
    public enum TaskDialogCommandLinkId { CommandLink1, CommandLink2 }
    public enum TaskDialogCommonButtons { None, Cancel }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        ICollection<ElementId> ids = new List<ElementId>();

        public ICollection<ElementId> GetElementIds() => new List<ElementId>(ids);
        public void SetElementIds(ICollection<ElementId> elementIds) { ids = new List<ElementId>(elementIds); }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class TextBoxEnterPressedEventArgs : EventArgs { }

    public class ViewActivatedEventArgs : EventArgs
    {
        internal ViewActivatedEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }
}
