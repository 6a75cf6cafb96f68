/*
 * Uploads an exported XML file, either creating a new model or updating an existing one, and shows
 * upload progress. The Load handler calls StartUpload, and any exception it throws appears in a
 * message box. StartUpload hooks the client's progress events, builds a list of form parameters
 * (name, description, file and discipline ids), sends it with CreateModel or UpdateModel, and
 * records the result in the document settings. It then deletes the XML file, raises the
 * settings-update event and closes. The Cancel button sets IsStop, and the progress handler passes
 * that on to the client as Canceled at its next report.
 */
using FamilyExporter.AddinUtility;
using FamilyExporter.Command;
using FamilyExporter.Logging;
using FamilyExporter.Settings;
using CALVIRA;
using GlassHouseClient;
using GlassHouseClient.Token;
using RestClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Windows.Forms;

namespace FamilyExporter.Views
{
    public partial class UploadForm : Form
    {
        /// <summary>
        /// Passed in by ref and stored. StartUpload writes Model and ToUpdateModel on it.
        /// </summary>
        private CALVIRA.DocumentSettings _DocSettings;
        private GlassHouseClientServiceClient _client;
        private string _xmlFilePath;
        /// <summary>
        /// Picks the create branch when true and the update branch when false. The update branch
        /// reads _model and _disciplineIdsList without null checks.
        /// </summary>
        private bool _bNewModel;
        private System.Windows.Controls.ComboBoxItem _selectedDisc;
        private string _modelName;
        private string _modelDesc;
        private ModelInfo _model;
        private List<string> _disciplineIdsList;
        private bool _isStop;

        /// <summary>
        /// Set by cancel_Click and read in client_ProgressChanged.
        /// </summary>
        public bool IsStop
        {
            get { return _isStop; }
            set { _isStop = value; }
        }

        public UploadForm(ref CALVIRA.DocumentSettings docSettings, GlassHouseClientServiceClient client, string xmlFilePath,
            bool bNewModel, System.Windows.Controls.ComboBoxItem selectedDisc, string modelName, string modelDesc,
            ModelInfo model, List<string> disciplineIdsList)
        {
            _DocSettings = docSettings;
            _client = client;
            _xmlFilePath = xmlFilePath;
            _bNewModel = bNewModel;
            _selectedDisc = selectedDisc;
            _modelName = modelName;
            _modelDesc = modelDesc;
            _model = model;
            _disciplineIdsList = disciplineIdsList;

            InitializeComponent();
        }

        public void StartUpload()
        {
            // show the progress bar
            _client.RequestProgressChanged += client_ProgressChanged;
            _client.RequestProgressInit += client_ProgressInit;

            // This is null when there is no current document setting. projInfo.id then throws, and
            // UploadForm_Load catches and shows the exception.
            ProjectInfo projInfo = GHSettings.Instance.CurrentDocSetting?.ProjectInfo;
            bool synced = true;
            if (_bNewModel)
            {
                List<ModelFormParam> postData = new List<ModelFormParam>();
                postData.Add(new ModelFormParam { Type = ModelFormType.name, Value = _modelName });
                postData.Add(new ModelFormParam { Type = ModelFormType.description, Value = _modelDesc });
                postData.Add(new ModelFormParam { Type = ModelFormType.file, Value = _xmlFilePath });
                // A new model gets at most one discipline, and only when the selected item's Tag
                // is a DisciplineInfo.
                if (_selectedDisc != null)
                {
                    DisciplineInfo disc = _selectedDisc.Tag as DisciplineInfo;
                    if (disc != null)
                    {
                        postData.Add(new ModelFormParam { Type = ModelFormType.discipline_ids, Value = disc.id });
                    }
                }

                ProjectToken projInput = new ProjectToken
                {
                    Token = GHSettings.Instance.GetDecodedApiKey(),
                    ProjectId = projInfo.id
                };
                CreateModelResponse response = _client.CreateModel(projInput, postData);

                // Success means an empty or whitespace ErrorMessage. On failure, synced is false,
                // but the file is still deleted and the event is still raised below.
                if (string.IsNullOrWhiteSpace(response.ErrorMessage))
                {
                    _DocSettings.Model = new ModelInfo(response);
                    _DocSettings.ToUpdateModel = true;
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(response.ErrorMessage);
                    synced = false;
                }
            }
            else
            {
                // Builds a description such as the model name, a line break, then "Updated by"
                // followed by the user, the machine name and the current time.
                string strDesc = String.Format("{0}\r\n Updated by {1} on {2} at {3}", _model.name, GHSettings.Instance.GetDecodedUserName(), Environment.MachineName, DateTime.Now);
                List<ModelFormParam> inputData = new List<ModelFormParam>();
                inputData.Add(new ModelFormParam { Type = ModelFormType.name, Value = _model.name });
                inputData.Add(new ModelFormParam { Type = ModelFormType.description, Value = strDesc });
                inputData.Add(new ModelFormParam { Type = ModelFormType.file, Value = _xmlFilePath });

                // Each discipline goes as a separate discipline_ids entry, and an empty list sends
                // none.
                foreach (string discId in _disciplineIdsList)
                {
                    inputData.Add(new ModelFormParam { Type = ModelFormType.discipline_ids, Value = discId });
                }

                ModelToken modelInput = new ModelToken
                {
                    Token = GHSettings.Instance.GetDecodedApiKey(),
                    ProjectId = projInfo.id,
                    ModelId = _model.id
                };
                // The result of UpdateModel is not inspected, so synced stays true on this branch.
                _client.UpdateModel(modelInput, inputData);
                _DocSettings.ToUpdateModel = true;
            }

            // The file is deleted after either branch, unless an exception has already left
            // StartUpload.
            if (File.Exists(_xmlFilePath))
            {
                File.Delete(_xmlFilePath);
            }

            CommandSynchronize.s_exEvent4UpdateSettings.Raise();

            if (synced)
                System.Windows.MessageBox.Show("The model has been synced with the Glasshouse project.");
            Close();
        }

        void client_ProgressInit(object sender, RestServiceClient.CustomEventArgs e)
        {
            progressBarUpload.Maximum = e.Total;
            Application.DoEvents();
            UploadLabelTitle.Text = "Upload File:";
        }
        
        void client_ProgressChanged(object sender, RestServiceClient.CustomEventArgs e)
        {
            progressBarUpload.Value = e.Current;
            // Each unit is shown as 4 kb. For example, Value 10 and Maximum 25 display "40 of 100
            // kb".
            UploadLabelProgress.Text = (progressBarUpload.Value * 4).ToString() + " of " + (progressBarUpload.Maximum * 4).ToString() + " kb";

            // Cancellation reaches the client only through a progress report whose sender is a
            // RestServiceClient.
            RestServiceClient client = sender as RestServiceClient;
            if (client != null)
            {
                if (IsStop == true)
                {
                    client.Canceled = true;   
                }
            }

            // DoEvents lets the form process messages, such as a Cancel click, during the upload.
            Application.DoEvents();
        }

        /// <summary>
        /// The upload stops only when the next progress report sees IsStop.
        /// </summary>
        private void cancel_Click(object sender, EventArgs e)
        {
            IsStop = true;
            Close();
        }

        /// <summary>
        /// The upload runs inside Load, before the form is first displayed. If an exception occurs,
        /// the message is shown, and the Close at the end of StartUpload and the file deletion may
        /// be skipped.
        /// </summary>
        private void UploadForm_Load(object sender, EventArgs e)
        {
            try
            {
                StartUpload();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
    }
}
