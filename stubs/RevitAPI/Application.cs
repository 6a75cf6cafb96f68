// Stand-in for the Revit host API (README): the application, its document events and the add-in
// interfaces on the database side. Written from the suite's callers.
using System;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

[assembly: InternalsVisibleTo("RevitHost")]

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>The application as add-ins see it at start-up: its events.</summary>
    public class ControlledApplication
    {
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated;
        public event EventHandler<ApplicationInitializedEventArgs> ApplicationInitialized;

        internal void OnDocumentOpened(Document document) => DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document));
        internal void OnApplicationInitialized() => ApplicationInitialized?.Invoke(this, new ApplicationInitializedEventArgs());
    }

    /// <summary>One application per session; it is also the controlled application of the start-ups.</summary>
    public partial class Application : ControlledApplication
    {
        internal Application() { }

        /// <summary>Loads a model or family file and raises DocumentOpened.</summary>
        public Document OpenDocumentFile(string fileName)
        {
            var document = new Document(this, fileName);
            OnDocumentOpened(document);
            return document;
        }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentOpenedEventArgs : EventArgs
    {
        internal DocumentOpenedEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    /// <summary>RevitHost raises it once the add-ins have started.</summary>
    public class ApplicationInitializedEventArgs : EventArgs { }

    /// <summary>Nothing in the suite or RevitHost creates a document, so this is never raised.</summary>
    public class DocumentCreatedEventArgs : EventArgs
    {
        internal DocumentCreatedEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }
}

namespace Autodesk.Revit.DB
{
    public enum ExternalDBApplicationResult { Succeeded, Failed, Cancelled }

    public interface IExternalDBApplication
    {
        ExternalDBApplicationResult OnStartup(ApplicationServices.ControlledApplication application);
        ExternalDBApplicationResult OnShutdown(ApplicationServices.ControlledApplication application);
    }
}
