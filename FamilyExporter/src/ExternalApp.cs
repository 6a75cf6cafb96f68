/*
 * Registers the Revit add-in. At startup it caches the controlled application and subscribes to
 * the view-activated, document-opened and document-created events. It also registers a failures
 * processor in suppress-failures mode and builds a ribbon tab with an account panel, a features
 * panel and an extra-features panel. A static flag stops the ribbon from being built twice in one
 * process. Every button points at a command class in this assembly through the static assembly
 * path, so that path must be set before any button is created. All three events funnel into
 * updateUI, which reloads per-document settings, moves the account panel to position 1 and syncs
 * the project name and the login/logout buttons.
 */
using System;
using System.Diagnostics;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RestClient;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using CALVIRA;
using Autodesk.Revit.DB.Events;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using Toolkit;
using Autodesk.Revit.UI.Events;
using System.Windows.Interop;
using Autodesk.Windows;
using System.IO.Compression;
using FamilyExporter.Command;
using Autodesk.Revit.ApplicationServices;
using System.Drawing;
using FamilyExporter.Properties;
using RibbonPanel = Autodesk.Revit.UI.RibbonPanel;
using RibbonItem = Autodesk.Revit.UI.RibbonItem;

namespace FamilyExporter
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.UsingCommandData)]
    public class ExternalApp : IExternalApplication
    {
#pragma warning disable IDE1006 // Naming Styles
        /// <summary>
        /// The full path of the assembly file, not a directory. Every PushButtonData uses it as the
        /// assembly path, and the icon paths take its directory part.
        /// </summary>
        public static string s_assemblyPath = string.Empty;
        /// <summary>
        /// Holds the application passed to the most recent OnStartup call, and is handed to
        /// AddRibbonButtons from there.
        /// </summary>
        public static UIControlledApplication _cachedUiCtrApp;
        /// <summary>
        /// Becomes true only when AddRibbonButtons returns true, so a failed build is tried again
        /// on a later OnStartup in the same process while a successful one is never repeated.
        /// </summary>
        private static bool _bRibbonButtonsCreated = false;
#pragma warning restore IDE1006 // Naming Styles
        private object lockObj = new object();

        public Autodesk.Revit.UI.Result OnStartup(UIControlledApplication application)
        {
            _cachedUiCtrApp = application;

            ControlledApplication controlApplication = application.ControlledApplication;
            // The handlers are attached before the ribbon is built, so they stay subscribed even
            // if button creation fails and OnStartup returns Failed.
            application.ViewActivated += new EventHandler<ViewActivatedEventArgs>(application_viewActivated);
            controlApplication.DocumentOpened += new EventHandler<Autodesk.Revit.DB.Events.DocumentOpenedEventArgs>(application_DocumentOpened);
            controlApplication.DocumentCreated += new EventHandler<DocumentCreatedEventArgs>(application_DocumentCreated);

            // The processor is registered on the Application type rather than per document, and
            // only when CommandUtility reports suppress-failures mode.
            if (CommandUtility.IsSuppressFailuresMode())
            {
                Autodesk.Revit.ApplicationServices.Application.RegisterFailuresProcessor(new FailUI());
            }

            try
            {
                string addInAssemblyLocation = Assembly.GetExecutingAssembly().Location;

                // This must be assigned before AddRibbonButtons runs, because every PushButtonData
                // and every icon file path reads it.
                s_assemblyPath = typeof(CommandExport).Assembly.Location;

                if (!_bRibbonButtonsCreated)
                    _bRibbonButtonsCreated = AddRibbonButtons(_cachedUiCtrApp);

                return Autodesk.Revit.UI.Result.Succeeded;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                // Any exception here is written only to the debug output, and Revit is told the
                // add-in failed to start.
                return Autodesk.Revit.UI.Result.Failed;
            }
        }

        /// <summary>
        /// Builds the account panel first, then the features panel, then the extra-features panel,
        /// which fixes their initial order on the tab. Returns false when the features panel is
        /// missing or any exception occurs; in that case two task dialogs are shown and items
        /// already added stay on the ribbon.
        /// </summary>
        private bool AddRibbonButtons(UIControlledApplication uiApplication)
        {
            try
            {
                // CreateRibbonTab throws when a tab with that name already exists, so the
                // exception is swallowed and the existing tab is reused.
                try
                {
                    uiApplication.CreateRibbonTab("GLASSHOUSE");
                }
                catch (Exception)
                { }

                CreateAccountPanel(uiApplication);

                List<RibbonPanel> ribbonPanels = uiApplication.GetRibbonPanels("GLASSHOUSE");

                RibbonPanel featuresPanel = null;
                // Names are compared case-insensitively, and if several panels match, the last one
                // wins.
                foreach (RibbonPanel curPanel in ribbonPanels)
                    if (string.Compare(curPanel.Name, "Glasshouse Features", true) == 0)
                    {
                        featuresPanel = curPanel;
                    }

                // The existing panel is looked up first so that a second pass does not try to
                // create a panel whose name is already taken on the tab.
                if (featuresPanel == null)
                    featuresPanel = uiApplication.CreateRibbonPanel("GLASSHOUSE", "Glasshouse Features");

                if (featuresPanel == null)
                {
                    System.Windows.Forms.MessageBox.Show("Panel creation failed.");
                    return false;
                }

                featuresPanel.Enabled = true;
                featuresPanel.Visible = true;

                // ######-1-####### Export
                PushButtonData exportButtonData = new PushButtonData("advanceSync","Export\n Data to Cloud ",s_assemblyPath, "FamilyExporter.Command.CommandSynchronize");

                // The small and large images both come from the same embedded icon resource.
                exportButtonData.Image = ConvertToImageSource(Resources.File_Export);
                exportButtonData.LargeImage = ConvertToImageSource(Resources.File_Export);
                exportButtonData.ToolTip = "Exports data from Revit to Glasshouse with the option of making special settings";
                featuresPanel.AddItem(exportButtonData);

                // ######-2-###### Import
                // Create a custom button in the panel
                PushButton importButton = featuresPanel.AddItem(new PushButtonData("importDataMap", "Import\n Data from Cloud", s_assemblyPath, "FamilyExporter.Command.CommandSynchronize_ObjectLinksImportMapData")) as PushButton;
                // Both URIs are built from the assembly's directory and point at the same file
                // next to it, so the small and large images are identical.
                Uri importImageUri = new Uri(Path.GetDirectoryName(s_assemblyPath) + Path.DirectorySeparatorChar + "params_import.png");
                Uri importImageUriBig = new Uri(Path.GetDirectoryName(s_assemblyPath) + Path.DirectorySeparatorChar + "params_import.png");
                BitmapImage importImage = new BitmapImage(importImageUri);
                BitmapImage importImageBig = new BitmapImage(importImageUriBig);
                importButton.Image = importImage;
                importButton.LargeImage = importImageBig;
                importButton.ToolTip = "Quick Imports data from Glasshouse then push data to Revit objects";

                // ######-3-###### Website
                PushButton websiteButton = featuresPanel.AddItem(new PushButtonData("website", "Open Glasshouse\n App", s_assemblyPath, "FamilyExporter.Command.CommandWebAppsite")) as PushButton;
                Uri websiteImageUri = new Uri(Path.GetDirectoryName(s_assemblyPath) + Path.DirectorySeparatorChar + "open_web_app.ico");
                BitmapImage websiteImage = new BitmapImage(websiteImageUri);
                websiteButton.Image = websiteImage;
                websiteButton.LargeImage = websiteImage;
                websiteButton.ToolTip = "Opens your current project on projectportal.example website in your preferred Browser";

                // Built last, so the extra-features panel follows the features panel on the tab.
                CreateLoadSharedParamButton(uiApplication);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                TaskDialog.Show("File_Export", ex.Message);
                TaskDialog.Show("File_Export", "Create Ribbon Failed");
                return false;
            }
            return true; ;
        }

        public static ImageSource ConvertToImageSource(Icon icon)
        {
            // The icon is written into a memory stream that the converter reads from its start. The
            // stream is not disposed here.
            MemoryStream stream = new MemoryStream();
            icon.Save(stream);
            stream.Position = 0;
            ImageSourceConverter converter = new ImageSourceConverter();
            return (ImageSource)converter.ConvertFrom(stream);
        }

        /// <summary>
        /// Wraps the GDI bitmap handle as a WPF BitmapSource; Int32Rect.Empty selects the whole
        /// bitmap and the empty size options keep its original size.
        /// </summary>
        public static ImageSource ConvertToImageSource(Bitmap bitmap)
        {
            return Imaging.CreateBitmapSourceFromHBitmap(
                          bitmap.GetHbitmap(),
                          IntPtr.Zero,
                          Int32Rect.Empty,
                          BitmapSizeOptions.FromEmptyOptions());
        }

        private void ProcessText(object sender, TextBoxEnterPressedEventArgs args)
        {
            Autodesk.Revit.UI.TextBox targetTextBox = sender as Autodesk.Revit.UI.TextBox;
            string enteredText = targetTextBox.Value as string;
        }

        /// <summary>
        /// Creates the account panel and its controls only when no panel with that title exists
        /// yet, so the text box and stacked buttons are never added twice. A panel that already
        /// exists is left untouched.
        /// </summary>
        private bool CreateAccountPanel(UIControlledApplication uiApplication)
        {
            bool bRes = true;

            RibbonPanel findLoginPanel = null;
            List<RibbonPanel> ribbonPanels = uiApplication.GetRibbonPanels("GLASSHOUSE");
            foreach (RibbonPanel curPanel in ribbonPanels)
                if (string.Compare(curPanel.Name, ControlFinder.s_account, true) == 0)
                {
                    findLoginPanel = curPanel;
                }

            if (findLoginPanel == null)
            {
                findLoginPanel = uiApplication.CreateRibbonPanel("GLASSHOUSE", ControlFinder.s_account);

                AddStackedButtons(findLoginPanel);

                findLoginPanel.Enabled = true;
                findLoginPanel.Visible = true;
            }

            if (findLoginPanel == null)
            {
                System.Windows.Forms.MessageBox.Show(ControlFinder.s_account + " panel creation failed.");
                bRes = false;
            }

            return bRes;
        }

        /// <summary>
        /// Unlike the account panel, this adds the load button whether the panel was found or newly
        /// created.
        /// </summary>
        private bool CreateLoadSharedParamButton(UIControlledApplication application)
        {
            bool bRes = true;
            List<RibbonPanel> ribbonPanels = application.GetRibbonPanels("GLASSHOUSE");
            RibbonPanel findPanel = null;
            foreach (RibbonPanel curPanel in ribbonPanels)
                if (string.Compare(curPanel.Name, "Extra Features", true) == 0)
                {
                    findPanel = curPanel;
                }

            if (findPanel == null)
                findPanel = application.CreateRibbonPanel("GLASSHOUSE", "Extra Features");

            if (findPanel == null)
            {
                System.Windows.Forms.MessageBox.Show("Shared parameter file - Panel creation failed.");
                return false;
            }

            AddLoadSharedParamButton(findPanel);

            return bRes;
        }

        /// <summary>
        /// Adds a project-name text box followed by two two-button stacks. Login and logout share
        /// one stack so that exactly one of them is visible and enabled at a time.
        /// </summary>
        private void AddStackedButtons(RibbonPanel panel)
        {
            bool bLoggedIn = GHSettings.Instance.rememberLogin;
            string sLoginName = "Login";
            string sLogoutName = "Logout";
            string sUnlinkName = "Unlink";
            TextBoxData textBoxData = new TextBoxData("Text Box");
            textBoxData.Name = "ProjectName";
            textBoxData.ToolTip = "Current project";
            textBoxData.LongDescription = "This is text that will appear next to the imagewhen the user hovers the mouse over the control";
            var textBox = panel.AddItem(textBoxData) as Autodesk.Revit.UI.TextBox;
            // Shows the current document's project number and name, or an empty string when no
            // document setting is loaded.
            textBox.Value = GHSettings.Instance.CurrentDocSetting != null ? GHSettings.Instance.CurrentDocSetting.ProjectInfo.NumberName : "";
            // Disabled so that it acts as a read-only label rather than an input.
            textBox.Enabled = false;

            PushButtonData loginButton = new PushButtonData(sLoginName, ControlFinder.s_loginStr, s_assemblyPath, "FamilyExporter.Command.LoginCommand");
            PushButtonData logoutButton = new PushButtonData(sLogoutName, ControlFinder.s_logoutStr, s_assemblyPath, "FamilyExporter.Command.LogoutCommand");

            // AvailabilityClassName names the class Revit asks whether the button is enabled, so
            // these command classes also serve as availability checks.
            loginButton.AvailabilityClassName = "FamilyExporter.Command.LoginCommand";
            logoutButton.AvailabilityClassName = "FamilyExporter.Command.LogoutCommand";

            PushButtonData unlinkButton = new PushButtonData(sUnlinkName, ControlFinder.s_unlinkStr, s_assemblyPath, "FamilyExporter.Command.UnlinkCommand");
            unlinkButton.AvailabilityClassName = "FamilyExporter.Command.UnlinkCommand";

            PushButtonData selectProjButton = new PushButtonData("Change Project", ControlFinder.s_changeProjStr, s_assemblyPath, "FamilyExporter.Command.ChangeProjectCommand");

            // AddStackedItems returns the items in the order they were passed, so index 0 is login
            // and index 1 is logout.
            IList<RibbonItem> loginLogoutStack = panel.AddStackedItems(loginButton, logoutButton);
            panel.AddStackedItems(selectProjButton, unlinkButton);

            // With a remembered login, login is hidden and disabled and logout is shown and
            // enabled; otherwise the reverse. For example, rememberLogin true leaves only stack[1]
            // visible.
            if (bLoggedIn)
            {
                loginLogoutStack[0].Visible = false;
                loginLogoutStack[0].Enabled = false;
                loginLogoutStack[1].Visible = true;
                loginLogoutStack[1].Enabled = true;
            }
            else
            {
                loginLogoutStack[0].Visible = true;
                loginLogoutStack[0].Enabled = true;
                loginLogoutStack[1].Visible = false;
                loginLogoutStack[1].Enabled = false;
            }
        }

        private void AddLoadSharedParamButton(RibbonPanel panel)
        {
            PushButtonData buttonData = new PushButtonData("loadSharedParams", "Load Shared\n Parameter File", s_assemblyPath, "FamilyExporter.Command.LoadSharedParamsCommand");
            buttonData.Image = ConvertToImageSource(Resources.SharedParameter_Icon);
            buttonData.LargeImage = ConvertToImageSource(Resources.SharedParameter_Icon);
            PushButton pushButton = panel.AddItem(buttonData) as PushButton;
            pushButton.ToolTip = "Load project shared parameter file";
        }

        /// <summary>
        /// Returns Succeeded without detaching the event handlers or changing the ribbon.
        /// </summary>
        public Autodesk.Revit.UI.Result OnShutdown(UIControlledApplication application)
        {
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        public void application_DocumentOpened(object sender, Autodesk.Revit.DB.Events.DocumentOpenedEventArgs args)
        {
            updateUI(args.Document);
        }

        /// <summary>
        /// Settings are first loaded with no document and the cached settings form is cleared;
        /// updateUI then loads the settings again for the new document.
        /// </summary>
        public void application_DocumentCreated(object sender, Autodesk.Revit.DB.Events.DocumentCreatedEventArgs args)
        {
            GHSettings.LoadSettings(null, null, LoadingType.ByDocument);
            GHSettings.gsSettingForm = null;
            updateUI(args.Document);
        }

        /// <summary>
        /// Called by all three subscribed events. The document's settings must be loaded first,
        /// because the project name and the login state are read from GHSettings.Instance
        /// afterwards.
        /// </summary>
        private void updateUI(Autodesk.Revit.DB.Document doc)
        {
            GHSettings.LoadSettings(null, doc, LoadingType.ByDocument);
            SetAccountPanelOrder(1);
            ControlFinder.UpdateProjectName(null);
            // Login state only ever turns on here: it is true if either the form flag or the
            // remembered setting is true, and both are then set to that value. For example,
            // S_LoggedIn false and rememberLogin true make both true, and ToggleLogInOut receives
            // false.
            bool bLoggedIn = SettingForm.S_LoggedIn || GHSettings.Instance.rememberLogin;
            SettingForm.S_LoggedIn = GHSettings.Instance.rememberLogin = bLoggedIn;
            ControlFinder.ToggleLogInOut(!bLoggedIn);
        }

        public void application_viewActivated(object sender, Autodesk.Revit.UI.Events.ViewActivatedEventArgs args)
        {
            updateUI(args.Document);
        }

        /// <summary>
        /// Works through the Autodesk.Windows ribbon, which exposes a tab's panel collection and
        /// its Move method. Nothing happens when the tab or the account panel is absent.
        /// </summary>
        private void SetAccountPanelOrder(int nOrder)
        {
            string adTabName = "GLASSHOUSE";

            RibbonTabCollection tabs = Autodesk.Windows.ComponentManager.Ribbon.Tabs;

            foreach (RibbonTab tab in tabs)
            {
                if (tab.Name != adTabName) continue;

                int i = -1;

                foreach (Autodesk.Windows.RibbonPanel panel in tab.Panels)
                {
                    // i tracks the current panel's index. For example, an account panel found at
                    // index 2 with nOrder 1 is moved to index 1.
                    ++i;
                    if (panel.Source.Title != ControlFinder.s_account) continue;

                    tab.Panels.Move(i, nOrder);

                    // Returning right after Move stops enumeration of the panel collection that
                    // was just modified.
                    return;
                }
            }
        }
    }
}
