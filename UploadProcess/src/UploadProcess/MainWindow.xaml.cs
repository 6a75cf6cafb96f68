namespace UploadProcess
{
    public partial class MainWindow : System.Windows.Window
    {
        private bool isStop = false;
        private CALVIRA.DocumentSettings _DocSettings = new CALVIRA.DocumentSettings();

        public MainWindow()
        {
            InitializeComponent();
        }

        private void btnCancel_click(object sender, System.EventArgs e)
        {
            isStop = true;
            Close();
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            try
            {
                StartUpload();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        public void StartUpload()
        {
            string[] args = System.Environment.GetCommandLineArgs();
            if (args.Length <= 1)
            {
                Close();
                return;
            }

            string json = System.IO.File.ReadAllText(args[1]);
            CALVIRA.UploadParameters parameters;
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(json)))
            {
                System.Runtime.Serialization.Json.DataContractJsonSerializer serializer =
                    new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(CALVIRA.UploadParameters));
                parameters = serializer.ReadObject(stream) as CALVIRA.UploadParameters;
            }

            string disciplineIdsText = parameters.strdisciplineIds;
            System.Collections.Generic.List<string> disciplineIds = disciplineIdsText == null
                ? null
                : System.Linq.Enumerable.ToList(disciplineIdsText.Split(','));

            GlassHouseClient.GlassHouseClientServiceClient client = new GlassHouseClient.GlassHouseClientServiceClient(
                new GlassHouseClient.ServiceParam(parameters.sServer, parameters.sApiVersion), true);
            client.RequestProgressChanged += client_ProgressChanged;
            client.RequestProgressInit += client_ProgressInit;

            bool synced = true;
            if (parameters.isNewModel)
            {
                System.Collections.Generic.List<GlassHouseClient.ModelFormParam> formParams = new System.Collections.Generic.List<GlassHouseClient.ModelFormParam>();
                formParams.Add(new GlassHouseClient.ModelFormParam { Type = GlassHouseClient.ModelFormType.name, Value = parameters.modelName });
                formParams.Add(new GlassHouseClient.ModelFormParam { Type = GlassHouseClient.ModelFormType.description, Value = parameters.modelDesc });
                formParams.Add(new GlassHouseClient.ModelFormParam { Type = GlassHouseClient.ModelFormType.file, Value = parameters.xmlFilePath });
                if (!string.IsNullOrEmpty(parameters.disciplineId))
                {
                    formParams.Add(new GlassHouseClient.ModelFormParam { Type = GlassHouseClient.ModelFormType.discipline_ids, Value = parameters.disciplineId });
                }

                GlassHouseClient.Token.ProjectToken projectToken = new GlassHouseClient.Token.ProjectToken();
                projectToken.ProjectId = parameters.projId;
                projectToken.Token = parameters.accessToken;

                GlassHouseClient.CreateModelResponse response = client.CreateModel_S3(projectToken, formParams, null, null);
                if (string.IsNullOrWhiteSpace(response.ErrorMessage))
                {
                    _DocSettings.Model = new GlassHouseClient.ModelInfo(response);
                    _DocSettings.ToUpdateModel = true;
                }
                else
                {
                    System.Windows.MessageBox.Show(response.ErrorMessage);
                    synced = false;
                }
            }
            else
            {
                System.Collections.Generic.List<GlassHouseClient.ModelFormParam> formParams = new System.Collections.Generic.List<GlassHouseClient.ModelFormParam>();
                formParams.Add(new GlassHouseClient.ModelFormParam { Type = GlassHouseClient.ModelFormType.name, Value = parameters.modelName });
                formParams.Add(new GlassHouseClient.ModelFormParam { Type = GlassHouseClient.ModelFormType.description, Value = parameters.modelDesc });
                formParams.Add(new GlassHouseClient.ModelFormParam { Type = GlassHouseClient.ModelFormType.file, Value = parameters.xmlFilePath });
                if (disciplineIds != null)
                {
                    foreach (string disciplineId in disciplineIds)
                    {
                        formParams.Add(new GlassHouseClient.ModelFormParam { Type = GlassHouseClient.ModelFormType.discipline_ids, Value = disciplineId });
                    }
                }

                GlassHouseClient.Token.ModelToken modelToken = new GlassHouseClient.Token.ModelToken();
                modelToken.Token = parameters.accessToken;
                modelToken.ProjectId = parameters.projId;
                modelToken.ModelId = parameters.modelId;

                GlassHouseClient.CreateModelResponse response = client.UpdateModel_S3(modelToken, formParams, null, null);
                if (!string.IsNullOrWhiteSpace(response.ErrorMessage))
                {
                    System.Windows.MessageBox.Show(response.ErrorMessage);
                    synced = false;
                }
                _DocSettings.ToUpdateModel = true;
            }

            if (System.IO.File.Exists(parameters.xmlFilePath))
            {
                System.IO.File.Delete(parameters.xmlFilePath);
            }

            if (synced)
                System.Windows.MessageBox.Show("The model has been synced with the Glasshouse project.");
            Close();
        }

        private void client_ProgressInit(object sender, RestClient.RestServiceClient.CustomEventArgs e)
        {
            ProgressBarExport.Maximum = e.Total;
            System.Windows.Forms.Application.DoEvents();
            ExportLabelTitle.Content = "Upload File:";
        }

        private void client_ProgressChanged(object sender, RestClient.RestServiceClient.CustomEventArgs e)
        {
            ProgressBarExport.Value = e.Current;
            ExportLabelProgress.Content = (ProgressBarExport.Value * 4d).ToString() + " of " + (ProgressBarExport.Maximum * 4d).ToString() + " kb";
            RestClient.RestServiceClient restClient = sender as RestClient.RestServiceClient;
            if (restClient != null && isStop)
            {
                restClient.Canceled = true;
            }
            System.Windows.Forms.Application.DoEvents();
        }
    }
}
namespace UploadProcess.Properties
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("UploadProcess.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
    }
}
