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

using System.Diagnostics;


namespace GlassHouseServiceClient_Test
{
    [TestClass]
    public class UnitTest
    {
        private string _ProjectId = "55dfcfdb33373000110b0000";
        private string _ModelId = "59458e832b5537007b00001d";
        private string _AccessToken = "<access-token>";

        private const string _email = "user@mail.example";
        private const string _password = "<password>";


        private const string _plusemail = "user+1@mail.example";
        private const string _pluspassword = "<plus-password>";

        public static void DownloadFile(string url, string filepath)
        {
            using (WebClient client = new WebClient())
            {
                int count = 0;
                string lasterr = "";
                do
                {
                    try
                    {
                        client.DownloadFile(url, filepath);
                        count = 0;
                    }
                    catch (System.Exception e)
                    {
                        count++; lasterr = e.Message;
                    }
                } while (count > 0 && count < 10);

                if (count > 0)
                {
                    string msg = string.Format("Failed to download reference file from web! \r\nerror:{0}\r\nurl: {1}", lasterr, url);
                }

            }
        }
        [TestMethod]
        public  void GetUserProductInfo_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("app.service.example", "v1"), false);
            var product = _serviceClient.GetUserProductInfoByEmailProduct(new AccessToken { Token = _AccessToken }, _email, "revit");

            if (product.product != null)
            {
         
                if (string.Compare(product.product.latest_version, "1.0.0.0") > 0)
                {
                    var url = product.product.download_url;
                    string newfilepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Guid.NewGuid().ToString() + "tempInstaller.exe");
                    DownloadFile(url, newfilepath);
                    if (File.Exists(newfilepath)) Process.Start(newfilepath);
                    else
                    {
                    }

                }

            }

        }
        [TestMethod]
        public  void GetUserInfo_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("app.service.example", "v1"), false);
            var user_profile = _serviceClient.GetUserInfoByLogin(_plusemail, _pluspassword);
            var user = user_profile.user;

        }

        [TestMethod]
        public  void CreateModelZip_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("app.service.example", "v1"),true);
            _AccessToken = "<access-token>";
            _ProjectId = "55dfcfdb33373000110b0000";
            List<ModelFormParam> mfp = new List<ModelFormParam>();
            mfp.Add(new ModelFormParam { Type = ModelFormType.NAME, Value = "new-model-names " + (new Random().Next(100)) });
            mfp.Add(new ModelFormParam { Type = ModelFormType.DESC, Value = "new-model-description CreateModelZip_Test" });
            mfp.Add(new ModelFormParam { Type = ModelFormType.FILE, Value = Path.Combine(GetDataFolderPath(), "ToUpload.ghzip") });

            var resp = _serviceClient.CreateModel(GetProjectToken(), mfp);

        }
        [TestMethod]
        public  void CreateModel_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("app.service.example", "v1"),true);
            _AccessToken = "<access-token>";
            _ProjectId = "55dfcfdb33373000110b0000";
            List<ModelFormParam> mfp = new List<ModelFormParam>();
            mfp.Add(new ModelFormParam { Type = ModelFormType.NAME, Value = "new-model-names " + (new Random().Next(100)) });
            mfp.Add(new ModelFormParam { Type = ModelFormType.DESC, Value = "new-model-description CreateModel_Test" });
            mfp.Add(new ModelFormParam { Type = ModelFormType.FILE, Value = Path.Combine(GetDataFolderPath(), "ToUpload.xml") });

            var resp = _serviceClient.CreateModel(GetProjectToken(), mfp);
        }

        [TestMethod]
        public  void CreateModelZip_S3_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("app.service.example", "v1"),true);
            _AccessToken = "<access-token>";
            _ProjectId = "55dfcfdb33373000110b0000";
            List<ModelFormParam> mfp = new List<ModelFormParam>();
            mfp.Add(new ModelFormParam { Type = ModelFormType.NAME, Value = "new-model-names " + (new Random().Next(100)) });
            mfp.Add(new ModelFormParam { Type = ModelFormType.DESC, Value = "new-model-description CreateModelZip_S3_Test" });
            mfp.Add(new ModelFormParam { Type = ModelFormType.FILE, Value = Path.Combine(GetDataFolderPath(), "ToUpload.ghzip") });

            var resp = _serviceClient.CreateModel_S3(GetProjectToken(), mfp);

        }
        [TestMethod]
        public  void CreateModel_S3_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("app.service.example", "v1"),true);
            _AccessToken = "<access-token>";
            _ProjectId = "55dfcfdb33373000110b0000";
            List<ModelFormParam> mfp = new List<ModelFormParam>();
            mfp.Add(new ModelFormParam { Type = ModelFormType.NAME, Value = "new-model-names " + (new Random().Next(100)) });
            mfp.Add(new ModelFormParam { Type = ModelFormType.DESC, Value = "new-model-description CreateModel_S3_Test" });
            mfp.Add(new ModelFormParam { Type = ModelFormType.FILE, Value = Path.Combine(GetDataFolderPath(), "ToUpload.xml") });

            var resp = _serviceClient.CreateModel_S3(GetProjectToken(), mfp);

        }

        [TestMethod]
        public  void UpdateModel_S3_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("app.service.example", "v1"),true);
            _AccessToken = "<access-token>";
            _ProjectId = "55dfcfdb33373000110b0000";
            _ModelId = "60a7117f164fa700b90c6178";

            List<ModelFormParam> mfp = new List<ModelFormParam>();
            mfp.Add(new ModelFormParam { Type = ModelFormType.NAME, Value = "new-model-names 3" });
            mfp.Add(new ModelFormParam { Type = ModelFormType.DESC, Value = "model-description-update unittest" });
            mfp.Add(new ModelFormParam { Type = ModelFormType.FILE, Value = Path.Combine(GetDataFolderPath(), "ToUpload.xml") });

            _serviceClient.UpdateModel_S3(GetModelToken(), mfp);

        }

        [TestMethod]
        public  void GetModel_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("app.service.example", "v1"),true);
            _serviceClient.GetModel(GetModelToken());
        }

        [TestMethod]
        public void GetProjects_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("app.service.example", "v1"),true);
            var projectinfo = _serviceClient.GetProjectInfos(new AccessToken { Token = _AccessToken });

            var projectnames = projectinfo.Select(p => p.NumberName).ToList<string>();
        }
        [TestMethod]
        public  void GetDisciplines_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("qa.customer.example", "v1"),true);
            _AccessToken = "<qa-access-token>";
            _ProjectId = "5b708691983f9d00819c532d";
            var disciplines_list = _serviceClient.GetDisciplineInfos(GetProjectToken());
        }
        [TestMethod]
        public  void GetModels_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("qa.customer.example", "v1"),true);
            _AccessToken = "<qa-access-token>";
            _ProjectId = "5b708691983f9d00819c532d";
            var models_list = _serviceClient.GetModelInfos(GetProjectToken());
        }
        [TestMethod]
        public  void GetProjectChanges_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("app.service.example", "v1"),false);

            var result1 = _serviceClient.GetProjectChanges(GetProjectToken(), "", "");

            var _changetime = "2020-10-13 01:16:34";
            var _plussecond = (DateTime.Parse(_changetime)).AddSeconds(1).ToString("yyyy-MM-dd HH:mm:ss");

            var result2 = _serviceClient.GetProjectChanges(GetProjectToken(), _changetime, "");
            var result3 = _serviceClient.GetProjectChanges(GetProjectToken(), _plussecond, "");

            var result4 = _serviceClient.GetProjectChanges(GetProjectToken(), "2017-12-04 07:00:00", "2017-12-05");
            var result5 = _serviceClient.GetProjectChanges(GetProjectToken(), "20100s101", "");

            var result6 = _serviceClient.GetProjectChanges(GetProjectToken(), "2017-12-05 01:00:00", "2017-12-05 02:00:00");
        }

        [TestMethod]
        public  void GetBimObjectLinks_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("app.service.example", "v1"),true);

            HttpStatusCode status = HttpStatusCode.NotFound;

            var link1 = _serviceClient.GetBimObjectLinks(GetProjectToken(), out status, 6000, GetModelToken(), true);
            var link2 = _serviceClient.GetBimObjectLinks(GetProjectToken(), out status, 6000);

            var _changetime = "2020-10-13 01:16:34";
        }
        [TestMethod]
        public  void GetBimObjectLinks_Timeout_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("app.service.example", "v1"),true);

            HttpStatusCode status = HttpStatusCode.NotFound;

            try
            {
                var link1 = _serviceClient.GetBimObjectLinks(GetProjectToken(), out status, 20, GetModelToken(), true);
                var link2 = _serviceClient.GetBimObjectLinks(GetProjectToken(), out status, 20);
            }
            catch (Exception ex)
            { 
            
            }

            if (status != HttpStatusCode.OK )
            {
                var notok = "not ok";
            }

            var _changetime = "2020-10-13 01:16:34";
        }
        [TestMethod]
        public  void GetEntries_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("app.service.example", "v1"),true);

            var result1 = _serviceClient.GetEntryInfos(GetProjectToken());
        }
        [TestMethod]
        public  void GetEntryviews_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("app.service.example", "v1"),true);

            var views = _serviceClient.GetViewInfos(GetProjectToken());

            foreach (var v in views)
            {
                var result1 = _serviceClient.GetEntryInfos_ByView(GetProjectToken(), v.system_name, true);
            }
        }



        [TestMethod]
        public void GetEntriesByView_Test()
        {
            List<KeyValuePair<string, string>> params_list = new List<KeyValuePair<string, string>>()
            {
                {new KeyValuePair<string,string>("include_properties[]", "type_name")},
                {new KeyValuePair<string,string>("include_properties[]", "family_name")},
                {new KeyValuePair<string,string>("include_properties[]", "category")},
                {new KeyValuePair<string,string>("include_properties[]", "short_description")},
                {new KeyValuePair<string,string>("include_properties[]", "level")}
            };

            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("app.service.example", "v1"), true);

            var view_name = "building_elements";
            var result1 = _serviceClient.GetEntryInfos_ByView(GetProjectToken(), view_name, true, params_list);

        }

        [TestMethod]
        public  void GetPropertySets_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("app.service.example", "v1"),true);

            var result1 = _serviceClient.GetPropertySets(GetProjectToken());
        }
        [TestMethod]
        public  void GetPropertySetsObject_Test()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("app.service.example", "v1"),true);

            var result = _serviceClient.GetPropertySetsObject(GetProjectToken());

            var glpn = result.GetGLPNbyRPN("Revit_Unique_Name");
            var rpnlist = result.GetGLPNListbyRPN("g-Value");
            var rpn = result.GetRPNbyGLPN("Test_Property_with_other_revit_name");
        }
        private ModelToken GetModelToken()
        {
            return new ModelToken { Token = _AccessToken, ProjectId = _ProjectId, ModelId = _ModelId };
        }

        private ProjectToken GetProjectToken()
        {
            return new ProjectToken { Token = _AccessToken, ProjectId = _ProjectId };
        }

        private string GetDataFolderPath()
        {
            string current_folderpath = AppDomain.CurrentDomain.BaseDirectory;
            string datafolderpath = Path.Combine(current_folderpath, "Data");
            return datafolderpath;
        }

        [TestMethod]
        public void TestGetCreationTasks()
        {
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("app.service.example", "v1"), true);

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11| SecurityProtocolType.Tls12;
                _ProjectId = "5f8be4a4a6b31800b9bbb082";
                var cnt = _serviceClient.getCreationTasks(GetProjectToken());
                string msg = string.Format("{0} CreationTask downloaded ", _serviceClient.creationTasks.Count);
                System.Console.WriteLine(msg);
            }
            catch (Exception ex)
            {
                string msg = string.Format("{0} , {1}", "TestGetCreationTasks", ex.Message);
                System.Console.WriteLine(msg);
            }

        }

        [TestMethod]
        public void TestDownloadCsvFilesByCreationTasks()
        {
            try
            {
                GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("app.service.example", "v1"), true);
                String projectId = "5e188425d0afec00036aa9ea";
                var cnt = _serviceClient.getCreationTasks(GetProjectToken());

                Environment.SpecialFolder folder = Environment.SpecialFolder.Personal;
                string downloadFolder = Environment.GetFolderPath(folder);

                List<string> downloadFileNames = null;
                String targetFileType = "journal";

                foreach (var task in _serviceClient.creationTasks)
                {
                    downloadFileNames = _serviceClient.downloadCsvByCreationTask(task, downloadFolder, targetFileType, GetProjectToken());
                    
                }
                string resultMsg = null;
                if (downloadFileNames != null) resultMsg = string.Format("{0} csv files downloaded ", downloadFileNames.Count);
                else resultMsg = "No csv file downloaded";
                System.Console.WriteLine(resultMsg);
            }
            catch (Exception ex)
            {
                string msg = string.Format("{0} , {1}", "DownloadCsvFilesByCreationTasks", ex.Message);
                System.Console.WriteLine(msg);
            }

        }

        [TestMethod]
        public void Test_downloadSharedParametersFileByCreationTask()
        {
            try
            {
                GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("app.service.example", "v1"), true);
                String projectId = "5e188425d0afec00036aa9ea";
                var cnt = _serviceClient.getCreationTasks(GetProjectToken());

               
                Environment.SpecialFolder folder = Environment.SpecialFolder.Personal;
                string downloadFolder = Environment.GetFolderPath(folder);

                List<string> downloadFileNames = null;
                String targetFileType = "journal";

                foreach (var task in _serviceClient.creationTasks)
                {
                    downloadFileNames = _serviceClient.downloadSharedParametersFileByCreationTask(task, downloadFolder, GetProjectToken());

                }
                string resultMsg = null;
                if (downloadFileNames != null) resultMsg = string.Format("{0} csv files downloaded ", downloadFileNames.Count);
                else resultMsg = "No csv file downloaded";
                System.Console.WriteLine(resultMsg);
            }
            catch (Exception ex)
            {
                string msg = string.Format("{0} , {1}", "Test_downloadSharedParametersFileByCreationTask", ex.Message);
                System.Console.WriteLine(msg);
            }

        }

        [TestMethod]
        public void CreateJournalEntries()
        {
            String projectId = "55dfcfdb33373000110b0000";

            String uploadFilePath = @"..\..\..\..\TestFiles\JournalEntriesCsvForImport1.csv";
            
            if (!File.Exists(uploadFilePath))
            {
                // this test can only pass when test file exists in the relative position
                Console.WriteLine("JournalEntriesCsvForImport1.csv not found");
            }

            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("app.service.example", "v1"), true);
            var projInfo = new ProjectToken { Token = _AccessToken, ProjectId = projectId};
            var result = _serviceClient.CreateJournalEntries(uploadFilePath, projInfo);
            Console.WriteLine("TestUploadFile result is : " + result);

        }


        [TestMethod]
        public void testPostJournalTaggingInfo()
        {
            String projectId = "59c33b8672356c007b000014";
            var projInfo = new ProjectToken { Token = _AccessToken, ProjectId = projectId};
            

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

            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("app.service.example", "v1"), true);
            var result = _serviceClient.PostJournalTaggingInfo(projInfo, journalTaggingInfo);
            Console.WriteLine("test result = " + result);

            //"{\"id\":\"5f946353151efec55fa2bc2a\"}"
            if (result != "failed")
            {
                GlassHouseClientServiceClient _serviceClient2 = new GlassHouseClientServiceClient(new ServiceParam("app.service.example", "v1"), true);
                String processId = result.Substring(result.IndexOf(':') + 1);
                int pos_id_start = processId.IndexOf('"');
                int pos_id_end = processId.LastIndexOf('"');
                processId = processId.Substring(pos_id_start + 1, pos_id_end - pos_id_start - 1);

                string result2 = _serviceClient2.QueryPostJournalTaggingInfoStatus(projInfo, processId);
                Console.WriteLine("Status for " + processId + " - " + result2);
            }

        }

        [TestMethod]
        public void testUploadFile2S3()
        {
            string projectId = "55dfcfdb33373000110b0000";
            string uploadFilePath = Path.Combine(GetDataFolderPath(), "ToUpload.ghzip");

            String uploadFile = Path.Combine(GetDataFolderPath(), "ToUpload.xml");
            ProjectToken projInfo = new ProjectToken { Token = _AccessToken, ProjectId = projectId };
            GlassHouseClientServiceClient _serviceClient = new GlassHouseClientServiceClient(new ServiceParam("app.service.example", "v1"), true);
            PresignedRequest_Result presignedRequestResult = _serviceClient.QueryPresignedRequestInfo(projInfo, "ToUpload.xml");
            if (presignedRequestResult.result == "succeeded")
            {
                var result = _serviceClient.UploadFile2S3(presignedRequestResult.presignedRequest, uploadFile);
                if (result != null)
                {
                    List<ModelFormParam> mfp = new List<ModelFormParam>();
                    mfp.Add(new ModelFormParam { Type = ModelFormType.NAME, Value = "new-model-names " + (new Random().Next(100)) });
                    mfp.Add(new ModelFormParam { Type = ModelFormType.DESC, Value = "new-model-description" });
                }
            }
            else
            {
                Console.Write(string.Format("QueryPresignedRequestInfo failed: {0}", presignedRequestResult.result));
            }
        }

    }
}
