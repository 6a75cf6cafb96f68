/*
 * Drives a synchronize run between the open Revit document and the configured server project: it
 * imports downloaded changes into the model, exports chosen categories to an XML file or to a new
 * or existing server model, or does both. The document constructor reads the current document
 * settings, fills the model and discipline combo boxes for the static S_projectConfigured project,
 * and picks new-model or existing-model layout. ExecuteProcess is the entry point: a command code
 * presets the checkboxes, then import runs first and export second. Import downloads through
 * GetXMLContent on a background worker while a modal progress form shows, and export hides the
 * window and starts an STA thread that runs an ExportingAndUploading form. State shared across
 * these steps is _DocSettings, util, whose IsStop mirrors this window's IsStop, and the static
 * CommandUtility.property_sets, which is refreshed before each import or export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Shapes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RestClient;
using PusherClient;

using Autodesk.Revit.Attributes;
using System.IO;
using System.Xml.Serialization;

using System.Net;
using Newtonsoft.Json;
using CALVIRA;
using System.Diagnostics;
using System.ComponentModel;

using Form = System.Windows.Forms.Form;
using ListView = System.Windows.Controls.ListView;
using MessageBox = System.Windows.Forms.MessageBox;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;



using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using DialogResult = System.Windows.Forms.DialogResult;
using System.ComponentModel.Design;

using GlassHouseClient;
using ProjectInfo = GlassHouseClient.ProjectInfo;
using System.IO.Compression;
using System.Text;

using Toolkit.Utility;
using Parameter = Autodesk.Revit.DB.Parameter;
using ListBox = System.Windows.Controls.ListBox;

using UserControl = System.Windows.Controls.UserControl;
using CheckBox = System.Windows.Controls.CheckBox;

using GlassHouseClient.Token;
using GlassHouseClient.GlassHouseXmlSerializer;
using GlassHouseClient.GlassHouseXmlSerializer.XmlFormat3;
using RestClient.ErrorHandler;
using RestClient.Classes;
using RestClient.Token;
using GlasshouseForRevit.Service;
namespace FamilyExporter.Views
{
    /// <summary>
    /// Interaction logic for frmSynchronize.xaml
    /// </summary>
    public partial class frmSynchronize : Window
    {
        /// <summary>
        /// Set true only at the end of the document constructor; RadioButtonModel_Checked returns
        /// at once after that, so it does its work only for check events raised during
        /// construction.
        /// </summary>
        private bool _Initialized = false;
        /// <summary>
        /// Replaced by GHSettings.Instance.CurrentDocSetting when one exists, so edits made here go
        /// into the shared settings object that SaveSettings and Window_Closing persist.
        /// </summary>
        private CALVIRA.DocumentSettings _DocSettings = new CALVIRA.DocumentSettings();
        private Document _RvtDoc = null;
        /// <summary>
        /// File name under baseDir that GetXMLContent writes each download to; every download
        /// overwrites the previous one.
        /// </summary>
        public string m_xmlName = "downloadedChanges.xml";
        /// <summary>
        /// Static, so every instance of the window talks to the same project; the document
        /// constructor reads its id and NumberName, so it has to be set before that constructor
        /// runs.
        /// </summary>
        public static ProjectInfo S_projectConfigured = null;
        public string baseDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        /// <summary>
        /// All disciplines of the project, used to fill ComboBoxDiscipline and to map discipline
        /// ids to names.
        /// </summary>
        private List<DisciplineInfo> disciplineList = new List<DisciplineInfo>();
        /// <summary>
        /// Ids of the selected existing model's disciplines, refilled by
        /// ConvertDisciplineIdsToNames and handed to the export form.
        /// </summary>
        private List<string> disciplineIdsList = new List<string>();
        /// <summary>
        /// Null until LoadModelsByProjectInfo succeeds; IsNewModel treats null as "no match", so
        /// every name counts as new.
        /// </summary>
        private List<ModelInfo> modelInfos;
        private ExportingAndUploading _xmlExportForm = null;
        /// <summary>
        /// Assigned only by the model-export branch of Export(bool); it stays null for file exports
        /// unless a model export ran earlier.
        /// </summary>
        private GlassHouseClient.GlassHouseClientServiceClient _client;
        private Thread _exportXmlThread;
        /// <summary>
        /// Set by command code 6 and reset at the start of every ExecuteProcess; it makes
        /// GetXMLContent drop the model token when it requests object links.
        /// </summary>
        bool _useEmptyModel = false;
        private CommandUtility util;

        /// <summary>
        /// Path of the most recently downloaded XML; it is internal so the import forms created
        /// here can read it.
        /// </summary>
        internal string? newXmlFile = string.Empty;

        public bool IsStop
        {
            // Returns the backing field, which client_ProgressChanged also reads directly to
            // cancel a running upload.
            get => isStop;
            set
            {
                isStop = value;
                // Forwards the flag to util so a stop request reaches CommandUtility's export
                // loop; util is null when the parameterless constructor was used.
                if (util != null)
                    util.IsStop = value;
            }
        }

        /// <summary>
        /// Builds only the XAML controls; _RvtDoc and util stay null, so methods that read the
        /// document cannot be used on this instance.
        /// </summary>
        public frmSynchronize()
        {
            InitializeComponent();
        }

        public CALVIRA.DocumentSettings getDocSettings()
        {
            return _DocSettings;
        }
        public List<string> getDisciplineIdsList()
        {
            return disciplineIdsList;
        }
        public GlassHouseClient.GlassHouseClientServiceClient getGHServiceClient()
        {
            return _client;
        }

        public frmSynchronize(Document document)
        {
            InitializeComponent();
            // Clears the static cancel flag so a cancel from an earlier run does not block this
            // run's export.
            CommandUtility.IsCanceled = false;
            _RvtDoc = document;

            string fileCentralModelPath = _RvtDoc.PathName;
            // For a workshared document the central model's path supplies the default model name,
            // falling back to the local PathName when the conversion yields nothing; for example,
            // a central file Tower.rvt gives the default name "Tower".
            if (_RvtDoc.IsWorkshared)
            {
                ModelPath centralModelPath = _RvtDoc.GetWorksharingCentralModelPath();
                if (centralModelPath != null)
                {
                    fileCentralModelPath = ModelPathUtils.ConvertModelPathToUserVisiblePath(centralModelPath);
                }
                if (string.IsNullOrEmpty(fileCentralModelPath))
                {
                    fileCentralModelPath = _RvtDoc.PathName;
                }
            }

            if (GHSettings.Instance.CurrentDocSetting != null)
            {
                _DocSettings = CALVIRA.GHSettings.Instance.CurrentDocSetting;
            }

            // Must run before IsNewModel and the ComboBoxModel checks below, because it fills
            // modelInfos and selects the stored model when its id is found.
            LoadModelsByProjectInfo();
            GHProjectName.Content = _DocSettings.ProjectInfo.NumberName;

            // Seeds the field from the persisted settings so "since last import" works before any
            // import has run in this session.
            lastImportDateTime = _DocSettings.ImportDateTimeStr;

            m_txtBlockLastImportDateTime.Text = _DocSettings.ImportDateTimeStr;
            m_txtBlockLastchangeDateTime.Text = _DocSettings.LastChangeDateTimeStr;

            ImportTextBoxFilePath.Text = "";
            ImportRadioButtonFile.IsChecked = false;
            ImportRadioButtonFromGlassHouse.IsChecked = true;

            util = new CommandUtility(_RvtDoc);


            RadioButtonFile.IsChecked = _DocSettings.ExportToFile;
            RadioButtonModel.IsChecked = !_DocSettings.ExportToFile;

            // IsNewModel also selects the stored model in ComboBoxModel when its name matches, and
            // the next check relies on that selection.
            if (!IsNewModel() || _DocSettings.ToUpdateModel)
            {
                CheckBoxNewModel.IsChecked = false;
            }

            // New-model mode is on exactly when no existing model is selected; for example, a
            // stored model missing from the server list leaves SelectedIndex at -1 and checks the
            // box.
            CheckBoxNewModel.IsChecked = (-1 == ComboBoxModel.SelectedIndex);

            // The handlers are called directly so the layout is applied even when IsChecked did
            // not change and so no Checked or Unchecked event fired.
            if (CheckBoxNewModel.IsChecked.Value)//选中启用new Model
            {
                CheckBoxNewModel_Checked(CheckBoxNewModel, null);
            }
            else
            {
                CheckBoxNewModel_Unchecked(CheckBoxNewModel, null);

                // Fills the disciplines label and disciplineIdsList for the model that is already
                // selected.
                ConvertDisciplineIdsToNames();
            }


            TextBoxFilePath.Text = _DocSettings.XmlFilePath;
            string defaultModelName = "New Model Name";
            if (!string.IsNullOrEmpty(fileCentralModelPath))
            {
                defaultModelName = System.IO.Path.GetFileNameWithoutExtension(fileCentralModelPath);
            }
            TextBoxModelName.Text = defaultModelName;
            TextBoxModelDescription.Text = "new Model Description";
            _Initialized = true;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting IsStop also sets util.IsStop, and marking the client canceled stops an
            // upload that is in progress.
            IsStop = true;
            if (_client != null) _client.Canceled = true;
            Close();
        }

        /// <summary>
        /// In new-model mode this returns the typed name; otherwise it returns the selected model's
        /// name, or an empty string when nothing is selected.
        /// </summary>
        public string GetModelName()
        {
            var selectedItem = ComboBoxModel.SelectedItem as ComboBoxItem;
            if (selectedItem != null)
            {

                ModelInfo modelInfo = selectedItem.Tag as ModelInfo;
                return CheckBoxNewModel.IsChecked.GetValueOrDefault() ? TextBoxModelName.Text : modelInfo?.name;
            }
            return CheckBoxNewModel.IsChecked.GetValueOrDefault() ? TextBoxModelName.Text : string.Empty;
        }

        private void ButtonSynchronize_Click(object sender, RoutedEventArgs e)
        {
            var newModelName = GetModelName();
            // Refuses only a model export in new-model mode whose typed name equals an existing
            // model; IsNewModel also selects that existing model as a side effect.
            if (RadioButtonModel.IsChecked.GetValueOrDefault() && !IsNewModel(newModelName) && ExportCheckBox.IsChecked.GetValueOrDefault() && CheckBoxNewModel.IsChecked.GetValueOrDefault())
            {
                System.Windows.MessageBox.Show(@"The new model name exists already");
            }
            else
            {
                // Code 3 forces export only, so this button never imports whatever the import
                // checkbox shows.
                ExecuteProcess(3);

            }
        }

        /// <summary>
        /// Runs GetXMLContent on a worker thread while the progress form blocks the UI thread
        /// modally; the completed handler runs on the UI thread and closes the form, which lets
        /// ShowDialog return and the worker's result be read.
        /// </summary>
        private bool ShowProgressFormWhileBackgroundWorkerRuns(bool para)
        {
            bool result = false;
            Func<bool, bool> exec = new Func<bool, bool>((paraAndReturn) => GetXMLContent(paraAndReturn));

            ProgressForm progressForm = new ProgressForm("Getting Data From Server...");//初始化并打开进度条ProgressForm
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += delegate (object sender, DoWorkEventArgs e)
            {
                result = exec(para);
            };
            backgroundWorker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
            {
                if (progressForm != null && progressForm.Visible) progressForm.Close(); //完成，关闭进度条
            };
            backgroundWorker.RunWorkerAsync();
            progressForm.ShowDialog();
            return result;
        }


        /// <summary>
        /// Codes: 1 imports since last import and exports to a model; 2 imports since last import
        /// only; 3 exports to a model only; 4 and 5 import only; 6 imports only without a model
        /// token. Zero or a negative code keeps the checkboxes as the user set them.
        /// </summary>
        public void ExecuteProcess(int commandCode)
        {
            _useEmptyModel = false;
            if (commandCode > 0)//from Ribbon command
            {
                switch (commandCode)
                {
                    case 1:
                        ImportCheckBox.IsChecked = true;
                        ExportCheckBox.IsChecked = true;
                        Radio_getSinceLastImport.IsChecked = true;
                        RadioButtonModel.IsChecked = true;
                        break;
                    case 2:
                        ImportCheckBox.IsChecked = true;
                        ExportCheckBox.IsChecked = false;
                        Radio_getSinceLastImport.IsChecked = true;
                        break;
                    case 3:
                        ImportCheckBox.IsChecked = false;
                        ExportCheckBox.IsChecked = true;
                        RadioButtonModel.IsChecked = true;
                        break;
                    case 4:
                        ImportCheckBox.IsChecked = true;
                        ExportCheckBox.IsChecked = false;
                        break;
                    case 5:
                        ImportCheckBox.IsChecked = true;
                        ExportCheckBox.IsChecked = false;
                        break;
                    case 6:
                        _useEmptyModel = true;
                        ImportCheckBox.IsChecked = true;
                        ExportCheckBox.IsChecked = false;
                        break;
                }
            }

            //import
            int importState = 0, exportState = 0;
            try
            {
                if (ImportCheckBox.IsChecked.GetValueOrDefault())
                {
                    // hide at the beginning of import progress
                    Hide();

                    // Source 1 downloads project changes and 0 uses a local file; codes 4 to 6
                    // force source 2, which downloads object links.
                    int importSourceType = ImportRadioButtonFromGlassHouse.IsChecked.GetValueOrDefault() ? 1 : 0;

                    if (4 == commandCode || 5 == commandCode || 6 == commandCode)
                    {
                        importSourceType = 2;
                    }

                    string xmlFile = null;
                    // A checked file radio wins over any source type, including one forced by a
                    // command code; downloads leave xmlFile null.
                    if (ImportRadioButtonFile.IsChecked.GetValueOrDefault())// from local file
                        xmlFile = ImportTextBoxFilePath.Text.Trim();
                    else if (1 == importSourceType)
                    {
                        bool downloaded = ShowProgressFormWhileBackgroundWorkerRuns(false);

                        if (!downloaded)
                        {
                            return;
                        }
                    }
                    else if (2 == importSourceType)
                    {
                        // The model is stored before the download because GetXMLContent builds its
                        // model token from _DocSettings.Model.
                        _DocSettings.Model = ((ComboBoxModel.SelectedItem as ComboBoxItem)?.Tag as ModelInfo);

                        bool downloaded = ShowProgressFormWhileBackgroundWorkerRuns(true);

                        if (!downloaded)
                        {
                            return;
                        }
                    }

                    // Codes 5 and 6 first show the rule dialog; any result other than OK returns
                    // with neither import nor export.
                    if (5 == commandCode || 6 == commandCode)
                    {
                        form_data2Objs ruleForm = new form_data2Objs();
                        DialogResult dr = ruleForm.ShowDialog();
                        if (dr != System.Windows.Forms.DialogResult.OK)
                        {
                            return;
                        }

                        var importForm = new Importing_mapping(this, _RvtDoc, xmlFile, importSourceType);

                        importForm.ShowDialog();
                        // importState ends as 1 when the import form reports success and -1
                        // otherwise; it stays 0 when import was not requested.
                        importState = (importForm.importResult) ? 1 : -1;
                    }
                    else
                    {
                        var importForm = new Importing(this, _RvtDoc, xmlFile, importSourceType);

                        importForm.ShowDialog();
                        importState = (importForm.importResult) ? 1 : -1;
                    }
                }
            }
            catch (Exception ex)
            {
                // An import exception is recorded as a failure, but export is still attempted
                // afterwards.
                importState = -1;
                System.Windows.MessageBox.Show(ex.Message);
            }
            //export
            try
            {
                // Resets the stop flag so a cancel from an earlier run does not end this export;
                // the static CommandUtility.IsCanceled is checked separately.
                IsStop = false;
                if (ExportCheckBox.IsChecked.GetValueOrDefault() && !CommandUtility.IsCanceled)
                {
                    // Export returns 1 once the export thread has started and 0 when validation
                    // stopped it; anything other than 1 becomes -1.
                    exportState = Export(true);
                    if (1 != exportState)
                        exportState = -1;
                }
            }
            catch (Exception ex)
            {
                exportState = -1;
                System.Windows.MessageBox.Show($"{ex.Message}. Exporting has been aborted.");
            }

            // Runs started from a command code always close; a manual run (code 0) closes only
            // when neither step failed.
            if (commandCode > 0 || (importState >= 0 && exportState >= 0))
            {
                Close();
            }
        }

        /// <summary>
        /// Get Token for Model APIs
        /// </summary>
        /// <returns></returns>
        public ModelToken GetModelToken(ProjectInfo project, ModelInfo model)
        {
            // When the settings are invalid, the static settings form is shown (created once and
            // reused), and anything other than OK aborts with an exception instead of returning a
            // token.
            if (!GHSettings.Instance.IsValid())
            {

                if (GHSettings.gsSettingForm == null)
                    GHSettings.gsSettingForm = new SettingForm(_RvtDoc);

                if (GHSettings.gsSettingForm.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    throw new Exception("Please finish the Application GHSettings.");
                }
            }
            return new ModelToken()
            {
                Token = GHSettings.Instance.GetDecodedApiKey(),
                ProjectId = project.id,
                ModelId = model.id
            };
        }

        private void ImportButtonBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Select XML file to import";
            dlg.CheckFileExists = true;
            dlg.Filter = "XML File|*.xml";
            dlg.Multiselect = false;

            if (System.Windows.Forms.DialogResult.OK == dlg.ShowDialog())
            {
                ImportTextBoxFilePath.Text = dlg.FileName;
            }
        }
        internal void StoreProjectImportAndLastChangeTime(CommandUtility util)
        {
            // Import time is stored in UTC with the pattern yyyy-MM-dd HH:mm:ss, which
            // GetXMLContent later sends back as the "since last import" date.
            lastImportDateTime = System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
            if (_DocSettings != null)
            {
                _DocSettings.ImportDateTimeStr = lastImportDateTime;
            }

            // The last-change time is taken from util only when a current document setting exists.
            if (GHSettings.Instance.CurrentDocSetting != null)
            {
                _DocSettings.LastChangeDateTimeStr = util.GetLastChangeTime();
            }

            // Persists the global settings first, so the times survive even if the document update
            // below fails.
            GHSettings.SaveSettings();

            //store in document
            try
            {
                // Revit allows document changes only inside a started transaction; if Commit is
                // not reached, disposing the transaction leaves the change uncommitted.
                using (Transaction trans = new Transaction(_RvtDoc, "DocSettings Refresh"))
                {
                    trans.Start();
                    EntityDocSettingsUtils.Update(_RvtDoc, _DocSettings, false);
                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                // Errors are shown and logged rather than rethrown, so the caller's import still
                // counts as finished.
                System.Windows.MessageBox.Show(ex.ToString());
                Console.WriteLine(ex.ToString());
            }
        }

        private string lastImportDateTime = string.Empty;
        private bool isStop = false;

        /// <summary>
        /// Downloads changes into downloadedChanges.xml under My Documents and refreshes
        /// CommandUtility.property_sets. Returns false on any failure after showing a message, so
        /// the caller aborts the import. It runs on a worker thread, so the window's controls are
        /// read through its Dispatcher.
        /// </summary>
        internal bool GetXMLContent(bool fromObjectLinks = false)
        {
            bool result = false;
            try
            {
                ProjectInfo project = S_projectConfigured;

                ProjectToken projectToken = new ProjectToken()
                {
                    Token = GHSettings.Instance.GetDecodedApiKey(),
                    ProjectId = project.id
                };

                ModelToken modelToken = new ModelToken()
                {
                    Token = GHSettings.Instance.GetDecodedApiKey(),
                    ProjectId = project.id,
                    ModelId = _DocSettings.Model?.id
                };
                // This client is the one used for the project-changes path; the object-links path
                // creates its own client.
                GlassHouseClientServiceClient client = new GlassHouseClientServiceClient(new ServiceParam(GHSettings.Instance.Server, GHSettings.Instance.ApiVersion), false);
                if (fromObjectLinks)
                {
                    try
                    {
                        client = new GlassHouseClientServiceClient(new ServiceParam(GHSettings.Instance.Server, GHSettings.Instance.ApiVersion), true);
                        HttpStatusCode status = HttpStatusCode.NotFound;
                        // With _useEmptyModel (command code 6) the model token is dropped, so the
                        // links are requested for the project without a model.
                        modelToken = _useEmptyModel ? null : modelToken;
                        string xmlContent = client.GetBimObjectLinks(projectToken, out status, 28000, modelToken, false);

                        newXmlFile = System.IO.Path.Combine(baseDir, m_xmlName);
                        // The file is written before the status is checked, so a non-OK response
                        // still replaces the downloaded XML while the method returns false.
                        System.IO.File.WriteAllText(newXmlFile, xmlContent, System.Text.Encoding.UTF8);

                        client = new GlassHouseClientServiceClient(new ServiceParam(GHSettings.Instance.Server, GHSettings.Instance.ApiVersion), true);
                        CommandUtility.property_sets = client.GetPropertySetsObject(projectToken);

                        result = status == HttpStatusCode.OK;
                    }
                    catch
                    {
                        // Any exception on the object-links path ends in this fixed message, and
                        // the caller aborts the import.
                        string error = "The import cannot proceed.\nThis is most likely due to a to big amount of data. You can optimise this by making sure the Revit model is linked to model in Glasshouse.You can check this under \"Advanced Sync\".";
                        System.Windows.MessageBox.Show(error, "Failure");

                        result = false;
                    }


                    return result;
                }

                string? date = null;
                // Controls are read through Dispatcher.Invoke because this method runs on the
                // background worker, not the UI thread.
                if (Dispatcher.Invoke(() => Radio_getSinceLastChange.IsChecked.GetValueOrDefault()))
                {
                    // Reads the global current document setting, not _DocSettings, for the last
                    // change time.
                    date = GHSettings.Instance.CurrentDocSetting.LastChangeDateTimeStr;

                    DateTime dt;
                    Boolean parsed = DateTime.TryParse(date, out dt);

                    // If it is parsable, add one second to avoid same changes being returned
                    if (parsed)
                    {
                        // we need to add some time to the time, otherwise the same changes will be added.
                        date = dt.AddSeconds(1).ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }
                else if (Dispatcher.Invoke(() => Radio_getSpecificTime.IsChecked.GetValueOrDefault()))
                {
                    // The typed text is sent as entered, without parsing.
                    date = Dispatcher.Invoke(() => m_txtBoxDateTime.Text);
                }
                else if (Dispatcher.Invoke(() => Radio_getSinceLastImport.IsChecked.GetValueOrDefault()))
                {
                    date = lastImportDateTime;
                }
                else
                {
                    // With no date option checked, an empty date is sent.
                    date = string.Empty;
                }

                // "All changes" sends an empty date even when another date was computed above.
                string xmlString = Dispatcher.Invoke(() => Radio_getAllChanges.IsChecked.GetValueOrDefault()) ? client.GetProjectChanges(projectToken, "", "") : client.GetProjectChanges(projectToken, date, "");

                newXmlFile = System.IO.Path.Combine(baseDir, m_xmlName);
                System.IO.File.WriteAllText(newXmlFile, xmlString, System.Text.Encoding.UTF8);

                // A fresh client fetches the property sets into the static field that import and
                // export both read.
                client = new GlassHouseClientServiceClient(new ServiceParam(GHSettings.Instance.Server, GHSettings.Instance.ApiVersion), true);//get the PropertySetsObject from cloud
                CommandUtility.property_sets = client.GetPropertySetsObject(projectToken);

                result = true;
            }
            catch (Exception ex)
            {
                // Any other failure shows a message and returns false, so the caller stops before
                // any import form opens.
                System.Windows.Forms.MessageBox.Show("Failed to get the changes xml " + ex.Message);
            }
            return result;
        }

        private void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Writes the download percentage to the debug output only.
            Debug.Print(e.ProgressPercentage.ToString());
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //save the docsettings
            XmlFile.Write(GHSettings.settingsFilePath, GHSettings.Instance);
        }

        private void CheckBoxNewModel_Checked(object sender, RoutedEventArgs e)
        {
            // The null check covers the event firing while the XAML is still loading, before the
            // named controls exist.
            if (LabelModelName != null)
            {
                // New-model mode shows the name, description and discipline inputs and hides the
                // existing-model selector and its disciplines text.
                LabelModelName.Visibility = Visibility.Visible;
                TextBoxModelName.Visibility = Visibility.Visible;

                LabelModelDescription.Visibility = Visibility.Visible;
                TextBoxModelDescription.Visibility = Visibility.Visible;

                LabelDiscipline.Visibility = Visibility.Visible;
                ComboBoxDiscipline.Visibility = Visibility.Visible;

                LabelDisciplines.Visibility = Visibility.Hidden;
                TextDisciplines.Visibility = Visibility.Hidden;

                LabelModel.Visibility = Visibility.Hidden;
                ComboBoxModel.Visibility = Visibility.Hidden;
            }
        }

        private void CheckBoxNewModel_Unchecked(object sender, RoutedEventArgs e)
        {
            // Mirror of the checked handler: it shows the existing-model selector and its
            // disciplines and hides the new-model inputs.
            if (LabelModelName != null)
            {
                LabelModelName.Visibility = Visibility.Hidden;
                TextBoxModelName.Visibility = Visibility.Hidden;

                LabelModelDescription.Visibility = Visibility.Hidden;
                TextBoxModelDescription.Visibility = Visibility.Hidden;

                LabelDiscipline.Visibility = Visibility.Hidden;
                ComboBoxDiscipline.Visibility = Visibility.Hidden;

                LabelDisciplines.Visibility = Visibility.Visible;
                TextDisciplines.Visibility = Visibility.Visible;

                LabelModel.Visibility = Visibility.Visible;
                ComboBoxModel.Visibility = Visibility.Visible;
            }
        }

        private void RadioButtonModel_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // After initialization this handler does nothing; before it, it returns too,
                // unless the project combo is missing.
                if (_Initialized)
                {
                    return;
                }
                if (ComboBoxProject == null)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                // If anything here throws, the window falls back to file export and tells the user
                // the server features are unavailable.
                RadioButtonFile.IsChecked = true;
                System.Windows.Forms.MessageBox.Show(@"API features are not accessible, due to errors connecting to the glasshouse API, or missing API inforamtion. Please check your GHSettings.", @"Alert");
            }
        }
        private void LoadModelsByProjectInfo()
        {
            try
            {
                // Cleared first so a failure further down leaves no stale selection.
                ComboBoxModel.SelectedIndex = -1;
                ProjectInfo project = S_projectConfigured;
                // The stored project is replaced by the configured one before any server call.
                _DocSettings.ProjectInfo = project;
                ProjectToken projectToken = new ProjectToken()
                {
                    Token = GHSettings.Instance.GetDecodedApiKey(),
                    ProjectId = _DocSettings.ProjectInfo.id
                };

                // Initialize export categories
                if (!GHSettings.Instance.Categories.Keys.Contains(project.id))
                {
                    GHSettings.Instance.Categories[project.id] = new GHCategories();
                }


                AccessToken accessToken = GHSettings.Instance.GetAccessToken();
                GlassHouseClientServiceClient client = new GlassHouseClientServiceClient(new ServiceParam(GHSettings.Instance.Server, GHSettings.Instance.ApiVersion), true);
                modelInfos = client.GetModelInfos(projectToken);

                //get all models of this project

                ComboBoxModel.Items.Clear();
                int modelIndex = -1;

                for (int i = 0; i < modelInfos.Count; i++)
                {
                    // Ids compare case-insensitively, so a stored "AB12" matches a server "ab12",
                    // and the stored model is replaced by the server's copy.
                    if (_DocSettings.Model != null && modelInfos[i].id.Equals(_DocSettings.Model.id, StringComparison.InvariantCultureIgnoreCase))//we have matching the model info
                    {
                        _DocSettings.Model = modelInfos[i];
                        modelIndex = i;
                    }

                    var item = new ComboBoxItem();
                    item.Content = modelInfos[i].name;
                    item.ToolTip = modelInfos[i].id;
                    item.Tag = modelInfos[i];
                    ComboBoxModel.Items.Add(item);
                }
                // Stays -1 when the stored model is absent or null, which later switches the
                // window into new-model mode.
                ComboBoxModel.SelectedIndex = modelIndex;


                disciplineIdsList.Clear();
                disciplineList.Clear();
                disciplineList.AddRange(client.GetDisciplineInfos(projectToken));
                // With no disciplines a message is shown and the discipline combo is not refilled.
                if (disciplineList == null || !disciplineList.Any())
                {
                    MessageBox.Show(@"No disciplines in Project - " + project.NumberName);
                    return;
                }
                LoadDisciplinesItems();
            }
            catch (Exception ex)
            {
                // Any failure shows a message; the combos keep whatever was filled before the
                // exception.
                System.Windows.Forms.MessageBox.Show(@"Failed to load models or disciplines in drop-down box - " + ex.Message);
            }
        }

        private void ComboBoxProject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void ComboBoxModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the disciplines text and disciplineIdsList in step with the chosen model.
            ConvertDisciplineIdsToNames();
        }

        private void ButtonBrowse_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            // Proposes the document's file name with an .xml extension; see
            // GetDefaultExportXmlFileName.
            dlg.FileName = GetDefaultExportXmlFileName(); // Default file name
            dlg.Filter = "XML File(*.xml)|*.xml|All File(*.*)|*.*"; // Filter files by extension
            if (System.Windows.Forms.DialogResult.OK == dlg.ShowDialog())
            {
                TextBoxFilePath.Text = dlg.FileName;
            }
        }

        /// <summary>
        /// Compares names exactly and case-sensitively, with no argument falling back to the stored
        /// model's name; a match selects that model in ComboBoxModel (which raises
        /// SelectionChanged) and returns false, while an empty name or null modelInfos returns
        /// true.
        /// </summary>
        public bool IsNewModel(string modelName = null)
        {
            bool newCreate = true;
            string validModelName = !string.IsNullOrEmpty(modelName) ? modelName : _DocSettings.Model?.name;
            if (!string.IsNullOrEmpty(validModelName) && modelInfos != null)
            {
                int count = 0;
                foreach (ModelInfo model in modelInfos)
                {
                    if (validModelName == model.name)
                    {
                        ComboBoxModel.SelectedIndex = count;
                        newCreate = false;
                        break;
                    }
                    count++;
                }
            }
            return newCreate;
        }

        /// <summary>
        /// Returns 1 after starting an export and 0 when validation failed; the categories come
        /// from _DocSettings or, if it has none, from a CSV under My Documents.
        /// </summary>
        private int Export(bool bUploadInAnotherProcess = false)
        {
            string filterCategories = "";

            if (_DocSettings != null && _DocSettings.CategoriesList != null && _DocSettings.CategoriesList.Count > 0)
            {
                // The list is wrapped in commas, for example ",Walls,Doors,", so whole names can
                // be matched with Contains.
                filterCategories = "," + _DocSettings.CategoriesList.ToSingleString(',', "") + ",";
            }
            else
            {
                string fileCate = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Glasshouse", "GlasshouseRevitCategoriesForExport.csv");
                if (File.Exists(fileCate))
                {
                    using (StreamReader sr = new StreamReader(fileCate))
                    {
                        string str_allCates = sr.ReadToEnd();
                        // CSV rows are split on '\n' and the header row is skipped; a row whose
                        // third column is "1" adds its first column, so "\"Walls\",x,1" adds
                        // Walls.
                        string[] allLines = str_allCates.Split('\n');
                        if (allLines.Length >= 2)
                        {
                            var headers = allLines[0].Split(',');
                            for (int i = 1; i < allLines.Length; i++)
                            {
                                var columns = allLines[i].Replace("\"", "").Trim().Split(',');

                                if (columns.Count() > 2 && columns[2] == "1")
                                {
                                    _DocSettings.CategoriesList.Add(columns[0]);
                                }
                            }
                        }
                    }
                }
                filterCategories = "," + _DocSettings.CategoriesList.ToSingleString(',', "") + ",";
            }

            List<Category> rvtCategories = util.CollectCategoryInfo();
            List<Category> selectedCategories = new List<Category>();
            foreach (var cate in rvtCategories)
            {
                // Matching ",Name," means "Walls" does not match inside ",Curtain Walls,".
                if (filterCategories.Contains("," + cate.Name + ","))
                    selectedCategories.Add(cate);
            }

            //Remove the comma added at the end of the string.
            if (filterCategories != "")
            {
                // Drops the trailing comma: ",Walls,Doors," becomes ",Walls,Doors".
                filterCategories = filterCategories.Substring(0, filterCategories.Length - 1);
            }

            if (RadioButtonFile.IsChecked.GetValueOrDefault())
            {
                _DocSettings.CategoriesList = filterCategories.Split(',').ToList();
                string xmlFilePath = TextBoxFilePath.Text.Trim();
                // An empty file path stops the export with a message and focuses the text box, and
                // the method returns 0.
                if (string.IsNullOrWhiteSpace(xmlFilePath))
                {
                    System.Windows.Forms.MessageBox.Show(@"Please specify XML file to be exported!");
                    TextBoxFilePath.Focus();
                    return 0;
                }

                _DocSettings.XmlFilePath = TextBoxFilePath.Text;
                _DocSettings.ExportToFile = true;
                Export(xmlFilePath, selectedCategories, bUploadInAnotherProcess);
                return 1;
            }
            else
            {
                _DocSettings.ExportToFile = false;
                if (S_projectConfigured == null)
                {
                    System.Windows.Forms.MessageBox.Show(@"Please select a project.");
                    return 0;
                }

                AccessToken accessToken = GHSettings.Instance.GetAccessToken();

                _client = new GlassHouseClientServiceClient(new ServiceParam(GHSettings.Instance.Server, GHSettings.Instance.ApiVersion), true);
                ProjectInfo project = S_projectConfigured;
                _DocSettings.ProjectInfo = project;

                // The category filter is stored per project, using the entry ensured by
                // LoadModelsByProjectInfo.
                GHSettings.Instance.Categories[project.id].CategoriesToExport = filterCategories;
                // Property sets are refreshed before exporting so CommandUtility maps properties
                // against the server's current sets.
                CommandUtility.property_sets = _client.GetPropertySetsObject(GetProjectToken(project));

                ModelInfo modelInfo = null;
                string modelName = GetModelName();

                // An unmatched name forces new-model mode and takes the name from the text box; a
                // matched name requires an existing model to be selected.
                bool newModel = IsNewModel(modelName);
                if (newModel)
                {
                    CheckBoxNewModel.IsChecked = true;
                    modelName = TextBoxModelName.Text;
                }
                else
                {
                    CheckBoxNewModel.IsChecked = false;
                    if (ComboBoxModel.SelectedIndex == -1)
                    {
                        System.Windows.Forms.MessageBox.Show(@"Please select a model.");
                        return 0;
                    }
                    _DocSettings.Model = modelInfo = ((ComboBoxModel.SelectedItem as ComboBoxItem)?.Tag as ModelInfo);
                    modelName = GetModelName();
                }
                string tmpPath = System.IO.Path.GetTempPath();
                string xmlFilePath;
                // In multi-XML mode the output is a .ghzip file in the temp folder; otherwise it
                // is an .xml file, named after the model in both cases.
                bool multiXmlMode = CommandUtility.IsMultiXMLMode();
                if(multiXmlMode)
                    xmlFilePath = System.IO.Path.Combine(tmpPath, $"{modelName}.ghzip");
                else
                    xmlFilePath = System.IO.Path.Combine(tmpPath, $"{modelName}.xml");
                Export(xmlFilePath, selectedCategories, bUploadInAnotherProcess);

                // The export runs on its own thread, so this reads the stop flag as it is just
                // after the thread started.
                if (util.IsStop)
                {
                    System.Windows.MessageBox.Show("the export was canceled, the upload will not start");
                }
                return 1;
            }
        }

        private void client_ProgressInit(object sender, RestClient.RestServiceClient.CustomEventArgs e)
        {
            // DoEvents pumps the WinForms message queue so the new maximum and title paint while
            // the UI thread is busy.
            ProgressBarExport.Maximum = e.Total;
            System.Windows.Forms.Application.DoEvents();
            ExportLabelTitle.Content = "Upload File:";
        }

        private void client_ProgressChanged(object sender, RestClient.RestServiceClient.CustomEventArgs e)
        {
            ProgressBarExport.Value = e.Current;
            // Values are scaled by 4 for display: Value 10 of Maximum 50 shows "40 of 200 kb".
            ExportLabelProgress.Content = (ProgressBarExport.Value * 4F).ToString() + " of " + (ProgressBarExport.Maximum * 4F).ToString() + " kb";
            // A stop request set through IsStop cancels the client that raised this event.
            if (sender is RestServiceClient client && isStop)
            {
                client.Canceled = true;
            }
            System.Windows.Forms.Application.DoEvents();
        }

        private void Export(string xmlFilePath, List<Category> selectedCategories, bool bUploadInProcess)
        {
            long viewId = -1;
            ExportMethodType exportMethodType = ExportMethodType.All_model_object;


            // View type 1 exports only the stored current 3D view; otherwise all model objects are
            // exported with view id -1.
            if (1 == _DocSettings.ExportCateViewType)
            {
                viewId = _DocSettings.CurrentViewId;
                exportMethodType = ExportMethodType.View_3D;
            }

            var selectedItem = ComboBoxModel.SelectedItem as ComboBoxItem;
            ModelInfo modelInfo = (selectedItem)?.Tag as ModelInfo;
            // For new model
            string modelName = GetModelName();
            string modelDesc = TextBoxModelDescription.Text;
            bool bNewModel = IsNewModel(modelName);
            // Null when no discipline is selected, which LoadDisciplinesItems leaves as the
            // starting state.
            string disciplineId = ((ComboBoxDiscipline.SelectedItem as ComboBoxItem)?.Tag as DisciplineInfo)?.id;

            // The opening table is static and shared, so it is cleared first; for gross areas it
            // is filled here from _RvtDoc on the calling thread before the export thread starts.
            OpeningUtils.S_hostOpeningCalculatorTable.Clear();


            if (_DocSettings.exportGrossAreas)
            {
                OpeningUtils.CollectHostWithOpeningIds(_RvtDoc);
                OpeningUtils.CalculateHostPreAreaVolume(_RvtDoc);
            }

            // Hides the window, then starts a new thread and returns at once without waiting for
            // the export.
            Hide();
            _exportXmlThread = new Thread(() =>
            {
                _xmlExportForm = new ExportingAndUploading(ref util, viewId, xmlFilePath, selectedCategories, null, null, exportMethodType, bUploadInProcess, _DocSettings, disciplineIdsList,
                        _client, bNewModel, modelInfo, modelName, modelDesc, disciplineId);
                // Application.Run gives the export form its own WinForms message loop on this
                // thread until the form closes.
                System.Windows.Forms.Application.Run(_xmlExportForm);
            });
            // WinForms forms require a single-threaded apartment, so the state is set before
            // Start.
            _exportXmlThread.SetApartmentState(ApartmentState.STA);

            _exportXmlThread.Start();
        }

        /// <summary>
        /// Get Token for Project APIs
        /// </summary>
        /// <returns></returns>
        public ProjectToken GetProjectToken(ProjectInfo project)
        {
            // Same settings check as GetModelToken: the shared settings form is shown when the
            // settings are invalid, and anything but OK throws.
            if (!GHSettings.Instance.IsValid())
            {
                if (GHSettings.gsSettingForm == null)
                    GHSettings.gsSettingForm = new SettingForm(_RvtDoc);

                if (GHSettings.gsSettingForm.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    throw new Exception("Please finish the Application GHSettings.");
                }
            }
            return new ProjectToken()
            {
                Token = GHSettings.Instance.GetDecodedApiKey(),
                ProjectId = project.id
            };
        }


        private void ImportCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Null checks cover the Checked event firing during XAML load, before these controls
            // exist.
            if (ImportFromGlassHouse != null)
                ImportFromGlassHouse.IsEnabled = true;
            if (ImportGroupBoxFile != null)
                ImportGroupBoxFile.IsEnabled = true;
            if (ButtonSynchronize != null)
                ButtonSynchronize.IsEnabled = true;
        }

        private void ImportCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // The Synchronize button stays enabled while export is still checked, so it is
            // disabled only when neither step is selected.
            ImportFromGlassHouse.IsEnabled = false;
            ImportGroupBoxFile.IsEnabled = false;
            if (!ExportCheckBox.IsChecked.GetValueOrDefault())
            {
                ButtonSynchronize.IsEnabled = false;
            }
        }

        private void ExportCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (GroupBoxModel != null)
                GroupBoxModel.IsEnabled = true;
            if (GroupBoxFile != null)
                GroupBoxFile.IsEnabled = true;
            if (ButtonSynchronize != null)
                ButtonSynchronize.IsEnabled = true;
        }

        private void ExportCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Mirror of the import handler: the button is disabled only when import is unchecked
            // as well.
            GroupBoxModel.IsEnabled = false;
            GroupBoxFile.IsEnabled = false;
            if (!ImportCheckBox.IsChecked.GetValueOrDefault())
            {
                ButtonSynchronize.IsEnabled = false;
            }
        }

        private void LoadDisciplinesItems()
        {
            ComboBoxDiscipline.Items.Clear();
            // The index is never changed in the loop, so the list is filled with no discipline
            // selected.
            int disc_index = -1;

            for (int i = 0; i < disciplineList.Count; i++)
            {
                var item = new ComboBoxItem();
                item.Content = disciplineList[i].name;
                item.ToolTip = disciplineList[i].id;
                item.Tag = disciplineList[i];
                ComboBoxDiscipline.Items.Add(item);
            }
            ComboBoxDiscipline.SelectedIndex = disc_index;
        }

        private void ConvertDisciplineIdsToNames()
        {
            ComboBoxItem selectedItem = ComboBoxModel.SelectedItem as ComboBoxItem;
            // With no model selected this returns and leaves the previous disciplines text and ids
            // in place.
            if (selectedItem == null)
                return;
            ModelInfo modelInfo = selectedItem.Tag as ModelInfo;
            if (modelInfo != null)
            {
                List<String> disciplineNames = new List<String>();
                disciplineIdsList.Clear();
                // Ids are copied from the model and matched case-insensitively against
                // disciplineList; ids with no matching discipline are skipped, so ["d1","D2"] with
                // d1=Arch and d2=Struct shows "Arch, Struct".
                disciplineIdsList.AddRange(modelInfo.discipline_ids);
                foreach (string id in disciplineIdsList)
                {
                    foreach (var disciplineInfo in disciplineList)
                    {
                        if (string.Compare(disciplineInfo.id, id, true) == 0)
                        {
                            disciplineNames.Add(disciplineInfo.name);
                        }
                    }
                }
                TextDisciplines.Content = String.Join(", ", disciplineNames);
            }
        }

        private void RadioButtonFile_Checked(object sender, RoutedEventArgs e)
        {
            // Choosing file export resets the path to the default file name, with no folder.
            TextBoxFilePath.Text = GetDefaultExportXmlFileName();
        }

        private string GetDefaultExportXmlFileName()
        {
            string xmlFileName;
            // Takes the name after the last backslash and replaces its last three characters with
            // "xml", so "Tower.rvt" gives "Tower.xml"; a document with no such path uses its title
            // plus ".xml".
            if (!string.IsNullOrEmpty(_RvtDoc.PathName) && (_RvtDoc.PathName.LastIndexOf('\\') != -1))
            {
                string fileNameWithExtension = _RvtDoc.PathName.Substring(_RvtDoc.PathName.LastIndexOf('\\') + 1);
                xmlFileName = fileNameWithExtension.Substring(0, fileNameWithExtension.Length - 3) + "xml";
            }
            else
                xmlFileName = _RvtDoc.Title + ".xml";
            return xmlFileName;
        }
    }
}
