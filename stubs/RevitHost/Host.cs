// Stand-in for Revit, the program that hosts the add-ins (README): it does Revit's part and no more.
// Program.cs drives it from the command line; tests call it the same way.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace RevitHost
{
    public class Host
    {
        readonly Application application = new Application();
        readonly UIControlledApplication controlled;
        readonly UIApplication uiApplication;
        readonly List<Assembly> assemblies = new List<Assembly>();
        readonly List<(string Name, object AddIn)> started = new List<(string, object)>();
        readonly HostContext context = new HostContext();

        public Host()
        {
            controlled = new UIControlledApplication(application);
            uiApplication = new UIApplication(controlled);
            // As Revit does, an add-in's own dependencies are found beside the add-in.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => assemblies
                .Select(a => Path.Combine(Path.GetDirectoryName(a.Location), new AssemblyName(e.Name).Name + ".dll"))
                .Where(File.Exists).Select(Assembly.LoadFrom).FirstOrDefault();
        }

        /// <summary>Reads an .addin manifest: loads each add-in's assembly (its path relative to the
        /// manifest) and starts its applications, printing their result or error. An assembly (.dll)
        /// given instead is only loaded, so that its commands can be run by class name.</summary>
        public void Load(string manifest)
        {
            if (manifest.EndsWith(".dll"))
            {
                assemblies.Add(Assembly.LoadFrom(manifest));
                return;
            }
            foreach (XElement addIn in XDocument.Load(manifest).Root.Elements("AddIn"))
            {
                string name = (string)addIn.Element("Name");
                try
                {
                    Assembly assembly = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(manifest)), (string)addIn.Element("Assembly")));
                    assemblies.Add(assembly);
                    if ((string)addIn.Attribute("Type") == "Command") continue;
                    object app = Activator.CreateInstance(assembly.GetType((string)addIn.Element("FullClassName"), true));
                    controlled.ActiveAddInId = new AddInId(new Guid((string)addIn.Element("ClientId")));
                    object result = app is IExternalDBApplication db ? db.OnStartup(application) : (object)((IExternalApplication)app).OnStartup(controlled);
                    started.Add((name, app));
                    Console.WriteLine(name + " started: " + result);
                }
                catch (Exception e) { Console.WriteLine(name + " failed to start: " + e); }
            }
        }

        public void PrintRibbon()
        {
            foreach (var tab in controlled.Tabs)
            {
                Console.WriteLine("Tab " + tab.Key);
                foreach (RibbonPanel panel in tab.Value)
                {
                    Console.WriteLine("  Panel " + panel.Name + State(panel.Enabled, panel.Visible));
                    foreach (RibbonItem item in panel.Items) Print(item, "    ");
                }
            }
        }

        void Print(RibbonItem item, string indent)
        {
            Console.WriteLine(indent + item.GetType().Name + " " + item.Name + (item is PushButton b ? " -> " + b.ClassName : "") + State(item.Enabled, item.Visible));
            if (item is SplitButton split) foreach (PushButton button in split.Items) Print(button, indent + "  ");
        }

        static string State(bool enabled, bool visible) => (enabled ? "" : " (disabled)") + (visible ? "" : " (hidden)");

        /// <summary>Opens a model or family file as the active document (raising the opened and view-activated events).</summary>
        public Document Open(string path) => uiApplication.OpenAndActivateDocument(Path.GetFullPath(path)).Document;

        /// <summary>The selection in the active document, as the user makes it.</summary>
        public ICollection<ElementId> Selection
        {
            get => uiApplication.ActiveUIDocument.Selection.GetElementIds();
            set => uiApplication.ActiveUIDocument.Selection.SetElementIds(value);
        }

        /// <summary>Runs a command named by its ribbon button, or by its class in a loaded add-in assembly,
        /// with the given selection; then runs the external events raised.</summary>
        public Result Run(string command, ICollection<ElementId> selection, out string message)
        {
            PushButton button = controlled.Tabs.Values.SelectMany(panels => panels).SelectMany(panel => panel.Items)
                .SelectMany(item => item is SplitButton split ? split.Items : new List<PushButton> { item as PushButton })
                .FirstOrDefault(b => b?.Name == command);
            Type type = button != null ? Assembly.LoadFrom(button.AssemblyName).GetType(button.ClassName, true)
                : assemblies.Select(a => a.GetType(command)).FirstOrDefault(t => t != null) ?? throw new ArgumentException("No button or add-in class " + command);
            if (selection != null) uiApplication.ActiveUIDocument.Selection.SetElementIds(selection);
            message = "";
            Result result = ((IExternalCommand)Activator.CreateInstance(type)).Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet());
            RunEvents();
            return result;
        }

        /// <summary>Runs the raised external events, and keeps doing so while WinForms windows are open.</summary>
        public void RunEvents()
        {
            ExternalEvent.RunRaised(uiApplication);
            while (System.Windows.Forms.Application.OpenForms.Cast<Form>().Any(f => f.Visible))
            {
                System.Windows.Forms.Application.DoEvents();
                ExternalEvent.RunRaised(uiApplication);
                Thread.Sleep(10);
            }
        }

        /// <summary>Raises ApplicationInitialized, as Revit does once the add-ins have started.</summary>
        public void Initialized() => OnContext(application.OnApplicationInitialized);

        /// <summary>Runs the external events raised (also from other threads) and the continuations of the
        /// asynchronous work that add-ins started at initialization, until that work has ended.</summary>
        public void Serve()
        {
            while (context.Pending > 0)
            {
                OnContext(context.RunPosted);
                RunEvents();
                Thread.Sleep(10);
            }
        }

        void OnContext(Action action)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try { action(); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        public void Shutdown()
        {
            foreach (var (name, addIn) in started)
            {
                try { Console.WriteLine(name + " shut down: " + (addIn is IExternalDBApplication db ? (object)db.OnShutdown(application) : ((IExternalApplication)addIn).OnShutdown(controlled))); }
                catch (Exception e) { Console.WriteLine(name + " failed to shut down: " + e); }
            }
        }
    }

    /// <summary>The host's thread as asynchronous add-in code sees it, like Revit's user-interface thread:
    /// continuations posted to it run in Host.Serve; Pending counts the async void methods still running.</summary>
    class HostContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback Callback, object State)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();
        internal int Pending;

        public override void OperationStarted() => Interlocked.Increment(ref Pending);
        public override void OperationCompleted() => Interlocked.Decrement(ref Pending);
        public override void Post(SendOrPostCallback callback, object state) => posted.Enqueue((callback, state));

        internal void RunPosted()
        {
            while (posted.TryDequeue(out var next)) next.Callback(next.State);
        }
    }
}
