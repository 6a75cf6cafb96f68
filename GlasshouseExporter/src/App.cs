/*
 * Registers a Revit add-in that, on startup, adds a ribbon tab with an Export panel holding one
 * button wired to ExportCmd. The button's icons come from images embedded in this assembly. Revit
 * finds the command from this assembly's file path and the command class's full name, and loads it
 * when the button is clicked.
 */
#region Namespaces
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Media.Imaging;
#endregion

namespace GlasshouseExporter
{
    public class App : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication application)
        {
            AddRibbonMenu(application);
            return Result.Succeeded;
        }
        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }
        /// <summary>
        /// The panel is placed under the tab by passing the same tab name string again, so both
        /// strings must match exactly.
        /// </summary>
        private static void AddRibbonMenu(UIControlledApplication app)
        {
            app.CreateRibbonTab("Glasshouse Exporter");

            List<RibbonPanel> panelList = new List<RibbonPanel>();
            panelList.Add(app.CreateRibbonPanel("Glasshouse Exporter", "Export"));

            // BEGIN button section
            CreatePushButton(
                panelList.Last(), "Export", typeof(Cmds.ExportCmd),
                "GlasshouseExporter.Resources.export-16.png",
                "GlasshouseExporter.Resources.export-32.png");
            // END button section
        }

        private static PushButton CreatePushButton(
            RibbonPanel ribbonPanel, string buttonName,
            System.Type classType, string image, string largeImage)
        {
            // Revit resolves the clicked command by loading the assembly at this path and
            // instantiating the class by its full name; buttonName serves as both the internal
            // name and the visible text.
            PushButtonData pbData = new PushButtonData
                (buttonName, buttonName, Globals.ExecutingAssemblyPath, classType.FullName);
            Autodesk.Revit.UI.PushButton pb = ribbonPanel.AddItem(pbData) as PushButton;
            pb.Image = GetEmbeddedImage(image);
            pb.LargeImage = GetEmbeddedImage(largeImage);
            return pb;
        }

        private static BitmapSource GetEmbeddedImage(string name)
        {
            // Any failure, including a resource name with no embedded image, is caught and yields
            // null for that image.
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                System.IO.Stream stream = assembly.GetManifestResourceStream(name);
                return BitmapFrame.Create(stream);
            }
            catch { return null; }
        }
    }
}
