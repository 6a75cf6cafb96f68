/*
 * Sets up a Revit add-in at startup. It makes sure the add-in's ribbon tab and its three panels
 * exist, then fills them with buttons that point Revit at command classes inside ObjectTagger.dll,
 * which sits in the same folder as the running assembly. Icon and assembly paths are all built
 * from GetAssemblyPath, so the .ico files must sit beside the DLL. A filter-app button is added
 * only when CommandUtility.IsFilterAppMode returns true. Startup then registers a
 * SelectionChangedWatcher updater under a fixed GUID, and shutdown removes triggers for
 * m_updaterId when that field holds a value.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using FamilyExporter;


using System.Reflection;

namespace ObjectTagger
{
    /// <summary>
    /// Handle Startup and Shutdown events of the application.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    [Autodesk.Revit.Attributes.Journaling(Autodesk.Revit.Attributes.JournalingMode.UsingCommandData)]
    public class ObjectTaggerApp : IExternalApplication
    {
        // Updater
        private UpdaterId m_updaterId = null;

        /// <summary>
        /// Called when the external application is shut down.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            // Unregister updaters
            try
            {
                // Shutdown touches the updater registry only when m_updaterId is set, and it
                // swallows any exception so that it still reports success.
                if (null != m_updaterId)
                    UpdaterRegistry.RemoveAllTriggers(m_updaterId);
            }
            catch (System.Exception)
            {
            }
            return Result.Succeeded;
        }

        public static string GetAssemblyPath
        {
            get
            {
                string codeBase = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                // Unescaping turns encoded characters such as %20 back into spaces, so the path
                // matches the real folder on disk.
                string path = Uri.UnescapeDataString(uri.Path);
                if (!System.IO.Directory.Exists(Path.GetDirectoryName(path)))
                {
                    System.IO.Directory.CreateDirectory(Path.GetDirectoryName(path));
                }

                return Path.GetDirectoryName(path);
            }
        }

        /// <summary>
        /// Called when the external application is started.
        /// </summary>
        public Result OnStartup(UIControlledApplication application)
        {
            // These paths are joined with a literal backslash, so they rely on Windows separators
            // and on a folder result with no trailing separator.
            string journalIconPath = GetAssemblyPath + @"\gh_journal_icon.ico";
            string websiteIconPath = GetAssemblyPath + @"\glasshouse_web_logo.ico";
            string assemblyPath = GetAssemblyPath + @"\ObjectTagger.dll";

            try
            {
                application.CreateRibbonTab("GLASSHOUSE");
            }catch(System.Exception)
            {
                //Ribbon Tab already exist skipping creation
            }


            // Add Buttons to the ribbon panel
            List<RibbonPanel> ribbonPanels = application.GetRibbonPanels("GLASSHOUSE");
            RibbonPanel journalPanel = null;
            RibbonPanel websitePanel = null;
            RibbonPanel extraFeaturesPanel = null;
            // Panels that already exist on the tab are reused, not recreated. Names are compared
            // ignoring case, so a panel named "journal" counts as the Journal panel.
            foreach (RibbonPanel panel in ribbonPanels)
            {
                if (string.Compare(panel.Name, "Website", true) == 0) { websitePanel = panel; }
                if (string.Compare(panel.Name, "Journal", true) == 0) { journalPanel = panel; }
                if (string.Compare(panel.Name, "Extra Features", true) == 0) { extraFeaturesPanel = panel; }
            }



            if (null == websitePanel) // Could also be if the panel already exsit then we dont need to recreate it
            {
                websitePanel = application.CreateRibbonPanel("GLASSHOUSE", "Website");
            }

            if (null == journalPanel) // Could also be if the panel already exsit then we dont need to recreate it
            {
                journalPanel = application.CreateRibbonPanel("GLASSHOUSE", "Journal");
            }

            if (null == extraFeaturesPanel) // Could also be if the panel already exsit then we dont need to recreate it
            {
                extraFeaturesPanel = application.CreateRibbonPanel("GLASSHOUSE","Extra Features");
            }
            // Each panel is either found or created above, so this check fails only if one of them
            // is still null. In that case the user sees a message box and startup returns Failed.
            if (journalPanel != null && websitePanel != null && extraFeaturesPanel != null)
            {
                #region Website Buttons
                websitePanel.Enabled = true;

                // When the button is pressed, Revit loads the command from assemblyPath by this
                // full class name, so renaming CommandWebsite means changing this string too.
                PushButton websiteButton = websitePanel.AddItem(new PushButtonData("website", "Open Brightvale", assemblyPath, "ObjectTagger.CommandWebsite")) as PushButton;
                Uri websiteIconUri = new Uri(websiteIconPath);
                BitmapImage websiteImage = new BitmapImage(websiteIconUri);
                websiteButton.Image = websiteImage;
                websiteButton.LargeImage = websiteImage;
                websiteButton.ToolTip = "Opens the brightvale.example website in your preferred Browser";
                #endregion

                #region  Journal buttons
                // Using typeof(...).FullName keeps this command name in step with the ObjectTagger
                // class if it is renamed or moved, unlike the string names used for the other
                // buttons.
                PushButton journalButton = journalPanel.AddItem(new PushButtonData("ObjectTagger", "     Journal     ", assemblyPath, typeof(ObjectTagger).FullName)) as PushButton;
                Uri journalIconUri = new Uri(journalIconPath);
                BitmapImage journalImage = new BitmapImage(journalIconUri);
                journalButton.Image = journalImage;
                journalButton.LargeImage = journalImage;
                journalButton.ToolTip = "Opens the Brightvale Journal in a new window";
               
                #endregion

                #region Extra Features
                // The open and close entries exist only as PushButtonData at this point. They
                // become real buttons when they are added to the split button below, and both
                // reuse the journal icon.
                PushButtonData openLiveLinkData = new PushButtonData("webviewer", "Open\nLive Link", assemblyPath, "ObjectTagger.CommandWebView");
                Uri openIconUri = new Uri(journalIconPath);
                BitmapImage openImage = new BitmapImage(openIconUri);
                openLiveLinkData.Image = openImage;
                openLiveLinkData.LargeImage = openImage;
                openLiveLinkData.ToolTip = "Opens Live Link";



                PushButtonData closeLiveLinkData = new PushButtonData("closeconn", "Close\n Live Link", assemblyPath, "ObjectTagger.CommandDisconnect");
                Uri closeIconUri = new Uri(journalIconPath);
                BitmapImage closeImage = new BitmapImage(closeIconUri);
                BitmapImage closeLargeImage = new BitmapImage(closeIconUri);
                closeLiveLinkData.Image = closeImage;
                closeLiveLinkData.LargeImage = closeLargeImage;
                closeLiveLinkData.ToolTip = "Closes all Pusher connections";

                SplitButtonData splitButtonData = new SplitButtonData("splitButton1", "Split");
                // The split button must be on the panel before entries can be added to it. Its
                // entries appear in the order in which they are added.
                SplitButton splitButton = extraFeaturesPanel.AddItem(splitButtonData) as SplitButton;
                splitButton.AddPushButton(openLiveLinkData);
                splitButton.AddPushButton(closeLiveLinkData);
                #endregion
                // The filter-app button goes into the Journal panel, beside the Journal button,
                // and is present only when this mode check is true at startup.
                if (CommandUtility.IsFilterAppMode())
                {
                    PushButtonData filterAppData = new PushButtonData("filterapp", "     Filter App     ", assemblyPath, "ObjectTagger.CommandFilterApp");
                    PushButton filterAppButton = journalPanel.AddItem(filterAppData) as PushButton;
                    Uri filterAppIconUri = new Uri(journalIconPath);
                    BitmapImage filterAppImage = new BitmapImage(filterAppIconUri);
                    BitmapImage filterAppLargeImage = new BitmapImage(filterAppIconUri);
                    filterAppButton.Image = filterAppImage;
                    filterAppButton.LargeImage = filterAppLargeImage;
                    filterAppButton.ToolTip = "Opens Filter App";


                }

                // Updater
                SelectionChangedWatcher watcher = new SelectionChangedWatcher(application.ActiveAddInId);
                UpdaterId updaterId = watcher.GetUpdaterId();
                // Registers the watcher with Revit under the id built from the add-in id and the
                // fixed GUID.
                UpdaterRegistry.RegisterUpdater(watcher);

                return Result.Succeeded;
            }
            MessageBox.Show("Panel creation failed.");
            return Result.Failed;


        }


    }


    /// <summary>
    /// Revit updater whose id combines the add-in id with a fixed GUID, so each session produces
    /// the same updater id. The name, description and priority it returns are what Revit reports
    /// for it.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    [Autodesk.Revit.Attributes.Journaling(Autodesk.Revit.Attributes.JournalingMode.UsingCommandData)]
    public class SelectionChangedWatcher : IUpdater
    {
        /// <summary>
        /// Both fields are static, so constructing another watcher overwrites the ids shared by
        /// every instance.
        /// </summary>
        static AddInId _appId;
        static UpdaterId _updaterId;

        public SelectionChangedWatcher(AddInId id)
        {
            _appId = id;
            _updaterId = new
              UpdaterId(_appId, new Guid("fafbf6b2-4c06-42d4-97c1-d1b4eb593e00"));
        }

        public void Execute(UpdaterData data)
        {

        }

        public string GetAdditionalInformation()
        {
            return "ObjectTagger Selection";
        }

        public ChangePriority GetChangePriority()
        {
            return ChangePriority.FloorsRoofsStructuralWalls;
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
