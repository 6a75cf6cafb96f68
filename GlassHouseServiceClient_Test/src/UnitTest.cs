/*
 * Integration tests that drive the service client against a live server whose address comes from
 * the "Server" app setting. Each test builds its own client, calls one or more endpoints, and
 * checks the reply text or objects for values the server is expected to hold. Tokens are built on
 * demand from the instance fields, so a test that reassigns _AccessToken, _ProjectId or _ModelId
 * must do so before calling GetProjectToken or GetModelToken. Upload tests read their files from a
 * Data folder beside the test binaries, and download tests write into the temp or personal folder.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RestClient;

using GlassHouseClient;
using GlassHouseClient.Token;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.ConstrainedExecution;
using System;
using System.Security;
using System.Configuration;

using System.Diagnostics;


namespace GlassHouseServiceClient_Test
{
    [TestClass]
    public class UnitTest
    {
        // The service the tests call, from App.config.
        private static readonly string _Server = ConfigurationManager.AppSettings["Server"];

        /// <summary>
        /// Defaults that GetProjectToken and GetModelToken read at call time. MSTest creates a
        /// fresh instance of the class for each test method, so a test that reassigns these fields
        /// affects only itself.
        /// </summary>
        private string _ProjectId = "55dfcfdb33373000110b0000";
        private string _ModelId = "59458e832b5537007b00001d";
        private string _AccessToken = "<access-token>";

        /// <summary>
        /// The plain address is used only as the lookup key for product info; the plus-address pair
        /// is used for a real login in GetUserInfo_Test.
        /// </summary>
        private const string _email = "user@mail.example";
        private const string _password = "<password>";


        private const string _plusemail = "user+1@mail.example";
        private const string _pluspassword = "<plus-password>";

        /// <summary>
        /// Tries the download up to ten times in total and fails the running test if every attempt
        /// throws. For example, three failures then a success leave count at 1, 2, 3 and then 0, so
        /// the loop exits with no failure.
        /// </summary>
        public static void DownloadFile(string url, string filepath)
        {
            using (WebClient client = new WebClient())
            {
                // count holds the number of consecutive failed attempts; lasterr keeps only the
                // most recent exception message for the failure report.
                int count = 0;
                string lasterr = "";
                do
                {
                    try
                    {
                        client.DownloadFile(url, filepath);
                        // Resetting to zero ends the loop, because the while condition requires
                        // count > 0.
                        count = 0;
                    }
                    catch (System.Exception e)
                    {
                        count++; lasterr = e.Message;
                    }
                } while (count > 0 && count < 10);

                // count is still above zero here only after the tenth failure, when the count < 10
                // condition stopped the retries.
                if (count > 0)
                {
                    Assert.Fail(string.Format("Failed to download reference file from web! \r\nerror:{0}\r\nurl: {1}", lasterr, url));
                }

            }
        }
        [TestMethod]
        public  void GetUserProductInfo_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"), false);
            // Looks up product info by email and a product code, using only the access token with
            // no project.
            var product = _serviceClient.GetUserProductInfoByEmailProduct(new AccessToken { Token = _AccessToken }, _email, "revit");

            Assert.IsNotNull(product.product);
            if (product.product != null)
            {
         
                if (string.Compare(product.product.latest_version, "1.0.0.0") > 0)
                {
                    var url = product.product.download_url;
                    // The GUID prefix gives each run a distinct file name in the shared temp
                    // folder.
                    string newfilepath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + "tempInstaller.exe");
                    DownloadFile(url, newfilepath);
                    Assert.IsTrue(File.Exists(newfilepath));

                }

            }

        }
        [TestMethod]
        public  void GetUserInfo_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"), false);
            // Logs in with the plus-address credentials, and the assertion passes only if the
            // profile returns that address with its plus sign unchanged.
            var user_profile = _serviceClient.GetUserInfoByLogin(_plusemail, _pluspassword);
            Assert.AreEqual(_plusemail, user_profile.user.email);

        }

        [TestMethod]
        public  void CreateModelZip_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"),true);
            // These reassignments must come before GetProjectToken below, which reads the fields
            // when it is called.
            _AccessToken = "<access-token>";
            _ProjectId = "55dfcfdb33373000110b0000";
            List<ModelFormParam> mfp = new List<ModelFormParam>();
            // Random.Next(100) yields 0 to 99, so model names can repeat between runs. None of the
            // assertions rely on a name being unique.
            mfp.Add(new ModelFormParam { Type = ModelFormType.name, Value = "new-model-names " + (new Random().Next(100)) });
            mfp.Add(new ModelFormParam { Type = ModelFormType.description, Value = "new-model-description CreateModelZip_Test" });
            // A file-type parameter carries a path to a file in the Data folder rather than the
            // content itself.
            mfp.Add(new ModelFormParam { Type = ModelFormType.file, Value = Path.Combine(GetDataFolderPath(), "ToUpload.ghzip") });

            // Success means the response carries no ErrorMessage and does carry an id for the new
            // model.
            var resp = _serviceClient.CreateModel(GetProjectToken(), mfp);
            Assert.IsNull(resp.ErrorMessage);
            Assert.IsNotNull(resp.id);
        }
        [TestMethod]
        public  void CreateModel_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"),true);
            _AccessToken = "<access-token>";
            _ProjectId = "55dfcfdb33373000110b0000";
            List<ModelFormParam> mfp = new List<ModelFormParam>();
            mfp.Add(new ModelFormParam { Type = ModelFormType.name, Value = "new-model-names " + (new Random().Next(100)) });
            mfp.Add(new ModelFormParam { Type = ModelFormType.description, Value = "new-model-description CreateModel_Test" });
            mfp.Add(new ModelFormParam { Type = ModelFormType.file, Value = Path.Combine(GetDataFolderPath(), "ToUpload.xml") });

            // total starts at -1 so the final equality fails unless RequestProgressInit actually
            // fired and set it.
            int current = 0, total = -1;
            // The handlers are attached before CreateModel so they see every progress event the
            // upload raises.
            _serviceClient.RequestProgressInit += (s, e) => total = e.Total;
            _serviceClient.RequestProgressChanged += (s, e) => current = e.Current;
            var resp = _serviceClient.CreateModel(GetProjectToken(), mfp);
            // Confirms the new model by listing the project's models and matching both id and name
            // against the create response.
            Assert.IsTrue(_serviceClient.GetModelInfos(GetProjectToken()).Any(m => m.id == resp.id && m.name == resp.name));
            // Passes only when the last reported Current equals the Total announced at the start,
            // meaning progress reached completion.
            Assert.AreEqual(total, current);
        }

        [TestMethod]
        public  void CreateModelZip_S3_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"),true);
            _AccessToken = "<access-token>";
            _ProjectId = "55dfcfdb33373000110b0000";
            List<ModelFormParam> mfp = new List<ModelFormParam>();
            mfp.Add(new ModelFormParam { Type = ModelFormType.name, Value = "new-model-names " + (new Random().Next(100)) });
            mfp.Add(new ModelFormParam { Type = ModelFormType.description, Value = "new-model-description CreateModelZip_S3_Test" });
            mfp.Add(new ModelFormParam { Type = ModelFormType.file, Value = Path.Combine(GetDataFolderPath(), "ToUpload.ghzip") });

            // Same inputs as CreateModelZip_Test, but sent through CreateModel_S3 instead of
            // CreateModel.
            var resp = _serviceClient.CreateModel_S3(GetProjectToken(), mfp);
            Assert.IsNull(resp.ErrorMessage);
            Assert.IsNotNull(resp.id);
        }
        [TestMethod]
        public  void CreateModel_S3_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"),true);
            _AccessToken = "<access-token>";
            _ProjectId = "55dfcfdb33373000110b0000";
            List<ModelFormParam> mfp = new List<ModelFormParam>();
            mfp.Add(new ModelFormParam { Type = ModelFormType.name, Value = "new-model-names " + (new Random().Next(100)) });
            mfp.Add(new ModelFormParam { Type = ModelFormType.description, Value = "new-model-description CreateModel_S3_Test" });
            mfp.Add(new ModelFormParam { Type = ModelFormType.file, Value = Path.Combine(GetDataFolderPath(), "ToUpload.xml") });
            // The list can hold several entries of the same type. Both discipline ids are sent,
            // and the assertion below expects both to be stored.
            mfp.Add(new ModelFormParam { Type = ModelFormType.discipline_ids, Value = "5b7086a1983f9d00819c5301" });
            mfp.Add(new ModelFormParam { Type = ModelFormType.discipline_ids, Value = "5b7086a1983f9d00819c5302" });

            int current = 0, total = -1;
            // This overload takes the init and progress callbacks as arguments instead of through
            // the client's events.
            var resp = _serviceClient.CreateModel_S3(GetProjectToken(), mfp, (s, e) => total = e.Total, (s, e) => current = e.Current);
            // Builds a ModelInfo from the raw response to read the stored discipline ids.
            Assert.AreEqual(2, new ModelInfo(resp).discipline_ids.Count);
            Assert.AreEqual(total, current);
        }

        [TestMethod]
        public void CreateModel_S3_Canceled_Test()
        {
            // Canceled is set in the initializer, before any request is made. The test uses the
            // default token and project fields.
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"), true) { Canceled = true };
            List<ModelFormParam> mfp = new List<ModelFormParam>();
            mfp.Add(new ModelFormParam { Type = ModelFormType.name, Value = "canceled-model" });
            mfp.Add(new ModelFormParam { Type = ModelFormType.file, Value = Path.Combine(GetDataFolderPath(), "ToUpload.xml") });

            // Two rounds check that a second cancelled upload fails with the same "s3 key is null"
            // message as the first.
            for (int i = 0; i < 2; i++)
                StringAssert.Contains(_serviceClient.CreateModel_S3(GetProjectToken(), mfp).ErrorMessage, "s3 key is null");
            // Neither cancelled attempt may leave a model behind under that name.
            Assert.IsFalse(_serviceClient.GetModelInfos(GetProjectToken()).Any(m => m.name == "canceled-model"));

            // The cancelled requests free their connections, so the next upload goes through.
            _serviceClient.Canceled = false;
            // The new name keeps this upload apart from the name that must not exist.
            mfp[0].Value = "uploaded-after-cancels";
            Assert.IsNull(_serviceClient.CreateModel_S3(GetProjectToken(), mfp).ErrorMessage);
        }

        [TestMethod]
        public  void UpdateModel_S3_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"),true);
            _AccessToken = "<access-token>";
            _ProjectId = "55dfcfdb33373000110b0000";
            // Targets a specific existing model. The assignment must come before GetModelToken.
            _ModelId = "60a7117f164fa700b90c6178";

            List<ModelFormParam> mfp = new List<ModelFormParam>();
            mfp.Add(new ModelFormParam { Type = ModelFormType.name, Value = "new-model-names 3" });
            mfp.Add(new ModelFormParam { Type = ModelFormType.description, Value = "model-description-update unittest" });
            mfp.Add(new ModelFormParam { Type = ModelFormType.file, Value = Path.Combine(GetDataFolderPath(), "ToUpload.xml") });

            // Expects the update response to echo back the name that was sent.
            var resp = _serviceClient.UpdateModel_S3(GetModelToken(), mfp);
            Assert.AreEqual("new-model-names 3", resp.name);
        }

        [TestMethod]
        public void UpdateModel_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"), true);
            // Only the model id changes here; the token and project keep their field defaults.
            _ModelId = "60a7117f164fa700b90c6178";
            List<ModelFormParam> mfp = new List<ModelFormParam>();
            mfp.Add(new ModelFormParam { Type = ModelFormType.name, Value = "model-update multipart" });
            mfp.Add(new ModelFormParam { Type = ModelFormType.file, Value = Path.Combine(GetDataFolderPath(), "ToUpload.xml") });

            _serviceClient.UpdateModel(GetModelToken(), mfp);
            // Reads the model back and expects the content to contain the Model element named
            // after the uploaded file.
            StringAssert.Contains(_serviceClient.GetModel(GetModelToken()), "<Model name=\"ToUpload\">");
        }

        [TestMethod]
        public  void GetModel_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"),true);
            // Uses the default _ModelId, whose content is expected to be the model named "Tower
            // model".
            StringAssert.Contains(_serviceClient.GetModel(GetModelToken()), "<Model name=\"Tower model\">");
        }

        [TestMethod]
        public void GetProjects_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"),true);
            // Project listing needs only the access token, not a project id.
            var projectinfo = _serviceClient.GetProjectInfos(new AccessToken { Token = _AccessToken });

            var projectnames = projectinfo.Select(p => p.NumberName).ToList<string>();
            // CollectionAssert.AreEqual checks order as well as content, so the server must return
            // the projects in exactly this sequence.
            CollectionAssert.AreEqual(new[] { "P001 - Tower", "P002 - Bridge", "QA-01 - Customer QA" }, projectnames);
        }
        [TestMethod]
        public  void GetDisciplines_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"),true);
            // Switches to a QA token and project before building the project token.
            _AccessToken = "<qa-access-token>";
            _ProjectId = "5b708691983f9d00819c532d";
            var disciplines_list = _serviceClient.GetDisciplineInfos(GetProjectToken());
            // Order-sensitive check on the discipline names.
            CollectionAssert.AreEqual(new[] { "Architecture", "Structure" }, disciplines_list.Select(d => d.name).ToList());
        }
        [TestMethod]
        public  void GetModels_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"),true);
            _AccessToken = "<qa-access-token>";
            _ProjectId = "5b708691983f9d00819c532d";
            var models_list = _serviceClient.GetModelInfos(GetProjectToken());
            // Checks only that the QA model is present, so extra models do not break the test.
            Assert.IsTrue(models_list.Any(m => m.name == "QA model"));
        }
        [TestMethod]
        public  void GetProjectChanges_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"),false);

            // Empty from and to values are expected to return changes across the whole range,
            // including one from 12-04.
            var result1 = _serviceClient.GetProjectChanges(GetProjectToken(), "", "");
            StringAssert.Contains(result1, "changed on 12-04");

            var _changetime = "2020-10-13 01:16:34";
            // Builds a time one second later. "2020-10-13 01:16:34" becomes "2020-10-13 01:16:35",
            // formatted the same way.
            var _plussecond = (DateTime.Parse(_changetime)).AddSeconds(1).ToString("yyyy-MM-dd HH:mm:ss");

            var result2 = _serviceClient.GetProjectChanges(GetProjectToken(), _changetime, "");
            var result3 = _serviceClient.GetProjectChanges(GetProjectToken(), _plussecond, "");
            StringAssert.Contains(result2, "changed in 2020");
            // The 2020 change must appear when querying from the exact timestamp and disappear one
            // second later, which pins down where the lower bound falls.
            Assert.IsFalse(result3.Contains("changed in 2020"));

            // A bounded range from 2017-12-04 07:00 to 2017-12-05 must include the 12-04 change
            // and exclude the 12-05 one.
            var result4 = _serviceClient.GetProjectChanges(GetProjectToken(), "2017-12-04 07:00:00", "2017-12-05");
            Assert.IsTrue(result4.Contains("changed on 12-04") && !result4.Contains("changed on 12-05"));
            // An unparsable time must throw. ThrowsException<Exception> matches the exact type
            // only, so a derived exception type would not satisfy it.
            Assert.ThrowsException<Exception>(() => _serviceClient.GetProjectChanges(GetProjectToken(), "20100s101", ""));

            // A one-hour window on 12-05 must return only that day's change.
            var result6 = _serviceClient.GetProjectChanges(GetProjectToken(), "2017-12-05 01:00:00", "2017-12-05 02:00:00");
            Assert.IsTrue(result6.Contains("changed on 12-05") && !result6.Contains("changed on 12-04"));
        }

        [TestMethod]
        public  void GetBimObjectLinks_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"),true);

            // status starts as NotFound so a stale OK cannot pass the assertion below by accident.
            HttpStatusCode status = HttpStatusCode.NotFound;

            // The first call passes a model token and true and must exclude a GUID that the
            // project-wide second call includes. The timeout test passes 0 for the third argument.
            var link1 = _serviceClient.GetBimObjectLinks(GetProjectToken(), out status, 6000, GetModelToken(), true);
            var link2 = _serviceClient.GetBimObjectLinks(GetProjectToken(), out status, 6000);
            // status is overwritten by each call, so this checks only the second call.
            Assert.AreEqual(HttpStatusCode.OK, status);
            Assert.IsTrue(link1.Contains("a1b2c3d4-0001") && !link1.Contains("5411EF73-611D-488F-B682-8D0F1EEB97E1"));
            StringAssert.Contains(link2, "5411EF73-611D-488F-B682-8D0F1EEB97E1");

            var _changetime = "2020-10-13 01:16:34";
        }
        [TestMethod]
        public  void GetBimObjectLinks_Timeout_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"),true);

            // Starts as NotFound. The assertion checks whatever value status holds when control
            // leaves the try block.
            HttpStatusCode status = HttpStatusCode.NotFound;

            try
            {
                // Passing 0 for the argument that is 6000 in GetBimObjectLinks_Test is expected to
                // keep the calls from returning OK.
                var link1 = _serviceClient.GetBimObjectLinks(GetProjectToken(), out status, 0, GetModelToken(), true);
                var link2 = _serviceClient.GetBimObjectLinks(GetProjectToken(), out status, 0);
            }
            catch (Exception ex)
            { 
            
            }

            // Exceptions from either call are swallowed above, so this assertion is the only check
            // that the calls did not succeed.
            Assert.AreNotEqual(HttpStatusCode.OK, status);

            var _changetime = "2020-10-13 01:16:34";
        }
        [TestMethod]
        public  void GetEntries_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"),true);

            var result1 = _serviceClient.GetEntryInfos(GetProjectToken());
            // The entry list is returned as text and must include the door entry.
            StringAssert.Contains(result1, "Door D1");
        }
        [TestMethod]
        public  void GetEntryviews_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"),true);

            var views = _serviceClient.GetViewInfos(GetProjectToken());

            // The project is expected to have exactly two views, and the loop below relies on
            // their system names.
            Assert.AreEqual(2, views.Count);
            foreach (var v in views)
            {
                var result1 = _serviceClient.GetEntryInfos_ByView(GetProjectToken(), v.system_name, true);
                // The "rooms" view must list the room entry, and any other view must list the door
                // entry.
                StringAssert.Contains(result1, v.system_name == "rooms" ? "Room 101" : "Door D1");
            }
        }



        [TestMethod]
        public void GetEntriesByView_Test()
        {
            // A list of pairs is used instead of a dictionary because the same
            // "include_properties[]" key has to be sent several times.
            List<KeyValuePair<string, string>> params_list = new List<KeyValuePair<string, string>>()
            {
                {new KeyValuePair<string,string>("include_properties[]", "type_name")},
                {new KeyValuePair<string,string>("include_properties[]", "family_name")},
                {new KeyValuePair<string,string>("include_properties[]", "category")},
                {new KeyValuePair<string,string>("include_properties[]", "short_description")},
                {new KeyValuePair<string,string>("include_properties[]", "level")}
            };

            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"), true);

            var view_name = "building_elements";
            var result1 = _serviceClient.GetEntryInfos_ByView(GetProjectToken(), view_name, true, params_list);
            // The CSV header must start with the two fixed columns, followed by the requested
            // properties in the same order as params_list.
            StringAssert.StartsWith(result1, "GlassHouseJournalGUID,Name,Type name,Family name,Category,Short description,Level\n");

        }

        [TestMethod]
        public  void GetPropertySets_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"),true);

            var result1 = _serviceClient.GetPropertySets(GetProjectToken());
            // The property-set reply is raw text and must mention this property name.
            StringAssert.Contains(result1, "Revit_Unique_Name");
        }
        [TestMethod]
        public  void GetPropertySetsObject_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"),true);

            var result = _serviceClient.GetPropertySetsObject(GetProjectToken());

            // Lookups in both directions: one name maps to a single value, "g-Value" maps to a
            // list of two, and the reverse lookup maps back to a single name.
            var glpn = result.GetGLPNbyRPN("Revit_Unique_Name");
            var rpnlist = result.GetGLPNListbyRPN("g-Value");
            var rpn = result.GetRPNbyGLPN("Test_Property_with_other_revit_name");
            Assert.AreEqual("Unique_GL_Name", glpn);
            CollectionAssert.AreEqual(new[] { "g-Value", "g-Value_Summer" }, rpnlist);
            Assert.AreEqual("Other_Revit_Name", rpn);
        }
        private ModelToken GetModelToken()
        {
            // Built fresh on each call from the current field values, so it reflects any
            // reassignment made earlier in the test.
            return new ModelToken { Token = _AccessToken, ProjectId = _ProjectId, ModelId = _ModelId };
        }

        private ProjectToken GetProjectToken()
        {
            return new ProjectToken { Token = _AccessToken, ProjectId = _ProjectId };
        }

        private string GetDataFolderPath()
        {
            // Upload files must be copied into a Data folder beside the test binaries, since the
            // path is resolved from the app domain's base directory.
            string current_folderpath = AppDomain.CurrentDomain.BaseDirectory;
            string datafolderpath = Path.Combine(current_folderpath, "Data");
            return datafolderpath;
        }

        [TestMethod]
        public void TestGetCreationTasks()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"), true);

            try
            {
                // This setting is process-wide, so it also applies to requests from any other test
                // run in the same process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11| SecurityProtocolType.Tls12;
                var cnt = _serviceClient.getCreationTasks(GetProjectToken());
                // getCreationTasks fills the client's creationTasks list and returns a count,
                // which must match that list.
                Assert.AreEqual(_serviceClient.creationTasks.Count, cnt);
                // Indexing the first task's first version entry throws if any of these collections
                // is empty, and the catch turns that into a failure.
                Assert.AreEqual("en", _serviceClient.creationTasks[0].versions[0][0].lang);
                string msg = string.Format("{0} CreationTask downloaded ", _serviceClient.creationTasks.Count);
                System.Console.WriteLine(msg);
            }
            catch (Exception ex)
            {
                // Assertion failures are exceptions too, so this catch also handles the asserts
                // inside the try and reports them with the test name prefixed.
                string msg = string.Format("{0} , {1}", "TestGetCreationTasks", ex.Message);
                Assert.Fail(msg);
            }

        }

        [TestMethod]
        public void TestDownloadCsvFilesByCreationTasks()
        {
            try
            {
                GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"), true);
                String projectId = "5e188425d0afec00036aa9ea";
                // Fills _serviceClient.creationTasks, which the loop below walks.
                var cnt = _serviceClient.getCreationTasks(GetProjectToken());

                Environment.SpecialFolder folder = Environment.SpecialFolder.Personal;
                // Files are written to the user's personal documents folder.
                string downloadFolder = Environment.GetFolderPath(folder);

                List<string> downloadFileNames = null;
                String targetFileType = "journal";

                // downloadFileNames is replaced on each pass, so only the list from the last task
                // is checked.
                foreach (var task in _serviceClient.creationTasks)
                {
                    downloadFileNames = _serviceClient.downloadCsvByCreationTask(task, downloadFolder, targetFileType, GetProjectToken());
                    
                }
                string resultMsg = null;
                if (downloadFileNames != null) resultMsg = string.Format("{0} csv files downloaded ", downloadFileNames.Count);
                else resultMsg = "No csv file downloaded";
                System.Console.WriteLine(resultMsg);
                // If there were no tasks, the list is still null, so Count throws and the catch
                // reports a failure.
                Assert.AreEqual(2, downloadFileNames.Count);
                StringAssert.Contains(File.ReadAllText(downloadFileNames[0]), "Window W1,W1,,0.60");
            }
            catch (Exception ex)
            {
                string msg = string.Format("{0} , {1}", "DownloadCsvFilesByCreationTasks", ex.Message);
                Assert.Fail(msg);
            }

        }

        [TestMethod]
        public void Test_downloadSharedParametersFileByCreationTask()
        {
            try
            {
                GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"), true);
                String projectId = "5e188425d0afec00036aa9ea";
                var cnt = _serviceClient.getCreationTasks(GetProjectToken());

               
                Environment.SpecialFolder folder = Environment.SpecialFolder.Personal;
                string downloadFolder = Environment.GetFolderPath(folder);

                List<string> downloadFileNames = null;
                String targetFileType = "journal";

                foreach (var task in _serviceClient.creationTasks)
                {
                    // Same pattern as the CSV download: each task overwrites the list, and the
                    // last task's files are checked.
                    downloadFileNames = _serviceClient.downloadSharedParametersFileByCreationTask(task, downloadFolder, GetProjectToken());

                }
                string resultMsg = null;
                if (downloadFileNames != null) resultMsg = string.Format("{0} csv files downloaded ", downloadFileNames.Count);
                else resultMsg = "No csv file downloaded";
                System.Console.WriteLine(resultMsg);
                Assert.AreEqual(2, downloadFileNames.Count);
                // The downloaded file is tab-separated and must contain a text-typed entry for
                // this property.
                StringAssert.Contains(File.ReadAllText(downloadFileNames[0]), "\tRevit_Unique_Name\tText\t");
            }
            catch (Exception ex)
            {
                string msg = string.Format("{0} , {1}", "Test_downloadSharedParametersFileByCreationTask", ex.Message);
                Assert.Fail(msg);
            }

        }

        [TestMethod]
        public void CreateJournalEntries()
        {
            String projectId = "55dfcfdb33373000110b0000";

            String uploadFilePath = Path.Combine(GetDataFolderPath(), "JournalEntriesCsvForImport1.csv");
            
            // A missing file is only logged, and the test goes on to call the upload.
            if (!File.Exists(uploadFilePath))
            {
                // this test can only pass when test file exists in the relative position
                Console.WriteLine("JournalEntriesCsvForImport1.csv not found");
            }

            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"), true);
            // Uses the local project id rather than _ProjectId, with the default access token.
            var projInfo = new ProjectToken { Token = _AccessToken, ProjectId = projectId};
            var result = _serviceClient.CreateJournalEntries(uploadFilePath, projInfo);
            Console.WriteLine("TestUploadFile result is : " + result);
            // The import reply is expected to be JSON with an imported count of 1, and the entry
            // list must then include the imported door.
            StringAssert.Contains(result, "\"imported\":1");
            StringAssert.Contains(_serviceClient.GetEntryInfos(projInfo), "Imported door");

        }

        [TestMethod]
        public void GetEntries_LongNonAsciiReply_Test()
        {
            var projInfo = new ProjectToken { Token = _AccessToken, ProjectId = "55dfcfdb33373000110b0000" };
            string csvPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            // Writes a header plus 80 rows of non-ASCII text, 81 lines in total, to a temp CSV for
            // import.
            File.WriteAllLines(csvPath, new[] { "Name,Family name" }.Concat(Enumerable.Range(0, 80).Select(i => $"Brücke Tür {i},Übergang Größe")));

            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"), true);
            // All 80 rows must be reported as imported.
            StringAssert.Contains(_serviceClient.CreateJournalEntries(csvPath, projInfo), "\"imported\":80");
            var csv = _serviceClient.GetEntryInfos(projInfo);
            // The reply must be longer than 4096 characters, contain no NUL characters, and still
            // include the last row intact with its umlauts.
            Assert.IsTrue(csv.Length > 4096);
            Assert.IsFalse(csv.Contains('\0'));
            StringAssert.Contains(csv, "Brücke Tür 79,Übergang Größe");
        }


        [TestMethod]
        public void testPostJournalTaggingInfo()
        {
            String projectId = "59c33b8672356c007b000014";
            var projInfo = new ProjectToken { Token = _AccessToken, ProjectId = projectId};
            

            // Twenty-four element GUIDs sent as the source element ids of one tagging request.
            var _designmodlerjsGuids = new string[] {
                "5411EF73-611D-488F-B682-8D0F1EEB97D1",
                "5411EF73-611D-488F-B682-8D0F1EEB97D2",
                "5411EF73-611D-488F-B682-8D0F1EEB97D3",
                "5411EF73-611D-488F-B682-8D0F1EEB97D4",
                "5411EF73-611D-488F-B682-8D0F1EEB97D5",
                "6411EF73-611D-488F-B682-8D0F1EEB97D6",
                "6411EF73-611D-488F-B682-8D0F1EEB97D7",
                "6411EF73-611D-488F-B682-8D0F1EEB97D8",
                "6411EF73-611D-488F-B682-8D0F1EEB97D9",
                "6411EF73-611D-488F-B682-8D0F1EEB97D0",
                "6411EF73-611D-488F-B682-8D0F1EEB97D1",
                "7411EF73-611D-488F-B682-8D0F1EEB97D2",
                "7411EF73-611D-488F-B682-8D0F1EEB97D3",
                "7411EF73-611D-488F-B682-8D0F1EEB97D4",
                "7411EF73-611D-488F-B682-8D0F1EEB97D5",
                "7411EF73-611D-488F-B682-8D0F1EEB97D6",
                "8411EF73-611D-488F-B682-8D0F1EEB97D7",
                "8411EF73-611D-488F-B682-8D0F1EEB97D8",
                "8411EF73-611D-488F-B682-8D0F1EEB97D9",
                "8411EF73-611D-488F-B682-8D0F1EEB97D0",
                "8411EF73-611D-488F-B682-8D0F1EEB97D1",
                "9411EF73-611D-488F-B682-8D0F1EEB97D2",
                "9411EF73-611D-488F-B682-8D0F1EEB97D3",
                "9411EF73-611D-488F-B682-8D0F1EEB97D4"
         };

            var journalTaggingInfo = new JournalTaggingInfo(
                source_app_name: "Revit 2020",
                project_file_id: "5411EF73-611D-488F-B682-8D0F1EEB97D0",
                source_element_ids: _designmodlerjsGuids
                );

            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"), true);
            // Returns the text "failed" on failure; otherwise it returns a JSON reply carrying an
            // id.
            var result = _serviceClient.PostJournalTaggingInfo(projInfo, journalTaggingInfo);
            Console.WriteLine("test result = " + result);

            //"{\"id\":\"5f946353151efec55fa2bc2a\"}"
            Assert.AreNotEqual("failed", result);
            if (result != "failed")
            {
                GlassHouseClientServiceClient _serviceClient2 = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"), true);
                // Extracts the id by taking the text after the first colon and then what lies
                // between its first and last quote. For {"id":"abc"}, the text after the colon is
                // "abc"} with quotes at 0 and 4, so Substring(1, 3) gives abc.
                String processId = result.Substring(result.IndexOf(':') + 1);
                int pos_id_start = processId.IndexOf('"');
                int pos_id_end = processId.LastIndexOf('"');
                processId = processId.Substring(pos_id_start + 1, pos_id_end - pos_id_start - 1);

                // A separate client instance queries the status of the process id, and the reply
                // must report it as completed.
                string result2 = _serviceClient2.QueryPostJournalTaggingInfoStatus(projInfo, processId);
                Console.WriteLine("Status for " + processId + " - " + result2);
                StringAssert.Contains(result2, "completed");
            }

        }

        [TestMethod]
        public void testUploadFile2S3()
        {
            string projectId = "55dfcfdb33373000110b0000";
            string uploadFilePath = Path.Combine(GetDataFolderPath(), "ToUpload.ghzip");

            String uploadFile = Path.Combine(GetDataFolderPath(), "ToUpload.xml");
            ProjectToken projInfo = new ProjectToken { Token = _AccessToken, ProjectId = projectId };
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam(_Server, "v1"), true);
            // Requests presigned upload details for the file name, and the upload proceeds only
            // when the result is "succeeded".
            PresignedRequest_Result presignedRequestResult = _serviceClient.QueryPresignedRequestInfo(projInfo, "ToUpload.xml");
            if (presignedRequestResult.result == "succeeded")
            {
                var result = _serviceClient.UploadFile2S3(presignedRequestResult.presignedRequest, uploadFile);
                // A successful UploadFile2S3 returns the key from the presigned form fields, so
                // the two must match.
                Assert.AreEqual(presignedRequestResult.presignedRequest.form_fields.key, result);
                if (result != null)
                {
                    List<ModelFormParam> mfp = new List<ModelFormParam>();
                    mfp.Add(new ModelFormParam { Type = ModelFormType.name, Value = "new-model-names " + (new Random().Next(100)) });
                    mfp.Add(new ModelFormParam { Type = ModelFormType.description, Value = "new-model-description" });
                }
            }
            else
            {
                Assert.Fail(string.Format("QueryPresignedRequestInfo failed: {0}", presignedRequestResult.result));
            }
        }

    }
}
