/*
 * Runs an export from Revit that is driven by a config file rather than by dialogs. The config
 * file under the shared application-data folder names the model to open, the upload folder and a
 * route key. Execute opens that model, loads its settings and checks the login, then Export writes
 * the selected categories to an XML file and uploads it as a new model through the API client.
 * Progress from the XML writer and from the upload is throttled by one shared TimeInterval and is
 * forwarded to a ProgressIndicatorAdapter only when a route key could be read. The outcome is
 * written as JSON to export-result.json in the user's documents folder.
 */
#region Namespaces
using System;
using System.IO;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.UI.Events;

using GlassHouseClient;
using GlassHouseClient.Token;
using RestClient;
using lfAuthentication;
using System.Windows.Forms;
using FamilyExporter;
using System.Linq;
#endregion

namespace FamilyExporter
{
    /// <summary>
    /// Wraps a ProgressIndicator whose channel name is built from a route key, so this command and
    /// the process that launched it refer to the same progress channel.
    /// </summary>
    public class ProgressIndicatorAdapter
    {
        public ProgressIndicator.ProgressIndicator m_progressIndicator;
        private const string routeKey_prefix = "CACHE_APPRUNNING_";
        public int routeKey { get; set; }
        internal ProgressIndicatorAdapter(int rKey)
        {
            routeKey = rKey;
            InitProgressIndicator();
        }
        public void InitProgressIndicator()
        {
            // The channel name is the prefix followed by the key, so a route key of 17 gives
            // CACHE_APPRUNNING_17.
            m_progressIndicator = new ProgressIndicator.ProgressIndicator(ProgressIndicatorAdapter.routeKey_prefix + routeKey.ToString(), 60, null);//time out after 60 seconds    
        }
        public void UpdateStage(string stageName, string currentState)
        {
            m_progressIndicator.UpdateStage(stageName, currentState);
        }
    }
}

namespace UILessExporter
{
    using GH = CALVIRA;

    /// <summary>
    /// Result record serialized by SaveResult; only the members marked DataMember take part in the
    /// JSON.
    /// </summary>
    [DataContract]
    internal class ExportResult
    {
        [DataMember]
        public int reqId { get; set; }
        [DataMember]
        public int resultVal { get; set; }
        [DataMember]
        public string resultStr { get; set; }

        public ExportResult()
        {
        }
    }

    [TransactionAttribute(TransactionMode.Manual)]
    [RegenerationAttribute(RegenerationOption.Manual)]
    public class UILessExport : IExternalCommand, Autodesk.Revit.UI.IExternalCommandAvailability
    {
        public string baseDir = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        private ExportResult expResult = new ExportResult();
        private string resultFileName = "export-result.json";

        private GH.DocumentSettings _DocSettings;
        private CommandUtility util;
        private List<string> allLinesText;
        private Document _doc;
        private ProgressIndicatorAdapter _progressIndicatorAdapter;
        /// <summary>
        /// These paths are static and are set once by the static constructor below, because every
        /// instance reads the same shared lfaddinManager folder.
        /// </summary>
        private static string basePath;
        private static string configPath;
        private static string placeholder;
        private TimeInterval m_timeInterval;

        static UILessExport()
        {
            // the following .lfaddin files are created by ProgresIndicator Server.
            basePath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + "lfaddinManager";
            configPath = basePath + Path.DirectorySeparatorChar + "lfaddinConfig.lfaddin";
            placeholder = basePath + Path.DirectorySeparatorChar + "placeholder.rvt";
        }
        /// <summary>
        /// Returns the integer on the config file's last line, or -1 after showing a message box.
        /// An unreadable file or an empty one, where Last throws, takes the catch branch.
        /// </summary>
        public int ReadRouteKey ()
        {
            int routeKey = -1;

            try
            {
                // Read the value encoded in the last line of the config file
                var lastLine = File.ReadLines(configPath).Last();
                
                if (Int32.TryParse(lastLine, out int tmpRouteKey))
                    routeKey = tmpRouteKey;
                else
                {
                    System.Windows.Forms.MessageBox.Show("last line in lfaddinConfig.lfaddin is not a number!");
                }
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("lfaddinConfig.lfaddin is missing!", "Read file failed");
            }
            

            return routeKey;
        }

        
        /// <summary>
        /// Each early return below stores the reason in expResult.resultStr and writes the result
        /// file before returning Failed or Cancelled. The steps run in this order: config check,
        /// model check, open model, route key, placeholder, settings, login, export, close.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // ProgressIndicatorAdapter is a class that maps about request number to route key
            // a route key is specified in lfaddinConfig.lfaddin which is created by ProgressIndicator server
            // On the other hand, ProgressIndicator writes progress to file named (CACHE + code)
            // so in this addin we map between those two for the communication to continue

            var app = commandData.Application.Application;
            app.DocumentOpened += new EventHandler<Autodesk.Revit.DB.Events.DocumentOpenedEventArgs>(application_DocumentOpened);

            allLinesText = File.ReadAllLines(configPath).ToList();
            if(allLinesText.Count < 4)
            {
                message = "there are not sufficient parameters (4)";
                expResult.resultStr = message;
                SaveResult(expResult, resultFileName);
                return Result.Failed;
            }
            // With lines jobA, out, model.rvt, 17, this gives basePath\jobA\model.rvt.
            string modelPath = basePath + Path.DirectorySeparatorChar + allLinesText[0] + Path.DirectorySeparatorChar + allLinesText[2];
            if (!System.IO.File.Exists(modelPath))
            {
                message = string.Format("Input file {0} not found.", modelPath);
                expResult.resultStr = message;
                SaveResult(expResult, resultFileName);
                return Result.Failed;
            }

            // _doc keeps the opened model even after the placeholder becomes active below, so
            // settings and export still act on this model.
            _doc = commandData.Application.OpenAndActivateDocument(modelPath).Application.ActiveUIDocument.Document;
            if (_doc == null)
            {
                message = string.Format("Cannot get a valid Document object from file {0}.", modelPath);
                expResult.resultStr = message;
                SaveResult(expResult, resultFileName);
                return Result.Failed;
            }

            util = new CommandUtility(commandData);
            int routeKey = ReadRouteKey();
            // When the key is -1 no adapter is created, and every later progress call through the
            // null-conditional operator does nothing.
            if (routeKey != -1)
            {
                _progressIndicatorAdapter = new ProgressIndicatorAdapter(routeKey);
            }

            // activate the placeholder document
            commandData.Application.OpenAndActivateDocument(placeholder);
            if (commandData.Application.ActiveUIDocument == null)
            {
                expResult.resultStr = "Canceled";
                SaveResult(expResult, resultFileName);
                return Result.Cancelled;
            }
            // Settings are loaded for the model document, not for the active placeholder, in
            // silent mode.
            if (!GH.GHSettings.LoadSettings(null, _doc, GH.LoadingType.Silent))
            {
                expResult.resultStr = "Load settings failed";
                SaveResult(expResult, resultFileName);
                return Result.Failed;
            }
            if (!Utils.CheckIsLoggedIn())
            {
                expResult.resultStr = "Canceled";
                SaveResult(expResult, resultFileName);
                return Result.Cancelled;
            }

            _DocSettings = GH.GHSettings.Instance.CurrentDocSetting;
            // Export gives 1 only when the model was written and created on the server.
            bool exported = Export(true) == 1;
            // The model is closed before the result is saved, whether or not the export succeeded.
            _doc.Close();
            expResult.resultStr = exported ? "Succeedded" : "Export failed";
            SaveResult(expResult, resultFileName);
            return exported ? Result.Succeeded : Result.Failed;
        }
        
        public void application_DocumentOpened(object sender, Autodesk.Revit.DB.Events.DocumentOpenedEventArgs args)
        {
        }
        private int Export(bool bUploadInAnotherProcess = false)
        {

            string selectedCategories = "";
            // The same interval object throttles XML-writing progress first, then upload progress
            // after Reset.
            m_timeInterval = new TimeInterval(2);
            // Format: ",,[category_name,]+,"
            if (_DocSettings != null && _DocSettings.CategoriesList != null && _DocSettings.CategoriesList.Count > 0)
            {
                // The categories are wrapped in commas so that each name can be matched as
                // ",Name,". For example, Walls and Doors give ",Walls,Doors,", and a category
                // named Wall does not match inside ",Walls,".
                selectedCategories = "," + _DocSettings.CategoriesList.ToSingleString(',') + ",";
            }

            List<Category> categories = util.CollectCategoryInfo();

            // Filter category list to get selected categories
            var selection = new List<Category>();
            foreach (var category in categories)
            {
                if (selectedCategories.Contains("," + category.Name + ","))
                    selection.Add(category);
            }

            if (!string.IsNullOrEmpty(selectedCategories))
            {
            // Drops the trailing comma: ",Walls,Doors," becomes ",Walls,Doors", which Split turns
            // into an empty entry, Walls and Doors.
            selectedCategories = selectedCategories.Substring(0, selectedCategories.Length - 1);
            }

            var filePath = "test.xml";
            _DocSettings.CategoriesList = selectedCategories.Split(',').ToList();
            _DocSettings.XmlFilePath = allLinesText[1] + "\\" + filePath;
            _DocSettings.ExportToFile = true;

            AccessToken accessToken = GH.GHSettings.Instance.GetAccessToken();

            // Instantiate API client.
            GlassHouseClientServiceClient client = new GlassHouseClientServiceClient(new ServiceParam(GH.GHSettings.Instance.Server, GH.GHSettings.Instance.ApiVersion), true);

            // get current loaded project
            GlassHouseClient.ProjectInfo project = GH.GHSettings.Instance.CurrentDocSetting.ProjectInfo;
            _DocSettings.ProjectInfo = project;
            // Records the category string for this project in the global settings, keyed by
            // project id.
            GH.GHSettings.Instance.Categories[project.id].CategoriesToExport = selectedCategories;

            // Property sets are fetched into a static field on CommandUtility before the XML is
            // written, so the writer can read them.
            CommandUtility.property_sets = client.GetPropertySetsObject(GetProjectToken(project));

            var r = new Random();
            int rndNumber = r.Next();
            // A random number keeps model names, and therefore XML file names, from repeating
            // between runs, for example "new model 123456".
            string modelName = string.Format("new model {0}", rndNumber);
            // create a new path that points to upload folder
            string uploadPath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + 
                                Path.DirectorySeparatorChar +
                                "lfaddinManager" +
                                Path.DirectorySeparatorChar +
                                allLinesText[1];
            if (!System.IO.Directory.Exists(uploadPath))
            {
                var dirInfo = System.IO.Directory.CreateDirectory(uploadPath);
                if (dirInfo == null)
                    return -1;
            }

            filePath = uploadPath + Path.DirectorySeparatorChar + String.Format("{0}.xml", modelName);
            // do the export
            if (!Export(filePath, selection))
                return -1;
            // A completed Export Data stage is reported only after the XML write returned true.
            _progressIndicatorAdapter?.m_progressIndicator.UpdateStage("Export Data", 100);

            // Progress Settings
            m_timeInterval.Reset();

            // The handlers are attached after the XML export, so only upload progress reaches
            // client_ProgressChanged.
            client.RequestProgressChanged += new EventHandler<RestServiceClient.CustomEventArgs>(client_ProgressChanged);
            client.RequestProgressInit += new EventHandler<RestServiceClient.CustomEventArgs>(client_ProgressInit);

            // Upload xml file
            var modelFormParams = new List<ModelFormParam>();
            modelFormParams.Add(new ModelFormParam { Type = ModelFormType.name, Value = modelName });
            modelFormParams.Add(new ModelFormParam { Type = ModelFormType.description, Value = "test" });
            modelFormParams.Add(new ModelFormParam { Type = ModelFormType.file, Value = filePath });

            var discipline = new DisciplineInfo { created_at = "", id = "test", name = "test", is_all = true };
            modelFormParams.Add(new ModelFormParam { Type = ModelFormType.discipline_ids, Value = discipline.id });

            // Create a new model
            CreateModelResponse response = client.CreateModel_S3(GetProjectToken(project), modelFormParams);

            // An empty or whitespace ErrorMessage is treated as success. The new model is then
            // stored in the document settings and flagged for update, and otherwise the progress
            // indicator is ended with the server's error text.
            if (string.IsNullOrWhiteSpace(response.ErrorMessage))
            {
                _DocSettings.Model = new ModelInfo(response);
                _DocSettings.ToUpdateModel = true;
                _progressIndicatorAdapter?.m_progressIndicator.UpdateStage("Sync Data", 100);
            }
            else
            {
                _progressIndicatorAdapter?.m_progressIndicator.End(response.ErrorMessage);
                return -1;
            }

            return 1;
        }

        private void client_ProgressInit(object sender, RestServiceClient.CustomEventArgs e)
        {
        }

        /// <summary>
        /// Integer percentage, for example 37 of 120 gives 3700 / 120 = 30. The update is sent only
        /// when the shared interval reports that it has been reached.
        /// </summary>
        private void client_ProgressChanged(object sender, RestServiceClient.CustomEventArgs e)
        {
            int percentage = (100 * e.Current) / e.Total;
            

            if (m_timeInterval.isIntervalReached(DateTime.Now))
            {
                _progressIndicatorAdapter?.UpdateStage("Sync Data", percentage + "%");
            }
        }

        /// <summary>
        /// The same throttled percentage as for the upload, reported under the Export Data stage
        /// while the XML is written.
        /// </summary>
        private void xmlExporter_ProgressChanged(object sender, InstanceExporter.CustomEventArgs e)
        {
            if(_progressIndicatorAdapter != null)
            {
                int percentage = (100 * e.Current) / e.Total;
                if (m_timeInterval.isIntervalReached(DateTime.Now))
                {
                    _progressIndicatorAdapter.UpdateStage("Export Data", percentage + "%");
                }
            }
        }

        private bool Export(string xmlFilePath, List<Category> selectedCategories)
        {
            // A viewId of -1 is passed unless ExportCateViewType is 1, in which case only the
            // document's current view id is passed to the writer.
            long viewId = -1;
            if (_DocSettings.ExportCateViewType == 1)
                viewId = _DocSettings.CurrentViewId;
            // Exceptions from the XML writer are printed and give false, so nothing is uploaded.
            try
            {
                util.OutPutXmlFile_uiless(xmlFilePath, viewId, selectedCategories, xmlExporter_ProgressChanged, _DocSettings.DesignOptionMode);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Pairs the decoded API key with the project id, and it is built fresh for each client
        /// call.
        /// </summary>
        private ProjectToken GetProjectToken(GlassHouseClient.ProjectInfo project)
        {
            var projectToken = new ProjectToken();
            projectToken.Token = GH.GHSettings.Instance.GetDecodedApiKey();
            projectToken.ProjectId = project.id;

            return projectToken;
        }

        private ModelToken GetModelToken(GlassHouseClient.ProjectInfo project, ModelInfo model)
        {
            ModelToken modelToken = new ModelToken();
            modelToken.Token = GH.GHSettings.Instance.GetDecodedApiKey();
            modelToken.ProjectId = project.id;
            modelToken.ModelId = model.id;

            return modelToken;
        }

        /// <summary>
        /// The result file is placed in the user's documents folder, and File.CreateText replaces
        /// any file already there.
        /// </summary>
        private void SaveResult(ExportResult res, string filePath)
        {
            filePath = baseDir + Path.DirectorySeparatorChar + filePath;
            using (System.IO.StreamWriter file = System.IO.File.CreateText(filePath))
            {
                file.Write(RestServiceClient.GetJSONFromObject(res));
            }
        }

        /// <summary>
        /// Returns true in every case, so the ribbon button stays enabled even when no document is
        /// open, which Execute needs because it opens the model itself.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }

    }
}
