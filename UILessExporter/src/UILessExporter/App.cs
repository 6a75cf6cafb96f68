/*
 * Registers a ribbon button at Revit startup that runs UILessExport. The button goes into an Extra
 * Features panel on the add-in's tab, and the tab and panel are reused when they already exist.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;
using System.Reflection;

#endregion // Name

namespace UILessExporter
{
    class App : IExternalApplication
    {         
        void CreateRibbonPanel(UIControlledApplication application)
        {
            Assembly thisAssembly = Assembly.GetExecutingAssembly();
            string thisAssemblyPath = thisAssembly.Location;

            // create the Ribbon tab, panel and buttons
            try
            {
                // CreateRibbonTab throws when the tab already exists, and the exception is ignored
                // so that an existing tab is reused.
                application.CreateRibbonTab("GLASSHOUSE");
            }
            catch (Exception)
            {
            }

            List<RibbonPanel> panels = application.GetRibbonPanels("GLASSHOUSE");
            RibbonPanel ribbonPanel = null;
            // The panel name is compared without regard to case, and if several panels match, the
            // last one found is used.
            foreach (RibbonPanel panel in panels)
            {
                if (string.Compare(panel.Name, "Extra Features", true) == 0)
                {
                    ribbonPanel = panel;
                }
            }

            //TabName, Panel name
            if (ribbonPanel == null)
                ribbonPanel = application.CreateRibbonPanel("GLASSHOUSE", "Extra Features");
            if (ribbonPanel == null)
            {
                System.Windows.Forms.MessageBox.Show("UILessExporter Panel creation failed.");
                return;
            }

            // The class name string must match UILessExport's full name, and the button loads it
            // from this assembly's location.
            PushButtonData exportButton = new PushButtonData(
                "ExportXML_Command",
                "Export\n XML",
                thisAssemblyPath,
                "UILessExporter.UILessExport");
            // Points availability at UILessExport, so Revit calls its IsCommandAvailable, which
            // enables the button with no document open.
            exportButton.AvailabilityClassName = typeof(UILessExport).FullName;
            exportButton.ToolTip = "Export and Upload XML";
            ribbonPanel.AddItem(exportButton);
        }

        public Result OnStartup(UIControlledApplication a)
        {            
            // create ribbon panels             
            CreateRibbonPanel(a);
            
            return Result.Succeeded;
        }
        public Result OnShutdown(UIControlledApplication a)
        {
            return Result.Succeeded;
        }
    }
}
