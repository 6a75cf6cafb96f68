/*
 * Revit external event handler that saves the current GHSettings to its XML file. It then pushes
 * CurrentDocSetting into the active document through EntityDocSettingsUtils.Update inside a
 * transaction.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Windows.Controls;
using CALVIRA;
using GH.WPFViews;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Xml.Serialization;

namespace FamilyExporter.Views
{
    public class ExtEvtHandler4UpdateSettings : IExternalEventHandler
    {
        public void Execute(UIApplication app)
        {
            //write new value into xml file
            Toolkit.Utility.XmlFile.Write(GHSettings.settingsFilePath, GHSettings.Instance);

            // Only the document update is guarded; an exception from the XML write above leaves
            // Execute before any transaction starts.
            try
            {
                using (Transaction trans = new Transaction(app.ActiveUIDocument.Document, "DocSettings Refresh"))
                {
                    trans.Start();
                    EntityDocSettingsUtils.Update(app.ActiveUIDocument.Document, GHSettings.Instance.CurrentDocSetting, false);
                    trans.Commit();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Returns the fixed name by which Revit identifies this handler.
        /// </summary>
        public string GetName()
        {
            return "ExtEvtHandler4UpdateSettings";
        }
    }
}
