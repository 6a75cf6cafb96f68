/*
 * Drives the ObjectTagger add-in and its journal dialog inside a scripted Revit host. Start writes
 * a small model file, loads the add-in manifest and opens the model. After that, tests either set
 * ApplicationSharedInfo fields and raise its external event, or run commands by name through
 * host.Run. The dialog type is looked up by name and reached by reflection: Journal creates it
 * without showing it, Call invokes its private handlers, and Show sets the static newCsvFile path
 * and then fires the view-changed handler so the dialog fills csvDataTable. host.RunEvents follows
 * each Raise, and each click that may raise one, so the queued work runs before the assertions.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CALVIRA;
using FamilyExporter;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RevitHost;
using Tests.FamilyExporter;

namespace Tests.ObjectTagger
{
    /// <summary>The journal's select request, and the website and live link buttons, on stubs/WebService.</summary>
    [TestClass]
    public class ObjectTaggerTests
    {
        /// <summary>
        /// Wall 21's journal parameter holds this GUID in upper case, while the select test passes
        /// it lower-cased, so a match there cannot depend on case.
        /// </summary>
        const string Entry = "5411EF73-611D-488F-B682-8D0F1EEB97D0";
        /// <summary>
        /// Set only by Start; tests that never call Start leave host and doc null.
        /// </summary>
        Host host;
        Document doc;

        /// <summary>
        /// Builds one wall in the model's single-quoted JSON, with the journal parameter stored as
        /// a string. Wall(22, "") gives a wall that has the parameter but no entry, so
        /// LookupParameter on it still finds the parameter.
        /// </summary>
        static string Wall(int id, string entry) => "{'Id':" + id + ",'Name':'Wall','Category':'Walls','Parameters':[{'Name':'GlassHouseJournalGUID','Storage':'String','Value':'" + entry + "'}]}";

        /// <summary>Opens, with the add-in, a model of a view, a wall (21) tagged with Entry and an untagged one (22).</summary>
        void Start(string test)
        {
            string model = Path.Combine(Models.Dir(test), "model.rvt");
            // The model holds three elements: view 9 and walls 21 and 22. The live link test waits
            // until the active view shows exactly one of them.
            File.WriteAllText(model, "{'Elements':[{'$type':'View3D','Id':9,'Name':'{3D}'}," + Wall(21, Entry) + "," + Wall(22, "") + "]}");
            host = new Host();
            // The manifest is looked up beside the test assembly, so it must be deployed to the
            // test output folder.
            host.Load(Path.Combine(Path.GetDirectoryName(typeof(ObjectTaggerTests).Assembly.Location), "ObjectTagger.addin"));
            doc = host.Open(model);
        }

        /// <summary>
        /// Collected afresh on each call, so the polling loop sees the view's isolation as soon as
        /// it changes.
        /// </summary>
        ElementId[] Shown() => new FilteredElementCollector(doc, doc.ActiveView.Id).ToElementIds().ToArray();

        const BindingFlags Own = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>The journal's dialog (TagObjectsDialog; KeynoteImport's has the same name), not shown, as its Load calls user32.</summary>
        static Form Journal() => (Form)Activator.CreateInstance(Type.GetType("TagObjectsDialog.PreviewCsv, TagObjectsDialog", true), "");

        /// <summary>
        /// GetMethod returns null for a missing name, which then fails here with a
        /// NullReferenceException. An exception thrown inside the handler arrives wrapped in a
        /// TargetInvocationException.
        /// </summary>
        static object Call(Form dialog, string method, params object[] args) => dialog.GetType().GetMethod(method, Own).Invoke(dialog, args);

        /// <summary>Shows the csv file as the dialog does for a chosen view, and gives its table.</summary>
        static System.Data.DataTable Show(Form dialog, string csv)
        {
            // SetValue gets a null target because newCsvFile is static, so the path set here holds
            // for every dialog in the process until it is set again.
            dialog.GetType().GetProperty("newCsvFile").SetValue(null, csv);
            // Called directly with a null sender; this makes the dialog load the file at
            // newCsvFile into csvDataTable, which the next line reads.
            Call(dialog, "comboBox_journalViewList_SelectedValueChanged", null, EventArgs.Empty);
            return (System.Data.DataTable)dialog.GetType().GetField("csvDataTable", Own).GetValue(dialog);
        }

        [TestMethod]
        public void JournalSelectsTheObjectsOfTheChosenRowsButNoneForTheNotLinkedRow()
        {
            Start("journalselect");
            // As the Journal button and then the dialog's Select Objects button do.
            ApplicationSharedInfo.CreateEvent();
            ApplicationSharedInfo.parameterName = "GlassHouseJournalGUID";
            // The list is static and shared, so it is emptied first; values left by an earlier
            // test would otherwise widen the selection.
            ApplicationSharedInfo.parameterValueList.Clear();
            // The lower-cased entry must still match wall 21. The empty value stands for a row
            // linked to no entry and must not select wall 22, whose parameter is also empty.
            ApplicationSharedInfo.parameterValueList.AddRange(new[] { Entry.ToLower(), "" });
            ApplicationSharedInfo.actiontype = ActionType.SelectObjects;
            // Raise only queues the handler; the RunEvents call below runs it before the selection
            // is read.
            ApplicationSharedInfo.s_exEvent.Raise();
            host.RunEvents();
            // The expected selection is exactly wall 21, one element, so a match on wall 22's
            // empty value would make the collections differ.
            CollectionAssert.AreEqual(new[] { new ElementId(21) }, host.Selection.ToList());
        }

        [TestMethod]
        public void WebsiteOpensBrightvale()
        {
            Start("website");
            // This machine has no browser, so the command reports the page it could not open.
            Assert.AreEqual(Result.Failed, host.Run("ObjectTagger.CommandWebsite", null, out string message));
            StringAssert.Contains(message, "https://brightvale.example/");
        }

        [TestMethod, Timeout(60000)]
        public void LiveLinkIsolatesTheObjectsOfAnEntryPushedFromTheWebAppUntilClosed()
        {
            Start("livelink");
            // GHSettings.Instance is static and shared by all tests in the process, so it is
            // replaced whole here. The password goes through CharEncrypt.Encrypt before it is
            // stored.
            GHSettings.Instance = new GHSettings { Server = "localhost", ApiVersion = "v1", PassWord = CharEncrypt.Encrypt("<plus-password>") };
            GHSettings.Instance.SetEncryptedUserName("user+1@mail.example");
            // This is the same project id that UILessExportTests.Tower names.
            GHSettings.Instance.CurrentDocSetting = new DocumentSettings { ProjectInfo = new GlassHouseClient.ProjectInfo { id = "55dfcfdb33373000110b0000" } };
            Assert.AreEqual(Result.Succeeded, host.Run("ObjectTagger.CommandWebView", null, out _));
            // The event is posted as the web app would push it. EnsureSuccessStatusCode throws on
            // a non-success reply, so a failed post ends the test at once instead of waiting out
            // the timeout.
            using (var http = new HttpClient())
                http.PostAsync("https://localhost/channels/5a1c0e7d9b3f2a0011aa0002/events/IsolateEntries", new StringContent("{\"entry_guids\":[\"" + Entry + "\"]}")).Result.EnsureSuccessStatusCode();
            // Each round runs the queued events so the isolation can reach the view. If it never
            // does, the 60-second Timeout ends the test.
            while (Shown().Length != 1)
            {
                host.RunEvents();
                Thread.Sleep(100);
            }
            // The one element left must be the tagged wall, not the view and not wall 22.
            Assert.AreEqual(new ElementId(21), Shown()[0]);
            // Closing confirms in a message box, which a timer closes.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            // A WinForms timer ticks through the message loop that a modal box runs. This lets it
            // close the confirmation while host.Run is blocked waiting on it.
            timer.Tick += (sender, e) => Application.OpenForms.Cast<Form>().ToList().ForEach(f => f.Close());
            timer.Start();
            Assert.AreEqual(Result.Succeeded, host.Run("ObjectTagger.CommandDisconnect", null, out _));
            // Disposed before the last check so that no later form is closed by it.
            timer.Dispose();
            // Disconnecting must leave the shared pusher with no channels.
            Assert.AreEqual(0, PusherControl.pusher.GetAllChannels().Count);
        }

        [TestMethod]
        public void JournalCopyRowUnderAFilterAppendsTheCopyAndKeepsTheOtherRows()
        {
            var table = new System.Data.DataTable();
            table.Columns.Add("Name");
            new[] { "Door", "Wall", "Window" }.ToList().ForEach(name => table.Rows.Add(name));
            // The filter leaves only Window visible, so grid row 0 is Window while table row 0 is
            // Door. The expected result shows that the copy comes from the visible row, is
            // appended after all three rows, and that the rows hidden by the filter stay.
            table.DefaultView.RowFilter = "[Name] LIKE '*Win*'";
            using (Form dialog = Journal())
            {
                dialog.GetType().GetField("csvDataTable", Own).SetValue(dialog, table);
                var grid = (DataGridView)dialog.GetType().GetField("gvCsvPreview", Own).GetValue(dialog);
                // Binding to a DataTable goes through its DefaultView, so the RowFilter set above
                // decides which rows the grid shows.
                grid.DataSource = table;
                grid.Rows[0].Selected = true;
                // As the row's context menu Copy does.
                Call(dialog, "CopyRow_Click", null, EventArgs.Empty);
                CollectionAssert.AreEqual(new[] { "Door", "Wall", "Window", "Window" }, ((System.Data.DataTable)dialog.GetType().GetField("csvDataTable", Own).GetValue(dialog)).Rows.Cast<System.Data.DataRow>().Select(r => r[0]).ToList());
            }
        }

        [TestMethod, Timeout(60000)]
        public void JournalTagWithoutTheTaggedColumnOrASelectedRowTagsNothing()
        {
            Start("journaltag");
            host.Selection = new[] { new ElementId(22) };
            ApplicationSharedInfo.CreateEvent();
            // The value of an earlier tagging.
            ApplicationSharedInfo.parameterValue = Entry;
            // ColumnHeaders is a static field of the dialog type, read as its list so the test can
            // empty it and add to it between the two clicks.
            var headers = (System.Collections.Generic.List<string>)Type.GetType("TagObjectsDialog.PreviewCsv, TagObjectsDialog", true).GetField("ColumnHeaders").GetValue(null);
            using (Form dialog = Journal())
            using (var timer = new System.Windows.Forms.Timer { Interval = 50, Enabled = true })
            {
                // The message that tagging cannot continue is closed.
                timer.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(f => f != dialog).ToList().ForEach(f => f.Close());
                // The parameter is fetched once; its value is read again after each click.
                Parameter tag = doc.GetElement(new ElementId(22)).LookupParameter("GlassHouseJournalGUID");
                // First case: with no headers there is no column named after the parameter.
                // Continue must then leave wall 22 untagged, even with an earlier value and a
                // selected element present.
                headers.Clear();
                Call(dialog, "btnContinue_Click", null, EventArgs.Empty);
                // Runs any event the click raised, so the check that follows does not pass merely
                // because the event had not run yet.
                host.RunEvents();
                Assert.AreEqual("", tag.AsString(), "no tagged column");
                // Second case: the column exists but no grid row is selected, and tagging must
                // still not happen.
                headers.Add("GlassHouseJournalGUID");
                Call(dialog, "btnContinue_Click", null, EventArgs.Empty);
                host.RunEvents();
                Assert.AreEqual("", tag.AsString(), "no row selected");
            }
        }

        [TestMethod]
        public void JournalShowsAViewWithoutEntriesAsAnEmptyTable()
        {
            GHSettings.Instance = new GHSettings();
            string csv = Path.Combine(Models.Dir("journalempty"), "building_elements_glEntryList.csv");
            File.WriteAllText(csv, "");
            // Every cell of every row must be empty; zero rows also pass, since All holds on an
            // empty sequence.
            using (Form dialog = Journal())
                Assert.IsTrue(Show(dialog, csv).Rows.Cast<System.Data.DataRow>().All(r => r.ItemArray.All(v => v.ToString() == "")));
        }

        [TestMethod]
        public void JournalSaveKeepsLeadingZerosAndQuotesOfItsCells()
        {
            GHSettings.Instance = new GHSettings();
            string csv = Path.Combine(Models.Dir("journalsave"), "entries.csv");
            // The code 007 has leading zeros, and the quoted cell holds a doubled quote. The
            // expected result after saving and reloading is the text "007", not the number 7, and
            // Pipe 2" long with a single inner quote.
            File.WriteAllText(csv, "Code,Short description\n007,\"Pipe 2\"\" long\"\n");
            using (Form dialog = Journal())
            {
                Show(dialog, csv);
                Call(dialog, "btnSave_Click", null, EventArgs.Empty);
                // Whatever path newCsvFile holds after the save is reloaded, so the cells are
                // checked as parsed back from disk rather than from the table in memory.
                System.Data.DataTable saved = Show(dialog, (string)dialog.GetType().GetProperty("newCsvFile").GetValue(null));
                CollectionAssert.AreEqual(new object[] { "007", "Pipe 2\" long" }, saved.Rows[0].ItemArray.Take(2).ToArray());
            }
        }
    }
}
