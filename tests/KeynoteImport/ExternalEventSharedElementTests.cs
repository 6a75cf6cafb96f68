using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CALVIRA;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using ObjectTagger;
using RevitHost;
using TagObjectsDialog;

namespace Tests.KeynoteImport
{
    /// <summary>The keynote dialog's requests, put in ApplicationSharedInfo as the dialog puts them and carried
    /// out by ExternalEventSharedElement through the event that the add-in's start-up creates.</summary>
    [TestClass]
    public class ExternalEventSharedElementTests
    {
        static readonly string Dir = Path.Combine(Path.GetTempPath(), "KeynoteImportTests");
        static readonly string Library = Path.Combine(Dir, "library");

        static string Family(string name, string type, string version, string more = "") =>
            "{'Elements':[{'$type':'Family','Id':1,'Name':'" + name + "'},{'$type':'FamilySymbol','Id':2,'Name':'" + type +
            "','FamilyId':1,'Category':'Furniture','Parameters':[{'Name':'FamilyVersion','Storage':'String','Value':'" + version + "'}]}" + more + "]}";

        /// <summary>A model with Desk 1200 of version 1 placed (journal GUID G-1); a library of Desk 1200 of
        /// version 2 and Lamp 60W; the settings' library list: an empty folder, then the library.</summary>
        static Document Open(out Host host)
        {
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
            Directory.CreateDirectory(Library);
            File.WriteAllText(Path.Combine(Library, "Desk.rfa"), Family("Desk", "1200", "2"));
            File.WriteAllText(Path.Combine(Library, "Lamp.rfa"), Family("Lamp", "60W", "1"));
            File.WriteAllText(Path.Combine(Dir, "model.rvt"), Family("Desk", "1200", "1",
                ",{'$type':'FamilyInstance','Id':3,'Name':'1200','TypeId':2,'Parameters':[{'Name':'GlassHouseJournalGUID','Storage':'String','Value':'G-1'}]}"));
            GHSettings.Instance = new GHSettings { FamilyDirList = { Directory.CreateDirectory(Path.Combine(Dir, "empty")).FullName, Library }, CurrentDocSetting = new DocumentSettings() };
            ApplicationSharedInfo.s_exEvent = ExternalEvent.Create(new ExternalEventSharedElement());
            host = new Host();
            return host.Open(Path.Combine(Dir, "model.rvt"));
        }

        /// <summary>Raises the event as the dialog does and runs it, closing the message boxes that tell the outcome.</summary>
        static void Request(Host host, ActionType action)
        {
            ApplicationSharedInfo.actiontype = action;
            ApplicationSharedInfo.s_exEvent.Raise();
            using (var timer = new Timer { Interval = 50, Enabled = true })
            {
                timer.Tick += (sender, e) => { foreach (Form box in Application.OpenForms.Cast<Form>().ToList()) box.Close(); };
                host.RunEvents();
            }
        }

        [TestMethod, Timeout(60000)]
        public void LoadFamilyLoadsTheRowsTypeFromTheLibraryFolderThatHasItAndPlacesIt()
        {
            Document model = Open(out Host host);
            ApplicationSharedInfo.familyName = "lamp";
            ApplicationSharedInfo.familyType = "60w";
            Request(host, ActionType.LoadFamily);
            FamilyInstance lamp = new FilteredElementCollector(model).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Single(i => i.Symbol.Family.Name == "Lamp");
            Assert.AreEqual("60W", lamp.Symbol.Name);
            Assert.AreEqual(ActionType.GetParameterValue, ApplicationSharedInfo.actiontype);
        }

        [TestMethod, Timeout(60000)]
        public void CheckFamilyVersionKeepsTheLatestComparisonOfARowWhoseProjectCopyIsOlder()
        {
            Open(out Host host);
            GHSettings.Instance.FamilyDirList.Insert(0, Path.Combine(Dir, "library.rvt"));
            ApplicationSharedInfo.familyName = "Desk";
            ApplicationSharedInfo.familyType = "1200";
            ApplicationSharedInfo.rowIndex = 4;
            Request(host, ActionType.CheckFamilyVersion);
            StringAssert.Contains((string)ApplicationSharedInfo.IndexVersionInfo[4], "In Project: 1\nIn Library: 2");
            File.WriteAllText(Path.Combine(Library, "Desk.rfa"), Family("Desk", "1200", "3"));
            Request(host, ActionType.CheckFamilyVersion);
            StringAssert.Contains((string)ApplicationSharedInfo.IndexVersionInfo[4], "In Library: 3");
        }

        [TestMethod, Timeout(60000)]
        public void CheckFamilyVersionPassesOverALibraryCopyWithoutTheVersionAndComparesVersionsAsNumbers()
        {
            Document model = Open(out Host host);
            // A folder before the library whose Desk has no version parameter.
            string old = Directory.CreateDirectory(Path.Combine(Dir, "old")).FullName;
            File.WriteAllText(Path.Combine(old, "Desk.rfa"), "{'Elements':[{'$type':'Family','Id':1,'Name':'Desk'},{'$type':'FamilySymbol','Id':2,'Name':'1200','FamilyId':1,'Category':'Furniture'}]}");
            GHSettings.Instance.FamilyDirList.Insert(0, old);
            ApplicationSharedInfo.familyName = "Desk";
            ApplicationSharedInfo.familyType = "1200";
            ApplicationSharedInfo.rowIndex = 6;
            Request(host, ActionType.CheckFamilyVersion);
            StringAssert.Contains((string)ApplicationSharedInfo.IndexVersionInfo[6], "In Project: 1\nIn Library: 2");
            // Version 10 in the project is newer than 9 in the library.
            using (var transaction = new Transaction(model, "version"))
            {
                transaction.Start();
                model.GetElement(new ElementId(2)).LookupParameter("FamilyVersion").Set("10");
                transaction.Commit();
            }
            File.WriteAllText(Path.Combine(Library, "Desk.rfa"), Family("Desk", "1200", "9"));
            ApplicationSharedInfo.rowIndex = 7;
            Request(host, ActionType.CheckFamilyVersion);
            Assert.IsFalse(ApplicationSharedInfo.IndexVersionInfo.ContainsKey(7));
        }

        [TestMethod, Timeout(60000)]
        public void TheSelectedElementsJournalGuidIsReadForTheDialogToHighlight()
        {
            Open(out Host host);
            host.Selection = new[] { new ElementId(3) };
            Request(host, ActionType.ActiveDialog);
            Assert.AreEqual("G-1", ApplicationSharedInfo.parameterValue);
            Assert.AreEqual(ActionType.HighlightEntry, ApplicationSharedInfo.actiontype);
        }
    }
}
