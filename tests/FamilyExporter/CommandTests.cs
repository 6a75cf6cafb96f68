/*
 * Drives the add-in's commands and external-event requests in a hosted Revit session. Each test
 * first calls Start, which writes a model file, stores linked project settings in it, loads the
 * add-in manifest and opens the model. The test then runs a command by its full type name, or
 * raises the shared external event and pumps it with host.RunEvents. GHSettings, SettingForm and
 * ApplicationSharedInfo hold static state that the add-in and the tests share, so Start resets
 * what the tests depend on. Modal dialogs are answered by a WinForms timer that must be armed
 * before the command that shows them.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CALVIRA;
using FamilyExporter;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RevitHost;

namespace Tests.FamilyExporter
{
    /// <summary>The account, web app and shared parameter commands, the live link and the journal's requests, on stubs/WebService.</summary>
    [TestClass]
    public class CommandTests
    {
        /// <summary>
        /// Entry is the journal GUID written into wall 21, and Project is the project id that Start
        /// links and that the web app test expects in the page address.
        /// </summary>
        const string Entry = "5411EF73-611D-488F-B682-8D0F1EEB97D0", Project = "55dfcfdb33373000110b0000";
        /// <summary>
        /// Desk is a family (Id 30) and its type (Id 31) in the model file's JSON. VERSION is
        /// replaced by a number before the text is written.
        /// </summary>
        const string Desk = "{'$type':'Family','Id':30,'Name':'Desk','FamilyCategory':'Furniture'},{'$type':'FamilySymbol','Id':31,'Name':'1200','FamilyId':30,'Parameters':[{'Name':'FamilyVersion','Storage':'String','Value':'VERSION'}]}";
        /// <summary>
        /// host, doc and dir are set by Start and read by the helpers and assertions of the same
        /// test.
        /// </summary>
        Host host;
        Document doc;
        string dir;

        /// <summary>
        /// Builds one wall element whose journal GUID parameter holds entry. Start joins the
        /// results inside the Elements array, so no separators are added here.
        /// </summary>
        static string Wall(int id, string entry) => "{'Id':" + id + ",'Name':'Wall','Category':'Walls','Parameters':[{'Name':'GlassHouseJournalGUID','Storage':'String','Value':'" + entry + "'}]}";

        /// <summary>
        /// Saves the signed-in settings, makes a model of a view, a wall (21) tagged with Entry and an
        /// untagged one (22), linked to the project P001 and a model of it, and opens it with the add-in.
        /// </summary>
        void Start(string test, string elements = "")
        {
            // A new instance replaces whatever an earlier test left. It is then saved to the
            // settings file so that reloads from disk, such as the one in the login test, see
            // these values.
            GHSettings.Instance = new GHSettings { Server = "localhost", ApiVersion = "v1", PassWord = CharEncrypt.Encrypt("<password>") };
            GHSettings.Instance.SetEncryptedApiKey("<access-token>");
            GHSettings.Instance.SetEncryptedUserName("user@mail.example");
            GHSettings.SaveSettings();
            // S_LoggedIn is static and may still be true from a previous test, so the signed-out
            // state is forced here.
            SettingForm.S_LoggedIn = false;
            dir = Models.Dir(test);
            string model = Path.Combine(dir, "model.rvt");
            // elements is appended after wall 22 as it stands, so callers pass it with its own
            // leading comma, as the version test does.
            File.WriteAllText(model, "{'Elements':[{'$type':'View3D','Id':9,'Name':'{3D}'}," + Wall(21, Entry) + "," + Wall(22, "") + elements + "]}");
            // Link opens the model in a separate host, stores the project and model link, and
            // saves the file before the test's own host opens it.
            Models.Link(model, new DocumentSettings { ProjectInfo = new GlassHouseClient.ProjectInfo { id = Project, NumberName = "P001 - Tower" }, Model = new GlassHouseClient.ModelInfo { id = "m1" } });
            host = new Host();
            // Loads the add-in through its manifest next to the test assembly, so host.Run can
            // find commands by their type name.
            host.Load(Path.Combine(Path.GetDirectoryName(typeof(CommandTests).Assembly.Location), "FamilyExporter.addin"));
            doc = host.Open(model);
            // Makes later requests use PusherControl's tagged column name as the parameter they
            // read and write.
            ApplicationSharedInfo.parameterName = PusherControl.taggedColumnName;
        }

        Result Run(string command)
        {
            // Every command sits in the FamilyExporter.Command namespace. The message out value is
            // discarded, so only the Result is checked.
            return host.Run("FamilyExporter.Command." + command, null, out _);
        }

        /// <summary>Answers the next dialog with that control, from a timer that runs while the dialog is modal.</summary>
        internal static void Answer(string control, Action<Control> answer)
        {
            // A WinForms timer ticks through the UI message loop, which the modal dialog keeps
            // pumping. Its handler therefore runs while the command is blocked showing the dialog.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // Looks for the first open form that contains the named control at any depth.
                // Until such a form appears, the tick returns and the timer tries again 100 ms
                // later.
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Controls.Find(control, true).Any());
                if (form == null)
                    return;
                // The timer is disposed before answering so that the handler acts only once and
                // leaves any later dialog alone.
                timer.Dispose();
                // After setting the control the handler clicks buttonOk. The form must have a
                // button with that name, or the indexing throws inside the tick.
                answer(form.Controls.Find(control, true)[0]);
                ((Button)form.Controls.Find("buttonOk", true)[0]).PerformClick();
            };
            timer.Start();
        }

        void Raise(ActionType action)
        {
            // Raise only queues the event. host.RunEvents then executes it, so the assertions that
            // follow Raise see its effects.
            ApplicationSharedInfo.CreateEvent();
            ApplicationSharedInfo.actiontype = action;
            ApplicationSharedInfo.s_exEvent.Raise();
            host.RunEvents();
        }

        [TestMethod, Timeout(60000)]
        public void LoginSignsInThroughTheSettingsDialogAndLogoutForgetsTheLogin()
        {
            Start("login");
            // Armed before the command starts, so it can tick the remember box and press OK on the
            // dialog the command shows.
            Answer("checkBoxRememberLogin", remember => ((CheckBox)remember).Checked = true);
            Assert.AreEqual(Result.Succeeded, Run("LoginCommand"));
            Assert.IsTrue(SettingForm.S_LoggedIn && GHSettings.Instance.rememberLogin);
            // Checks that the saved settings file contains no text "password".
            Assert.IsFalse(File.ReadAllText(GHSettings.settingsFilePath).Contains("password"));
            Assert.AreEqual(Result.Succeeded, Run("LogoutCommand"));
            // Reloading from disk makes the check see what logout saved, not only what is in
            // memory.
            GHSettings.LoadSettings();
            Assert.IsFalse(SettingForm.S_LoggedIn || GHSettings.Instance.rememberLogin);
        }

        [TestMethod, Timeout(60000)]
        public void ChangeProjectLinksTheChosenProjectWithoutTheOldModelAndUnlinkRemovesIt()
        {
            Start("project");
            // Chooses the second project by the text it shows in the combo box.
            Answer("comboBoxProject", projects => ((ComboBox)projects).SelectedItem = "P002 - Bridge");
            Assert.AreEqual(Result.Succeeded, Run("ChangeProjectCommand"));
            DocumentSettings linked = EntityDocSettingsUtils.Load(doc);
            Assert.AreEqual("5e188425d0afec00036aa9ea", linked.ProjectInfo.id);
            // No model: the m1 model link made in Start does not carry over to the newly chosen
            // project.
            Assert.IsNull(linked.Model);
            // The project list outlives a reload of the settings, as a document open or view change does.
            GHSettings.LoadSettings(null, doc, LoadingType.ByDocument);
            Assert.IsTrue(GHSettings.Instance.ProjectInfos.Any(p => p.id == linked.ProjectInfo.id));
            Assert.AreEqual(Result.Succeeded, Run("UnlinkCommand"));
            // After unlinking, the settings stored in the document have no project.
            Assert.IsNull(EntityDocSettingsUtils.Load(doc).ProjectInfo);
        }

        [TestMethod]
        public void WebAppOpensTheProjectPage()
        {
            Start("webapp");
            // This machine has no browser, so the command reports the page it could not open.
            Assert.AreEqual(Result.Failed, host.Run("FamilyExporter.Command.CommandWebAppsite", null, out string message));
            // The failure message carries the page address, which ends in the linked project id.
            StringAssert.Contains(message, "https://projectportal.example/projects/" + Project);
        }

        [TestMethod, Timeout(60000)]
        public void LoadSharedParamsDownloadsTheFileAndMakesItTheApplications()
        {
            Start("sharedparams");
            Assert.AreEqual(Result.Succeeded, Run("LoadSharedParamsCommand"));
            // Single throws unless the shared parameter file has exactly one group. That group
            // must hold the journal GUID parameter.
            CollectionAssert.Contains(doc.Application.OpenSharedParameterFile().Groups.Single().Definitions.Select(d => d.Name).ToList(), "GlassHouseJournalGUID");
        }

        [TestMethod, Timeout(60000)]
        public void LiveLinkSelectsTheObjectsOfAnEntryPushedFromTheWebApp()
        {
            Start("livelink");
            // Creates the shared event that the pushed selection request runs through, before the
            // web view connection opens.
            ApplicationSharedInfo.CreateEvent();
            Assert.IsTrue(new PusherControl().OpenWebView());
            // Posts a SelectEntries event carrying Entry to the channel, as the web app would.
            // EnsureSuccessStatusCode makes a rejected post fail the test.
            using (var http = new HttpClient())
                http.PostAsync("https://localhost/channels/5a1c0e7d9b3f2a0011aa0001/events/SelectEntries", new StringContent("{\"entry_guids\":[\"" + Entry + "\"]}")).Result.EnsureSuccessStatusCode();
            // Runs queued events every 100 ms until something is selected. If nothing ever is, the
            // 60 s test timeout ends the loop.
            while (host.Selection.Count == 0)
            {
                host.RunEvents();
                Thread.Sleep(100);
            }
            // Only wall 21 holds Entry, so it alone is selected, and neither wall 22 nor the view
            // is.
            CollectionAssert.AreEqual(new[] { new ElementId(21) }, host.Selection.ToList());
        }

        [TestMethod, Timeout(60000)]
        public void TagTransferWritesTheEntryIntoTheSelectedObjectsAndSendsTheirLinks()
        {
            Start("tag");
            host.Selection = new[] { new ElementId(22) };
            // This GUID differs from Entry, so the assertion below can only pass if the request
            // wrote it onto wall 22.
            ApplicationSharedInfo.parameterValue = "5411EF73-611D-488F-B682-8D0F1EEB97E1";
            Raise(ActionType.tagTransfer);
            Assert.AreEqual("5411EF73-611D-488F-B682-8D0F1EEB97E1", doc.GetElement(new ElementId(22)).LookupParameter("GlassHouseJournalGUID").AsString());
            // The message handed back for the web view carries an "id" field for the tagged
            // objects.
            StringAssert.Contains(ApplicationSharedInfo.message, "\"id\"");
        }

        [TestMethod]
        public void BetweenRequestsTheEntryOfTheSelectedObjectIsHandedToTheJournal()
        {
            Start("mark");
            host.Selection = new[] { new ElementId(21) };
            Raise(ActionType.MarkObjects);
            // The request reads the GUID of wall 21 into parameterValue and switches actiontype so
            // the journal focuses that entry's row.
            Assert.AreEqual(ActionType.focus_RowsObjects, ApplicationSharedInfo.actiontype);
            Assert.AreEqual(Entry, ApplicationSharedInfo.parameterValue);
        }

        /// <summary>A library folder with Desk.rfa, of type 1200 at version 2.</summary>
        void Library()
        {
            // The library sits inside the test's folder, so Models.Dir removes it on the next run.
            string library = Directory.CreateDirectory(Path.Combine(dir, "library")).FullName;
            File.WriteAllText(Path.Combine(library, "Desk.rfa"), "{'Elements':[" + Desk.Replace("VERSION", "2") + "]}");
            // The folder is added to the library list that the requests search, and familyName and
            // familyType name the row being acted on.
            GHSettings.Instance.FamilyDirList.Add(library);
            ApplicationSharedInfo.familyName = "Desk";
            ApplicationSharedInfo.familyType = "1200";
        }

        [TestMethod]
        public void InsertObjectLoadsTheTypeFromTheLibrary()
        {
            Start("load");
            Library();
            Raise(ActionType.LoadFamily);
            // Single throws unless there is exactly one type named 1200, so a missing load and a
            // double load both fail.
            Assert.AreEqual("Desk", new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().Single(s => s.Name == "1200").FamilyName);
        }

        [TestMethod]
        public void CheckVersionMarksTheRowOfATypeOlderThanTheLibrarys()
        {
            // The model gets Desk at version 1 (type 31), while Library writes version 2, so the
            // project copy is the older one.
            Start("version", "," + Desk.Replace("VERSION", "1"));
            Library();
            // The comparison text is stored under this row index, here 3.
            ApplicationSharedInfo.rowIndex = 3;
            Raise(ActionType.CheckFamilyVersion);
            StringAssert.Contains(ApplicationSharedInfo.IndexVersionInfo[3], "1 in the project, 2 in the library");
            // The project copy stays at version 1, because the check reports the difference
            // without reloading the family.
            Assert.AreEqual("1", doc.GetElement(new ElementId(31)).LookupParameter("FamilyVersion").AsString());
        }
    }
}
