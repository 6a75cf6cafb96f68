using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Media.Imaging;

// api
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;


// gui stuff
using System.Windows.Forms;

using Autodesk.Revit.UI.Events;
using Autodesk.Revit.DB.Architecture;
using KeynoteImportDialog;

namespace ObjectTagger
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.UsingCommandData)]

    public class KeynoteImportApp : IExternalApplication
    {
        UpdaterId m_updaterId = null;

        // Add in only has a delegate for on start up
        // We use this to declare our tab
        // Everything else has to be done by the "Command" class

        #region IExternalApplication Members

        /// <summary>
        /// On Shutdown, attempts to remove all triggers of the registered updater
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            // Errors while removing triggers are swallowed so that shutdown always reports
            // success.
            try
            {
                if (m_updaterId != null)
                    UpdaterRegistry.RemoveAllTriggers(m_updaterId);
            }
            catch (Exception)
            {
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Creates the ribbon tab with a panel holding the Keynote Importer button.
        /// A Selection Change Updater is also registered
        /// </summary>
        public Result OnStartup(UIControlledApplication application)
        {
            // Get the iconName
            string icon_path = GetAssemblyPath + @"\keynote_tag.ico";
            string addin_path = GetAssemblyPath + @"\KeynoteImport.dll";

            // addin formatting
            try
            {
                // CreateRibbonTab throws when the tab already exists, for example when another
                // plug-in made it first, so the error is ignored and the existing tab is reused.
                application.CreateRibbonTab("NORTHWIND");
            }
            catch (Exception)
            { }

            // panel
            List<RibbonPanel> panels = application.GetRibbonPanels("NORTHWIND");
            RibbonPanel panel = null;
            // Before we create a panel, lets check to see if another plugin has already created it
            foreach (RibbonPanel RP in panels)
            {

                // The match ignores case; if several panels match, the last one in the list is
                // used.
                if (string.Compare(RP.Name, "Extra Features", true) == 0)
                {
                    panel = RP;
                }
            }

            // if panel doesn't exist, create panel
            if (panel == null)
            {
                panel = application.CreateRibbonPanel("NORTHWIND", "Extra Features");
            }
            // This is a guard in case creation gave back no panel; startup then reports failure
            // and no button is added.
            if (panel == null)
            {
                System.Windows.Forms.MessageBox.Show("Panel creation failed.");
                return Result.Failed;
            }
            #region Button 1 setup

            // Create button
            PushButtonData buttonData = new PushButtonData("KeynoteImport",
                "  Keynote Importer ", addin_path, typeof(KeynoteImport).FullName);

            // AddItem returns a RibbonItem, so it is cast to reach the PushButton image and
            // tooltip properties.
            PushButton button = panel.AddItem(buttonData) as PushButton;
            #endregion

            #region Button formatting
            // icon path
            Uri uriImageTag = new Uri(icon_path);
            BitmapImage largeImageTag = new BitmapImage(uriImageTag);

            // The same bitmap serves as both the small and the large button image.
            button.Image = largeImageTag;
            button.LargeImage = largeImageTag;//size of image for ribbon, such as large/small addin button image

            //tag addin description
            button.ToolTip = "Opens dialogue for quickly importing the chosen Northwind" +
                    " Journal View as keynotes in your Revit project";
            #endregion

            // register the selection changed updater
            SelectionChangedWatcher watcher =
              new SelectionChangedWatcher(application.ActiveAddInId);
            m_updaterId = watcher.GetUpdaterId();
            // No triggers are added here, so registering alone does not make Execute run on any
            // model change.
            UpdaterRegistry.RegisterUpdater(watcher);

            // The keynote dialog (KeynoteImport.dll) sends its requests to the model through this event.
            TagObjectsDialog.ApplicationSharedInfo.s_exEvent = ExternalEvent.Create(new ExternalEventSharedElement());

            return Result.Succeeded;
        }


        #endregion IExternalApplication Members
        #region Get Current Addin Path
        #region AssemblyPath
        /// <summary>
        /// Gets the current Assembly's Locations. This is used to find the path to an icon image
        /// </summary>
        public static string GetAssemblyPath
        {
            get
            {
                // fullname of the current assembly
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                // CodeBase is a file URI, so it is parsed to get the path part.
                UriBuilder uri = new UriBuilder(codeBase);
                // The URI path keeps escapes, for example "My%20Addins" becomes "My Addins" here.
                string path = Uri.UnescapeDataString(uri.Path);
                // check to see if the directory exists (may not if opening an old version in which ribbon is initialized first). if not, create
                if (!Directory.Exists(Path.GetDirectoryName(path)))
                {
                    // If the directory is missing it is created, so the caller always gets a path
                    // that exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                }
                // Directory of the assembly
                return Path.GetDirectoryName(path);
            }
        }
        #endregion
        #endregion
    }
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.UsingCommandData)]

    public class SelectionChangedWatcher : IUpdater
    {
        /// <summary>
        /// These fields are static, so each new instance overwrites the id that every instance
        /// returns.
        /// </summary>
        static AddInId _appId;
        static UpdaterId _updaterId;

        public SelectionChangedWatcher(AddInId id)
        {
            _appId = id;
            // A fixed GUID keeps the updater id the same in every session for this add-in.
            _updaterId = new UpdaterId(_appId, new Guid("fafbf6b2-4c06-42d4-97c1-d1b4eb593e00"));
        }

        public void Execute(UpdaterData data)
        {
            // The updater makes no changes to the document.
            return;
        }

        public string GetAdditionalInformation()
        {
            return "ObjectTagger Selection";
        }

        public ChangePriority GetChangePriority()
        {
            // This priority tells Revit in which group of updaters this one runs.
            return ChangePriority.Structure;
        }

        public UpdaterId GetUpdaterId()
        {
            return _updaterId;
        }

        public string GetUpdaterName()
        {
            return "ObjectTaggerSelection";
        }
    }
}
