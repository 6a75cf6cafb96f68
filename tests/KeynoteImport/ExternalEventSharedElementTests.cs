/*
 * Tests the requests that ExternalEventSharedElement carries out and the CSV handling of the
 * KeynoteImport dialog. Open rebuilds a temp folder holding a model and a library, sets
 * GHSettings, and creates the shared external event. Request sets the action, raises the event and
 * pumps it with host.RunEvents while a timer closes message boxes. The dialog tests reach private
 * members by reflection and never show the form, and they must set the static newCsvFile before
 * calling loadCSVData.
 */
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
        /// <summary>
        /// Every file lives in one temp folder that Open and Entries delete and rebuild, so tests
        /// never see each other's files.
        /// </summary>
        static readonly string Dir = Path.Combine(Path.GetTempPath(), "KeynoteImportTests");
        static readonly string Library = Path.Combine(Dir, "library");

        /// <summary>
        /// Builds a family file: family 1 with type 2 and its FamilyVersion. more is added inside
        /// Elements and carries its own leading comma.
        /// </summary>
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
            // The model holds Desk 1200 at version 1 plus instance 3 of it, tagged G-1.
            File.WriteAllText(Path.Combine(Dir, "model.rvt"), Family("Desk", "1200", "1",
                ",{'$type':'FamilyInstance','Id':3,'Name':'1200','TypeId':2,'Parameters':[{'Name':'GlassHouseJournalGUID','Storage':'String','Value':'G-1'}]}"));
            // The empty folder comes first in the library list, so lookups must pass over a folder
            // that lacks the family.
            GHSettings.Instance = new GHSettings { FamilyDirList = { Directory.CreateDirectory(Path.Combine(Dir, "empty")).FullName, Library }, CurrentDocSetting = new DocumentSettings() };
            // Creates the shared event with a new handler before the host opens the model, and
            // Request later raises it.
            ApplicationSharedInfo.s_exEvent = ExternalEvent.Create(new ExternalEventSharedElement());
            host = new Host();
            return host.Open(Path.Combine(Dir, "model.rvt"));
        }

        /// <summary>Raises the event as the dialog does and runs it, closing the message boxes that tell the outcome.</summary>
        static void Request(Host host, ActionType action)
        {
            ApplicationSharedInfo.actiontype = action;
            ApplicationSharedInfo.s_exEvent.Raise();
            // The timer is enabled before RunEvents because the handler's message boxes are modal
            // and block until closed. Each tick closes every open form.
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
            // Lower-case names check that the lookup ignores case: the type found is still named
            // 60W.
            ApplicationSharedInfo.familyName = "lamp";
            ApplicationSharedInfo.familyType = "60w";
            Request(host, ActionType.LoadFamily);
            FamilyInstance lamp = new FilteredElementCollector(model).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Single(i => i.Symbol.Family.Name == "Lamp");
            Assert.AreEqual("60W", lamp.Symbol.Name);
            // After loading, the request leaves actiontype set to GetParameterValue.
            Assert.AreEqual(ActionType.GetParameterValue, ApplicationSharedInfo.actiontype);
        }

        [TestMethod, Timeout(60000)]
        public void CheckFamilyVersionKeepsTheLatestComparisonOfARowWhoseProjectCopyIsOlder()
        {
            Open(out Host host);
            // A path that was never created is placed first in the list and must be skipped.
            GHSettings.Instance.FamilyDirList.Insert(0, Path.Combine(Dir, "library.rvt"));
            ApplicationSharedInfo.familyName = "Desk";
            ApplicationSharedInfo.familyType = "1200";
            // The comparison text is stored in IndexVersionInfo under this row index.
            ApplicationSharedInfo.rowIndex = 4;
            Request(host, ActionType.CheckFamilyVersion);
            StringAssert.Contains((string)ApplicationSharedInfo.IndexVersionInfo[4], "In Project: 1\nIn Library: 2");
            // The library copy is rewritten at version 3, and a second check must then report 3
            // for the same row.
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
            // The Desk type here has no FamilyVersion parameter.
            File.WriteAllText(Path.Combine(old, "Desk.rfa"), "{'Elements':[{'$type':'Family','Id':1,'Name':'Desk'},{'$type':'FamilySymbol','Id':2,'Name':'1200','FamilyId':1,'Category':'Furniture'}]}");
            GHSettings.Instance.FamilyDirList.Insert(0, old);
            ApplicationSharedInfo.familyName = "Desk";
            ApplicationSharedInfo.familyType = "1200";
            ApplicationSharedInfo.rowIndex = 6;
            Request(host, ActionType.CheckFamilyVersion);
            // The row still reports library version 2, taken from the folder that comes after old.
            StringAssert.Contains((string)ApplicationSharedInfo.IndexVersionInfo[6], "In Project: 1\nIn Library: 2");
            // Version 10 in the project is newer than 9 in the library.
            using (var transaction = new Transaction(model, "version"))
            {
                transaction.Start();
                // The project copy becomes version 10. Compared as text, "10" sorts before "9", so
                // it counts as newer only under a numeric compare.
                model.GetElement(new ElementId(2)).LookupParameter("FamilyVersion").Set("10");
                transaction.Commit();
            }
            File.WriteAllText(Path.Combine(Library, "Desk.rfa"), Family("Desk", "1200", "9"));
            ApplicationSharedInfo.rowIndex = 7;
            Request(host, ActionType.CheckFamilyVersion);
            // No entry for row 7 means no older-copy text was stored.
            Assert.IsFalse(ApplicationSharedInfo.IndexVersionInfo.ContainsKey(7));
        }

        [TestMethod, Timeout(60000)]
        public void TheSelectedElementsJournalGuidIsReadForTheDialogToHighlight()
        {
            Open(out Host host);
            host.Selection = new[] { new ElementId(3) };
            Request(host, ActionType.ActiveDialog);
            // The GUID of selected instance 3 is handed over, and actiontype switches to
            // HighlightEntry for the dialog.
            Assert.AreEqual("G-1", ApplicationSharedInfo.parameterValue);
            Assert.AreEqual(ActionType.HighlightEntry, ApplicationSharedInfo.actiontype);
        }

        /// <summary>
        /// These flags let reflection reach the dialog's private instance members as well as its
        /// public ones.
        /// </summary>
        const BindingFlags Own = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>The keynote dialog (KeynoteImport; TagObjectsDialog's has the same name), not shown, as its Load calls user32.</summary>
        static Form Keynotes() => (Form)Activator.CreateInstance(Type.GetType("TagObjectsDialog.PreviewCsv, KeynoteImport", true), "");

        /// <summary>
        /// Invokes a dialog method by name. If no method of that name exists, GetMethod gives null
        /// and the call throws.
        /// </summary>
        static object Call(Form dialog, string method, params object[] args) => dialog.GetType().GetMethod(method, Own).Invoke(dialog, args);

        /// <summary>Shows the csv file as the dialog's Load does, and gives its table.</summary>
        static DataTable Show(Form dialog, string csv)
        {
            // newCsvFile is a static property, so it is set with a null target.
            dialog.GetType().GetProperty("newCsvFile").SetValue(null, csv);
            Call(dialog, "loadCSVData", csv);
            // csvDataTable is the private table that loadCSVData fills.
            return (DataTable)dialog.GetType().GetField("csvDataTable", Own).GetValue(dialog);
        }

        /// <summary>A csv of journal entries in a fresh folder, with no project linked.</summary>
        static string Entries(string content)
        {
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
            string csv = Path.Combine(Directory.CreateDirectory(Dir).FullName, "glEntryList.csv");
            File.WriteAllText(csv, content);
            // A new GHSettings instance has no project linked.
            GHSettings.Instance = new GHSettings();
            return csv;
        }

        [TestMethod]
        public void TheTypedFilterAppliesToACsvLoadedAfterwards()
        {
            string csv = Entries("Key,Short description,Parent\nK1,Door,\nK2,Window,\n");
            using (Form dialog = Keynotes())
            {
                Show(dialog, csv);
                ((Control)dialog.GetType().GetField("textBox1_filter", Own).GetValue(dialog)).Text = "win";
                // "Window" matches "win" regardless of case, while "Door" does not.
                CollectionAssert.AreEqual(new[] { "K2" }, Show(dialog, csv).DefaultView.Cast<DataRowView>().Select(r => r[0]).ToList());
            }
        }

        [TestMethod]
        public void SaveKeepsLeadingZerosAndQuotesOfTheCells()
        {
            // Key 007 and a cell with a doubled quote test the CSV round trip.
            string csv = Entries("Key,Short description,Parent\n007,\"Pipe 2\"\" long\",\n");
            using (Form dialog = Keynotes())
            {
                Show(dialog, csv);
                // Calls the save handler directly with a null sender.
                Call(dialog, "btnSave_Click", null, EventArgs.Empty);
                // Reloads the file from the path that newCsvFile holds after saving.
                DataTable saved = Show(dialog, (string)dialog.GetType().GetProperty("newCsvFile").GetValue(null));
                // The leading zeros are kept, and the doubled quote reads back as a single quote.
                CollectionAssert.AreEqual(new object[] { "007", "Pipe 2\" long" }, saved.Rows[0].ItemArray.Take(2).ToArray());
            }
        }

        [TestMethod, Timeout(60000)]
        public void CancellingTheKeynoteFileDialogImportsNothing()
        {
            string csv = Entries("Key,Short description,Parent\nK1,Door,\n");
            // Set beforehand so the test can see that the cancelled import leaves it unchanged.
            ApplicationSharedInfo.actiontype = ActionType.GetParameterValue;
            using (Form dialog = Keynotes())
            using (var timer = new Timer { Interval = 200, Enabled = true })
            {
                dialog.GetType().GetProperty("newCsvFile").SetValue(null, csv);
                // The message that no project is linked, then the file dialog, are closed.
                timer.Tick += (sender, e) => { foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != dialog).ToList()) box.Close(); };
                // False means the import did not go ahead.
                Assert.IsFalse((bool)Call(dialog, "SaveKeynoteFileAndImport"));
            }
            Assert.AreEqual(ActionType.GetParameterValue, ApplicationSharedInfo.actiontype);
        }
    }
}
