/*
 * Builds the add-in's ribbon when Revit starts. OnStartup records where the help and exporter
 * assemblies live, then AddRibbonButtons finds or creates a shared tab with Settings and Help
 * panels and adds one button to each. Each button names an assembly path and a command class that
 * Revit runs on click. Every button image is loaded from the exporter assembly's folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using FamilyExporter.Command;
using Help.Command;
using Image = System.Drawing.Image;
using MessageBox = System.Windows.Forms.MessageBox;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace Help
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.UsingCommandData)]
    public class ExternalApp : IExternalApplication
    {
        /// <summary>
        /// Full path of the assembly holding CommandHelp; it stays empty until OnStartup runs, and
        /// the Help button's assembly path depends on it.
        /// </summary>
        public static string s_assemblyPath = string.Empty;
        /// <summary>
        /// Full path of the assembly holding CommandExport; the Settings button and all button
        /// images are resolved against it.
        /// </summary>
        public static string s_exporterAssemblyPath = string.Empty;
        public Result OnStartup(UIControlledApplication application)
        {
            try
            {
                s_assemblyPath = typeof(CommandHelp).Assembly.Location;
                s_exporterAssemblyPath = typeof(CommandExport).Assembly.Location;
                // A false result means a panel could not be obtained, and Revit is then told that
                // startup failed.
                if (!AddRibbonButtons(application))
                    return Result.Failed;

                return Result.Succeeded;
            }
            catch (Exception exc)
            {
                // A startup exception is only written to debug output before failure is reported.
                Debug.WriteLine(exc.Message);
                return Result.Failed;
            }
        }

        private bool AddRibbonButtons(UIControlledApplication uiApplication)
        {
            try
            {
                try
                {
                    // An exception here, such as when the tab already exists, is swallowed so that
                    // the existing tab is reused.
                    uiApplication.CreateRibbonTab("GLASSHOUSE");
                }
                catch
                {
                }
                List<RibbonPanel> panels = uiApplication.GetRibbonPanels("GLASSHOUSE");
                RibbonPanel panelHelp = null;
                RibbonPanel panelSetting = null;
                // Panels already on the tab are matched by name, ignoring case, and reused rather
                // than duplicated.
                foreach (var panel in panels)
                {
                    if (string.Compare(panel.Name, "Help", true) == 0)
                        panelHelp = panel;

                    if (string.Compare(panel.Name, "Settings", true) == 0)
                        panelSetting = panel;
                }
                if (panelSetting == null)
                {
                    panelSetting = uiApplication.CreateRibbonPanel("GLASSHOUSE", "Settings");
                }
                if (panelHelp == null)
                {
                    panelHelp = uiApplication.CreateRibbonPanel("GLASSHOUSE", "Help");
                }
                // Only this check returns false; a later exception is shown in a dialog, and the
                // method still returns true.
                if (panelHelp == null || panelSetting == null)
                {
                    MessageBox.Show("Panel creation failed.");
                    return false;
                }
                panelSetting.Enabled = true;
                panelSetting.Visible = true;
                // settings button
                PushButton btnSetting = panelSetting.AddItem(new PushButtonData("ParametersSetting",
                    "     Settings    ",
                    s_exporterAssemblyPath,
                    "FamilyExporter.Command.CommandSetting")) as PushButton;

                // The icon file must sit beside the exporter assembly; the same image serves as
                // both the small and the large image.
                Uri uriimagesmall = new Uri(Path.GetDirectoryName(s_exporterAssemblyPath) +
                    Path.DirectorySeparatorChar + "params_setting.png");
                btnSetting.Image = new BitmapImage(uriimagesmall);
                btnSetting.LargeImage = new BitmapImage(uriimagesmall);
                btnSetting.Enabled = true;
                btnSetting.Visible = true;
                btnSetting.ToolTip =
                    "Opens the setting dialogue, for allowing you to setup which Glasshouse " +
                    "project the current revit model should be linked to, setup which categories " +
                    "and properties to export etc.";
                panelHelp.Enabled = true;
                panelHelp.Visible = true;

                // Revit loads the named class from this assembly path when the button is clicked,
                // so the full type name must match CommandHelp.
                PushButtonData pbdHelp = new PushButtonData(
                    "Help",
                    "Help Site",
                    s_assemblyPath,
                    "Help.Command.CommandHelp");
                // The Help images also come from the exporter assembly's folder, not from this
                // assembly's own folder.
                pbdHelp.Image = new BitmapImage(
                    new Uri(Path.GetDirectoryName(s_exporterAssemblyPath) +
                    Path.DirectorySeparatorChar + "help_bulp.ico"));
                pbdHelp.LargeImage = new BitmapImage(
                    new Uri(Path.GetDirectoryName(s_exporterAssemblyPath) +
                    Path.DirectorySeparatorChar + "help_bulp.ico"));
                pbdHelp.ToolTip = "Opens the Glasshouse help page for Revit users in your preferred Browser";
                panelHelp.AddItem(pbdHelp);
            }
            catch (Exception exc)
            {
                Debug.WriteLine(exc.Message);
                TaskDialog.Show("File_Export", "Create Ribbon Failed");
            }
            return true;
        }

        public static System.Windows.Media.ImageSource ConvertToImageSource(Icon icon)
        {
            var stream = new MemoryStream();
            icon.Save(stream);
            // Saving leaves the stream at its end; rewinding lets the converter read the icon from
            // the first byte.
            stream.Position = 0;
            var converter = new System.Windows.Media.ImageSourceConverter();
            var imageSource = (System.Windows.Media.ImageSource)converter.ConvertFrom(stream);
            return imageSource;
        }
        public static System.Windows.Media.ImageSource ConvertToImageSource(Bitmap bitmap)
        {
            // Wraps the bitmap's GDI handle in a WPF source that covers the whole image, since the
            // rectangle is empty, with default size options.
            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                bitmap.GetHbitmap(),
                IntPtr.Zero,
                System.Windows.Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }
    }
}
