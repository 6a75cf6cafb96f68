/*
 * Exports the open model to XML and then uploads the result, all driven from the dialog's Shown
 * event. The export runs through CommandUtility, whose ProgressInit/ProgressChanged events fill
 * the upper bar. If the export is not canceled, the file is either uploaded here with retries
 * (UploadProcess → StartUpload → client create or update calls, which fill the lower bar) or
 * handed to a separate uploader program through a JSON file. Static flags on CommandUtility
 * (IsExported, IsExportRunning, IsCanceled, IsUploadRunning) carry state to other code. The Cancel
 * button sets both the global cancel flag and IsStop, which the upload progress callback turns
 * into a client cancel.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Linq;
using Autodesk.Revit.DB;
using Toolkit.Logging;
using File = System.IO.File;

namespace FamilyExporter
{
    public partial class ExportingAndUploading : System.Windows.Forms.Form
    {
        /// <summary>
        /// Export utility whose progress events are bound in the constructor; the closed handler
        /// sets its IsStop.
        /// </summary>
        private CommandUtility _util;
        private long _viewId;
        /// <summary>
        /// One path serves as the export target, the upload file and the base name of the JSON
        /// parameters file; after an in-process upload it is deleted.
        /// </summary>
        private string _xmlFilePath;
        private List<Autodesk.Revit.DB.Category> _expCategories;
        private List<ElementId> _expElementIds;
        private List<ElementId> _expElementTypes;
        private ExportMethodType _exportMethodType;
        private CALVIRA.DocumentSettings _DocSettings;
        private GlassHouseClient.GlassHouseClientServiceClient _client;
        /// <summary>
        /// Chooses between creating a model from _modelName/_modelDesc/_disciplineId and updating
        /// _model with _disciplineIdsList.
        /// </summary>
        private bool _bNewModel;
        private string _disciplineId;
        private string _modelName;
        private string _modelDesc;
        /// <summary>
        /// Supplies the name and id for updates; when null, the name becomes "" and the model id a
        /// fresh GUID.
        /// </summary>
        private GlassHouseClient.ModelInfo _model;
        private List<string> _disciplineIdsList;
        /// <summary>
        /// True uploads inside this dialog with retries; false starts the external uploader
        /// program.
        /// </summary>
        private bool _uploadInProcess;
        private FamilyExporter.Views.frmSynchronize _parentWindow;
        /// <summary>
        /// Backing field for IsStop; set by Cancel and read on each upload progress callback.
        /// </summary>
        private bool _isStop;

        /// <summary>
        /// Build a dialog interacting with XML exportation with progress bar. 
        /// </summary>
        /// <param name="util">
        ///  export utility
        /// </param>
        /// <param name="viewId">
        ///  if the value is negative then export the whole model 
        ///  otherwise only the specfied view is exported.
        /// </param>
        /// <param name="filePath">
        ///  where the exported XML file will be saved.
        /// </param>
        /// <param name="categories">
        /// the categories which you prefer to export. You can use FilterUtility.GetExportingCategories(doc)
        ///  * to exclude the un-useful categories like camera, constraints etc.
        /// </param>
        public ExportingAndUploading(ref CommandUtility util, long viewId, string filePath, 
                                List<Autodesk.Revit.DB.Category> categories,
                                List<ElementId> ids = null, 
                                List<ElementId> types = null, ExportMethodType exportMethodType = ExportMethodType.All_model_object,
                                bool uploadInProcess = false,
                                CALVIRA.DocumentSettings docSettings = null, 
                                List<string> disciplineIdsList = null,
                                GlassHouseClient.GlassHouseClientServiceClient client = null,
                                bool newModel = false, GlassHouseClient.ModelInfo model = null,
                                string modelName = null, string modelDesc = null, string disciplineId = null)
        {
            // _util refers to the same utility object the caller passed in, so the event
            // subscriptions below attach to the caller's instance.
            _util = util;
            _viewId = viewId;
            _xmlFilePath = filePath;
            _expCategories = categories;
            _expElementIds = ids;
            _expElementTypes = types;
            _exportMethodType = exportMethodType;

            //Set dialong's attributes.
            InitializeComponent();
            xmlExpProgressBar.Visible = true;
            this.progBarHeadTxt.Text = " ... ";
            this.progBarHeadTxt.Visible = true;
            this.progBarTailTxt.Text = "";
            this.progBarTailTxt.Visible = true;

            //Bind handler to utility's events.
            _util.ProgressInit += new EventHandler<CommandUtility.CustomEventArgs>(util_ProgressInit);
            _util.ProgressChanged += new EventHandler<CommandUtility.CustomEventArgs>(util_ProgressChanged);

            // These flags are set before the form is shown; the finally block in the Shown handler
            // sets IsExported back to true.
            CommandUtility.IsExported = false;
            CommandUtility.IsExportRunning = true;

            progressBarUpload.Visible = true;
            UploadLabelProgress.Visible = true;
            // Placeholder text that client_ProgressInit replaces once an in-process upload begins.
            UploadLabelProgress.Text = "Upload will start after exporting...";

            _uploadInProcess = uploadInProcess;

            _DocSettings = docSettings;
            _disciplineIdsList = disciplineIdsList;

            _client = client;
            _bNewModel = newModel;
            _model = model;
            _modelName = modelName;
            _modelDesc = modelDesc;
            _disciplineId = disciplineId;
        }

        private void exportXMLForm_Load(object sender, EventArgs e)
        {
        }

        private void exportXMLForm_shown(object sender, EventArgs e)
        {
            try
            {
                // getProjectName returns null when there is no current document setting, which
                // gives the title "Export to  and upload".
                Text = $"Export to {getProjectName()} and upload";
                // Multi-file mode reads design-option and phase values from _DocSettings. If
                // _DocSettings is null here, the resulting exception is caught below and its
                // message is shown.
                var isMulti = CommandUtility.IsMultiXMLMode();
                var number = 0;
                if (isMulti)
                {
                    number = _util.OutPutXmlFiles(_xmlFilePath, _viewId, _expCategories, _expElementIds, _expElementTypes, _exportMethodType,
                        _DocSettings.DesignOptionMode, _DocSettings.SelectedPhaseFilterName, _DocSettings.SelectedPhaseName, _DocSettings.skipDesignOptionFilter, _DocSettings.skipPhasenFilter);
                    // A negative count marks the run as canceled, and that skips both upload paths
                    // below.
                    if (number < 0)
                    {
                        CommandUtility.IsCanceled = true;
                    }
                }
                else
                {
                    // Single-file mode always exports with No_Chunks, whatever method the caller
                    // chose.
                    _exportMethodType = ExportMethodType.No_Chunks;
                    number = _util.OutPutXmlFile(_xmlFilePath, _viewId, _expCategories, _expElementIds, _expElementTypes, _exportMethodType, 0);
                    if (number < 0)
                    {
                        CommandUtility.IsCanceled = true;
                    }
                }

                // A result of -2 means the export contained no objects. Since -2 is negative,
                // IsCanceled is already set, so the message is the only outcome.
                if (-2 == number)
                {
                    var message = "MODEL NOT UPLOADED!\r\n\r\nThe model export did not contain any objects, due to the current settings, and was thus not uploaded.";
                    

                    System.Windows.MessageBox.Show(message, "Export");
                }

                // Upload only runs when nothing canceled the export, either from the Cancel button
                // or from a negative export count.
                if (!CommandUtility.IsCanceled && _uploadInProcess)
                    UploadProcess();
                else if (!CommandUtility.IsCanceled)
                    UploadInAnotherProcess();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs after success, failure or cancel alike, so the dialog always closes once
                // the Shown work is finished.
                CommandUtility.IsExported = true;
                Close();
            }
        }

        void util_ProgressInit(object sender, CommandUtility.CustomEventArgs e)
        {
            // Value is set before Maximum. With Current 0 and Total 250, the tail text reads "0 of
            // 250 objects".
            this.xmlExpProgressBar.Value = e.Current;
            this.xmlExpProgressBar.Maximum = e.Total;
            this.progBarTailTxt.Text = this.xmlExpProgressBar.Value.ToString() + " of " + this.xmlExpProgressBar.Maximum.ToString() + " objects";
        }

        void util_ProgressChanged(object sender, CommandUtility.CustomEventArgs e)
        {
            // The head text comes from a static name kept by CommandUtility. categoryInfo shows,
            // for example, "Category 3 of 12" when the utility reports index 3 and 12 categories
            // were passed in.
            this.progBarHeadTxt.Text = CommandUtility.current_category_name;
            this.categoryInfo.Text = string.Format("{0} {1} of {2}", "Category", _util.GetCurrentCategoryIndex(), _expCategories.Count);
            if (this.xmlExpProgressBar.Value > 0)
                this.xmlExpProgressBar.Visible = true;
            this.xmlExpProgressBar.Value = e.Current;

            this.progBarTailTxt.Text = this.xmlExpProgressBar.Value.ToString() + " of " + this.xmlExpProgressBar.Maximum.ToString() + " objects";
        }

        /// <summary>
        /// update the indicator once the form is closed.
        /// </summary>
        void closed_handler(object sender, EventArgs e)
        {
            // Clears the running flag and raises the utility's stop flag whenever the form closes,
            // whether from Cancel, after upload, or from the Shown finally block.
            CommandUtility.IsExportRunning = false;
            _util.IsStop = true;
        }

        /// <summary>
        /// for canceling the exporting directly.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // The global flag stops WaitForFile and suppresses the upload in the Shown handler.
            // IsStop makes the next upload progress callback cancel the REST client.
            CommandUtility.IsCanceled = true;
            IsStop = true;
            Close();
        }

        private string getProjectName()
        {
            // Stays null when GHSettings has no current document setting.
            string projectName = null;

            if (CALVIRA.GHSettings.Instance.CurrentDocSetting != null)
            {
                CALVIRA.DocumentSettings ds = CALVIRA.GHSettings.Instance.CurrentDocSetting;
                projectName = ds.ProjectInfo.NumberName;
            }
            return projectName;
        }
        public bool IsStop
        {
            get { return _isStop; }
            set { _isStop = value; }
        }

        /// <summary>
        /// has this file generated by exporting been a acessible. to make sure whether this file exists or not.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static bool IsFileReady(string filename)
        {
            // If the file can be opened for exclusive access it means that the file
            // is no longer locked by another process.
            try
            {
                // FileShare.None makes the open fail while any other handle is open. The result is
                // true only if the open succeeds and the file is non-empty, so an empty, missing
                // or locked file gives false.
                using (FileStream inputStream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.None))
                    return inputStream.Length > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Wait for a file to become unlocked, or the timeout to expire
        /// </summary>
        /// <param name="filename">file to wait for</param>
        /// <param name="timeout">timeout as a number of checks, 500 ms apart</param>
        /// <returns>true if this file is accessible now, otherwise false</returns>
        public static bool WaitForFile(string filename, long timeout = 12000)
        {
            // Each failed check adds one to i and sleeps 500 ms. The loop gives up after i exceeds
            // timeout, or at once on cancel. With the default 12000, that is about 12001 sleeps,
            // roughly 100 minutes.
            bool isReady = true;
            long i = 0;
            while (!IsFileReady(filename))
            {
                i++;
                IsFileReady(filename);
                System.Threading.Thread.Sleep(500);
                if (CommandUtility.IsCanceled || i > timeout)
                {
                    isReady = false;
                    break;
                }
            }
            return isReady;
        }

        /// <summary>
        /// uploading with progress bar.
        /// </summary>
        public string StartUpload()
        {
            // Cleared only by CloseForm, which UploadProcess calls after success or after the user
            // declines a retry.
            CommandUtility.IsUploadRunning = true;
           
            string errorInfo = null;
            // May be null. The token builders below then throw, and UploadProcess catches that as
            // a failed attempt.
            var currentProjectInfo = CALVIRA.GHSettings.Instance.CurrentDocSetting?.ProjectInfo;

            // Waits until the exporter has released the XML file and it has content. If the wait
            // fails, a non-null message is returned, which counts as a failed attempt.
            bool isFileReady = WaitForFile(_xmlFilePath);
            if (!isFileReady)
            {
                errorInfo = "Nothing has been synced with the Glasshouse project. - the data is not ready";
                return errorInfo;
            }

            // A new model is sent as name, description and file form parameters, plus one
            // discipline_ids entry if a discipline was chosen.
            if (_bNewModel)
            {
                var fileparams = new System.Collections.Generic.List<GlassHouseClient.ModelFormParam>();
                fileparams.Add(new GlassHouseClient.ModelFormParam() { Type = GlassHouseClient.ModelFormType.name, Value = _modelName });
                fileparams.Add(new GlassHouseClient.ModelFormParam() { Type = GlassHouseClient.ModelFormType.description, Value = _modelDesc });
                fileparams.Add(new GlassHouseClient.ModelFormParam() { Type = GlassHouseClient.ModelFormType.file, Value = _xmlFilePath });
                if (_disciplineId != null)
                {
                    fileparams.Add(new GlassHouseClient.ModelFormParam() { Type = GlassHouseClient.ModelFormType.discipline_ids, Value = _disciplineId });
                }
                GlassHouseClient.Token.ProjectToken newProjectToken = new GlassHouseClient.Token.ProjectToken()
                {
                    Token = CALVIRA.GHSettings.Instance.GetDecodedApiKey(),
                    ProjectId = currentProjectInfo.id
                };

                // The two callbacks drive the upload bar and give the Cancel button a way to stop
                // the transfer.
                var result = _client.CreateModel_S3(newProjectToken, fileparams, client_ProgressInit, client_ProgressChanged);
                // Success is a blank error message. If the call succeeds but _DocSettings is null,
                // the else branch copies the blank message, so the caller still treats it as
                // success.
                if (string.IsNullOrWhiteSpace(result.ErrorMessage) && _DocSettings != null)
                {
                    _DocSettings.Model = new GlassHouseClient.ModelInfo(result);
                    _DocSettings.ToUpdateModel = true;
                }
                else
                {
                    errorInfo = result.ErrorMessage;
                }
            }
            else
            {                                                               
                // For an update, the description is replaced by a generated "updated by" comment.
                string comment = UpdateComment();
                var fileparams = new System.Collections.Generic.List<GlassHouseClient.ModelFormParam>();
                fileparams.Add(new GlassHouseClient.ModelFormParam() { Type = GlassHouseClient.ModelFormType.name, Value = _model?.name ?? "" });
                fileparams.Add(new GlassHouseClient.ModelFormParam() { Type = GlassHouseClient.ModelFormType.description, Value = comment });
                fileparams.Add(new GlassHouseClient.ModelFormParam() { Type = GlassHouseClient.ModelFormType.file, Value = _xmlFilePath });

                // Adds one discipline_ids parameter per id, so two ids give two separate entries.
                if (_disciplineIdsList != null)
                {
                    foreach (var id in _disciplineIdsList)
                    {
                        fileparams.Add(new GlassHouseClient.ModelFormParam() { Type = GlassHouseClient.ModelFormType.discipline_ids, Value = id });

                    }
                }

                GlassHouseClient.Token.ModelToken newModelToken = new GlassHouseClient.Token.ModelToken()
                {
                    Token = CALVIRA.GHSettings.Instance.GetDecodedApiKey(),
                    ProjectId = currentProjectInfo.id,
                    ModelId = _model?.id ?? System.Guid.NewGuid().ToString()
                };
                var result = _client.UpdateModel_S3(newModelToken, fileparams, client_ProgressInit, client_ProgressChanged);
                if (!string.IsNullOrWhiteSpace(result.ErrorMessage))
                {
                    errorInfo = result.ErrorMessage;
                }

                // Set whether or not the update reported an error.
                if (_DocSettings != null)
                {
                    _DocSettings.ToUpdateModel = true;
                }
            }

            // Raised after both create and update, so settings are refreshed even when errorInfo
            // is set.
            if (FamilyExporter.Command.CommandSynchronize.s_exEvent4UpdateSettings != null)
            {
                FamilyExporter.Command.CommandSynchronize.s_exEvent4UpdateSettings.Raise();
            }

            // Null or blank means success to UploadProcess; any other text is treated as a failure
            // and retried.
            return errorInfo;     
        }
        /// <summary>
        /// Produces "&lt;model name&gt;\r\n Updated by &lt;user&gt; on &lt;machine&gt; at &lt;local
        /// time&gt;", with the name "" when _model is null.
        /// </summary>
        private string UpdateComment() => string.Format("{0}\r\n Updated by {1} on {2} at {3}", _model?.name ?? "", CALVIRA.GHSettings.Instance.GetDecodedUserName(),
            System.Environment.MachineName, System.DateTime.Now);

        /// <summary>
        /// Hands the exported file to the uploader program (UploadProcess.exe beside this
        /// assembly) with a JSON file of UploadParameters, and has the settings saved.
        /// </summary>
        private void UploadInAnotherProcess()
        {
            var parameters = new CALVIRA.UploadParameters
            {
                sServer = CALVIRA.GHSettings.Instance.Server,
                sApiVersion = CALVIRA.GHSettings.Instance.ApiVersion,
                isNewModel = _bNewModel,
                modelName = _bNewModel ? _modelName : _model?.name ?? "",
                modelDesc = _bNewModel ? _modelDesc : UpdateComment(),
                xmlFilePath = _xmlFilePath,
                disciplineId = _disciplineId,
                projId = CALVIRA.GHSettings.Instance.CurrentDocSetting?.ProjectInfo.id,
                accessToken = CALVIRA.GHSettings.Instance.GetDecodedApiKey(),
                modelId = _model?.id,
                strdisciplineIds = _disciplineIdsList == null ? null : string.Join(",", _disciplineIdsList)
            };
            // The parameters file sits beside the XML, e.g. "C:\out\model.xml" gives
            // "C:\out\model.xml.json".
            string parametersFile = _xmlFilePath + ".json";
            using (FileStream stream = File.Create(parametersFile))
                new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(CALVIRA.UploadParameters)).WriteObject(stream, parameters);
            // The path is quoted so spaces survive as one argument. The uploader is started
            // without waiting, and the XML file is not deleted here.
            System.Diagnostics.Process.Start(Path.Combine(Path.GetDirectoryName(typeof(ExportingAndUploading).Assembly.Location), "UploadProcess.exe"), "\"" + parametersFile + "\"");
            FamilyExporter.Command.CommandSynchronize.s_exEvent4UpdateSettings?.Raise();
        }

        /// <summary>
        /// Sets only the maximum. DoEvents repaints the dialog while the upload call runs inside
        /// the Shown handler.
        /// </summary>
        private void client_ProgressInit(object sender, RestClient.RestServiceClient.CustomEventArgs e)
        {
            var fileName = Path.GetFileName(_xmlFilePath);
            progressBarUpload.Maximum = e.Total;
            UploadLabelProgress.Text = $"About to upload {fileName}";
            System.Windows.Forms.Application.DoEvents();
        }
        private void client_ProgressChanged(object sender, RestClient.RestServiceClient.CustomEventArgs e)
        {
            // Values are shown as whole KB using integer division, so 5000 of 10240 reads "4 of 10
            // KB".
            progressBarUpload.Value = e.Current;
            var fileName = Path.GetFileName(_xmlFilePath);

            int currentSize = progressBarUpload.Value / 1024;
            int totalSize = progressBarUpload.Maximum / 1024;
            UploadLabelProgress.Text = $"Uploading {fileName} in progress, {currentSize} of {totalSize} KB";
            // Cancellation is checked only at progress callbacks. DoEvents below lets a Cancel
            // click be handled, so IsStop can change between callbacks.
            if (sender is RestClient.RestServiceClient rc)
            {
                if (IsStop)
                {
                    rc.Canceled = true;
                }

            }
            System.Windows.Forms.Application.DoEvents();

            if (progressBarUpload.Value > 0)
            {
                UploadLabelProgress.Visible = true;
                this.BringToFront();
            }

        }

        

        /// <summary>
        /// Tries StartUpload up to three times without asking. After the third failure, the user is
        /// asked: Yes resets the count for three more tries, and No deletes the XML and closes.
        /// Success also deletes the XML and closes.
        /// </summary>
        private void UploadProcess()
        {    

            string errorMsg = null;
            bool isSuccessful = false;
            int tryTimes = 3;
            int triedTimes = 0;
            GHLogUtil.WriteLog($"Uploading {_xmlFilePath}:");
            while (!isSuccessful)
            {
                try
                {
                    // The attempt is counted before the call, so attempts 1 and 2 fail silently
                    // and the prompt appears after attempt 3.
                    triedTimes++;
                    GHLogUtil.WriteLog($"start... {triedTimes}");
                    errorMsg = StartUpload();
                    GHLogUtil.WriteLog($"errorMsg: {errorMsg}");
                }
                catch (Exception ex)
                {
                    // Exceptions, such as a missing project info or a client failure, become the
                    // error text, so they are retried like returned errors.
                    errorMsg = ex.Message;
                    GHLogUtil.WriteLog($"exception StackTrace:{ex.StackTrace}");
                    GHLogUtil.WriteLog($"exception message:{errorMsg}");
                }
                if (string.IsNullOrWhiteSpace(errorMsg))
                {
                    isSuccessful = true;
                    System.Windows.MessageBox.Show("The model has been synced with the Glasshouse project.");
                    if (File.Exists(_xmlFilePath))
                    {
                        File.Delete(_xmlFilePath);
                    }
                    GHLogUtil.WriteLog($"The model has been synced with the Glasshouse project.[after {triedTimes} tries]");
                    CloseForm();
                }
                else
                {
                    if (triedTimes < tryTimes)
                    {
                        continue;
                    }
                    else
                    {
                        string caption = "Upload Error";
                        MessageBoxButtons buttons = MessageBoxButtons.YesNo;

                        string promptMsg = $"{errorMsg}. Would you like to upload it again?";
                        DialogResult result = MessageBox.Show(promptMsg, caption, buttons);
                        if (result != DialogResult.Yes)
                        {
                            // Setting the success flag here only ends the loop; no upload took
                            // place.
                            isSuccessful = true; //cancell anyway
                            if (File.Exists(_xmlFilePath))
                            {
                                File.Delete(_xmlFilePath);
                            }
                            GHLogUtil.WriteLog($"reupload canceled - The model has not been synced with the Glasshouse project. [after {triedTimes} tries]");
                            CloseForm();
                        }
                        else
                        {
                            // Resetting to 0 grants another full set of three attempts before the
                            // next prompt.
                            triedTimes = 0;
                        }
                    }
                }
            }
        }

        private void CloseForm()
        {
            // Clears the upload flag before closing. The Shown handler's finally block then calls
            // Close again after UploadProcess returns.
            CommandUtility.IsUploadRunning = false;
            Close();
        }
    }
}
