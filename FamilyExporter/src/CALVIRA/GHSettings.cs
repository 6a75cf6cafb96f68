/*
 * Holds the add-in's connection and export settings as one shared instance that is read from and
 * written to an XML file in the user's Documents folder. It also holds per-document settings that
 * are loaded from the Revit document. LoadSettings replaces the shared Instance and then fills
 * CurrentDocSetting. The server, API version and encoded API key it carries are what
 * GetAccessToken, GetProjectIDs and the journal view helpers use to build a service client. The
 * view helpers fill WinForms lists from the fetched journal views, while the phase helpers read
 * Revit phases and phase filters and copy the selection back into a DocumentSettings.
 */
#region using
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Events;
using Toolkit.Utility;
using GlassHouseClient.Token;
using GlassHouseClient;
using ProjectInfo = GlassHouseClient.ProjectInfo;
using FamilyExporter;


#endregion

namespace CALVIRA
{
    /// <summary>
    /// The static methods all work on Instance rather than on the object they are called through. A
    /// GHSettings built with the command-data constructor shares only _document with Instance.
    /// </summary>
    public class GHSettings
    {
        #region variables
        /// <summary>
        /// Starts as an empty default object, so static callers never see null before the file is
        /// read. LoadSettings swaps in the deserialized object, so references taken earlier keep
        /// pointing at the old one.
        /// </summary>
        public static GHSettings Instance = new GHSettings();
        /// <summary>
        /// Fixed location under My Documents, used by both LoadSettings and SaveSettings; if the
        /// file is missing, LoadSettings returns false.
        /// </summary>
        public static string settingsFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
        "Glasshouse", "GH_Settings_v1.1.xml");

        /// <summary>
        /// Upgrade drops the entries whose DocumentSettings has no ProjectInfo.
        /// </summary>
        public SerializableDictionary<string, DocumentSettings> DocSettings { get; set; }
        public SerializableDictionary<string, GHCategories> Categories { get; set; }
        public List<ProjectInfo> ProjectInfos = new List<ProjectInfo>();

        /// <summary>
        /// Filled from data stored in the Revit document by the LoadDocSettings methods, not looked
        /// up in DocSettings. It is set to null when that load finds nothing.
        /// </summary>
        public DocumentSettings CurrentDocSetting;
        public List<string> FamilyDirList = new List<string>();
        #endregion

        #region public methods

        /// <summary>
        /// Maps each mapping rule to its display text. Any value not listed, such as a cast
        /// integer, yields the "Invalid" text instead of throwing.
        /// </summary>
        public static string GetJournalMappingRuleTypeDesc(JournalMappingRuleType ruleType)
        {
            switch (ruleType)
            {
                case JournalMappingRuleType.GL_GUID_Mapping:
                    return "Use Glasshouse GUID first then Revit mapping";

                case JournalMappingRuleType.GL_GUID_Only:
                    return "Use Glasshouse GUID only";

                case JournalMappingRuleType.Revit_Mapping_Only:
                    return "Use Revit mapping only";

                case JournalMappingRuleType.GL_GUID_Mapping_And_Transfer_Structure:
                    return "Use Glasshouse GUID first then Revit mapping including transfer of 'Structure'";

                case JournalMappingRuleType.GL_GUID_And_Transfer_Structure:
                    return "Use Glasshouse GUID only including transfer of 'Structure'";

                case JournalMappingRuleType.Revit_Mapping_And_Transfer_Structure:
                    return "Use Revit mapping only including transfer of 'Structure'";

                default:
                    return "Invalid JournalMappingRuleType";
            }
        }

        public string CurrentProjectFile { get; set; }

        public string Server { get; set; }
        public string ApiVersion { get; set; }

        private string m_apikey = String.Empty;
        /// <summary>
        /// Gets and sets the stored, encoded form as is, so the value round-trips through the
        /// settings file. Use GetDecodedApiKey for the plain key and SetEncryptedApiKey to store a
        /// new one.
        /// </summary>
        public string ApiKey { 
            get
            {
                return m_apikey;
            }
            set
            {
                m_apikey = value;
            }
        }

        /// <summary>
        /// An empty stored key returns an empty string at once instead of going to
        /// CharEncrypt.Decrypt, so IsValid and GetAccessToken treat a key that was never set as
        /// missing.
        /// </summary>
        public string GetDecodedApiKey()
        {
            if (string.IsNullOrEmpty(m_apikey))
            {
                return string.Empty;
            }
            else
            {
                return CharEncrypt.Decrypt(m_apikey);
            }
            
        }

        /// <summary>
        /// Stores only the encoded form of the value, so the ApiKey property afterwards returns the
        /// encoded string, not what was passed in.
        /// </summary>
        public void SetEncryptedApiKey(string val)
        {
            m_apikey = CharEncrypt.Encrypt(val);
        }

        /// <summary>
        /// Same pattern as SetEncryptedApiKey, for m_userName; reading UserName afterwards gives
        /// the encoded text.
        /// </summary>
        public void SetEncryptedUserName(string val)
        {
            m_userName = CharEncrypt.Encrypt(val);
        }

        private string m_userName = String.Empty;
        public string UserName
        {
            get
            {
                return m_userName;
            }
            set
            {
                m_userName = value;
            }
        }

        private string m_password = String.Empty;
        /// <summary>
        /// This holds the encrypted password, and the setter stores what it is given unchanged.
        /// </summary>
        public string PassWord
        {
            get
            {
                return m_password;
            }
            set
            {
                m_password = value;
            }
        }
        public bool rememberLogin { get; set; }


        /// <summary>
        /// All three must hold: Server and ApiVersion are non-blank, and the key is non-blank after
        /// decoding, so a stored key that decodes to whitespace also fails.
        /// </summary>
        public bool IsValid()
        {
            return (!string.IsNullOrWhiteSpace(Server) &&
                   !string.IsNullOrWhiteSpace(ApiVersion) &&
                    !string.IsNullOrWhiteSpace(GetDecodedApiKey()) );
        }

        /// <summary>
        /// Unlike GetDecodedApiKey, this has no empty check; the stored value, even an empty
        /// string, goes straight to CharEncrypt.Decrypt.
        /// </summary>
        public string GetDecodedUserName()
        {
            return CharEncrypt.Decrypt(m_userName);
         
        }

        public string GetDecodedPassWord()
        {
            return CharEncrypt.Decrypt(m_password);
        }

        /// <summary>
        /// Drops every DocSettings entry whose ProjectInfo is null and leaves a null DocSettings as
        /// it is.
        /// </summary>
        public void Upgrade()
        {
            if (DocSettings == null)
            {
                return;
            }

            // remove invalid settings
            List<string> invalidKeys = new List<string>();
            // Keys are collected first and removed in a second pass, so the collection is not
            // changed while this foreach is enumerating it.
            foreach (var docSetting in DocSettings)
            {
                if (docSetting.Value.ProjectInfo == null)
                {
                    invalidKeys.Add(docSetting.Key);
                }
            }

            foreach (var key in invalidKeys)
            {
                DocSettings.Remove(key);
            }
        }
        #endregion

        
        #region LoadDocSettings

            /// <summary>
            /// Reads the settings of the document active in the Revit UI and returns whether any
            /// were found. CurrentDocSetting is overwritten in both cases.
            /// </summary>
            public bool LoadDocSettingsFromEntity(ExternalCommandData commandData)
            {
                CurrentDocSetting = EntityDocSettingsUtils.Load(commandData.Application.ActiveUIDocument.Document);
                if (CurrentDocSetting == null)
                    return false;
                return true;
            }

            /// <summary>
            /// Same as LoadDocSettingsFromEntity but for a given document, which lets callers
            /// without command data, such as the ByDocument and Silent load paths, fill
            /// CurrentDocSetting.
            /// </summary>
            public bool LoadDocSettingsFromDocument(Autodesk.Revit.DB.Document doc)
            {
                CurrentDocSetting = EntityDocSettingsUtils.Load(doc);
                if (CurrentDocSetting == null)
                    return false;
                return true;
            }
        #endregion

       

        #region GetAccessToken

        /// <summary>
        /// When no usable key is stored, it opens the settings dialog modally and throws unless the
        /// user closes it with OK. The key is then decoded again from this object for the returned
        /// token.
        /// </summary>
        public AccessToken GetAccessToken()
        {
            if (string.IsNullOrWhiteSpace(GetDecodedApiKey()))
            {
                // The form is built once with the static _document and kept in gsSettingForm, so
                // later calls reuse that same form.
                if (gsSettingForm == null)
                    gsSettingForm = new SettingForm(_document);
                if (gsSettingForm.ShowDialog() != DialogResult.OK)
                {
                    throw new Exception("Please finish the Application GHSettings.");
                }
            }

            return new AccessToken
            {
                Token = GetDecodedApiKey()
            };
        }

        /// <summary>
        /// Returns the number of projects: the list is fetched fresh from the server, replaces
        /// Instance.ProjectInfos, and its size is returned. The token comes from GetAccessToken, so
        /// this can open the settings dialog or throw.
        /// </summary>
        public static int GetProjectIDs()
        {
            GlassHouseClientServiceClient glasshouseclient = new GlassHouseClientServiceClient(new ServiceParam(Instance.Server, Instance.ApiVersion), true);
            Instance.ProjectInfos = glasshouseclient.GetProjectInfos(Instance.GetAccessToken());
            return Instance.ProjectInfos.Count;
        }

        #endregion

        /// <summary>
        /// Static, so it is shared by every GHSettings. The command-data constructor and each
        /// LoadSettings call overwrite it, and GetAccessToken hands it to the settings form it
        /// creates.
        /// </summary>
        private static Document _document;

        /// <summary>
        /// Starts every collection empty and CurrentProjectFile as an empty string, so a default
        /// Instance can be used before any file is read.
        /// </summary>
        public GHSettings()
        {
            CurrentProjectFile = "";
            DocSettings = new SerializableDictionary<string, DocumentSettings>();
            Categories = new SerializableDictionary<string, GHCategories>();
            ProjectInfos = new List<ProjectInfo>();
            FamilyDirList = new List<string>();
        }

        /// <summary>
        /// Records the active document in the shared _document and starts the two dictionaries
        /// empty. CurrentProjectFile stays null here, while ProjectInfos and FamilyDirList come
        /// from their field initializers.
        /// </summary>
        public GHSettings(ExternalCommandData commandData)
        {
            _document = commandData.Application.ActiveUIDocument.Document;
            DocSettings = new SerializableDictionary<string, DocumentSettings>();
            Categories = new SerializableDictionary<string, GHCategories>();
        }


        #region Load and Save Settings
        /// <summary>
        /// Cached across calls and shared by all instances; GetAccessToken creates it the first
        /// time it is needed.
        /// </summary>
        public static SettingForm gsSettingForm = null;

        /// <summary>
        /// Returns false only when the file is missing or the read gives null. An exception from
        /// reading or from loading document settings is traced and still returns true. If the read
        /// fails, Instance keeps its previous value.
        /// </summary>
        public static bool LoadSettings(ExternalCommandData commandData = null, Autodesk.Revit.DB.Document doc = null, LoadingType ldType = LoadingType.ByCommandData)
        {
            // Set before the file check, so _document is replaced even when the file is missing.
            // In the default ByCommandData call, doc is null unless one is passed.
            _document = doc;
            if (File.Exists(settingsFilePath))
            {
                try
                {
                    GHSettings read = XmlFile.Read<GHSettings>(settingsFilePath);
                    if (read == null)
                    {
                        return false;
                    }
                    Instance = read;
                    // With ByCommandData but no commandData, no document settings are loaded, and
                    // CurrentDocSetting keeps the value from the deserialized object.
                    if (ldType == LoadingType.ByCommandData && commandData != null)
                        Instance.LoadDocSettingsFromEntity(commandData);
                    else if (ldType == LoadingType.ByDocument || ldType == LoadingType.Silent)
                        Instance.LoadDocSettingsFromDocument(doc);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.Message);
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the shared Instance, not the object it may be called through, and returns
        /// XmlFile.Write's result.
        /// </summary>
        public static bool SaveSettings()
        {
            return XmlFile.Write(settingsFilePath, Instance);
        }
        #endregion

        #region method

        /// <summary>
        /// Fetches the project's journal views with a token made from the decoded API key and
        /// project id. It rebuilds the list view as one "Journal View" group with a single column
        /// and checks the views named in selectedViewNames, ignoring case. viewList hands the
        /// fetched views back to the caller in the order the client returned them.
        /// </summary>
        public static void InitJournalViewCheckBoxList(ListViewExtended listviewExtended, ProjectInfo project, out List<EntryViewInfo_Json> viewList, List<string> selectedViewNames = null, int selectedViewIndex = -1)
        {
            int index = selectedViewIndex;
            ProjectToken token = new ProjectToken
            {
                Token = Instance.GetDecodedApiKey(),
                ProjectId = project.id
            };

            GlassHouseClientServiceClient glasshouseclient = new GlassHouseClientServiceClient(new ServiceParam(Instance.Server, Instance.ApiVersion), true);
            viewList = glasshouseclient.GetViewInfos(token);

            listviewExtended.Items.Clear();
            listviewExtended.Columns.Clear();
            listviewExtended.Clear();
            listviewExtended.HeaderStyle = ColumnHeaderStyle.None;
            ListViewGroupItems journalGroup = new ListViewGroupItems();
            ListViewGroup group = new ListViewGroup();
            group.Header = @"Journal View";
            group.HeaderAlignment = HorizontalAlignment.Left;
            listviewExtended.Groups.Add(group);
            journalGroup.Group = group;
            journalGroup.Items = new List<ListViewItem>();
            int LVwid = listviewExtended.Width;
            // The column takes 80% of the current width using integer math; for example, a
            // 305-pixel list gives 305*8/10 = 244.
            listviewExtended.Columns.Add("", (LVwid * 8) / 10, HorizontalAlignment.Left);
            // Pairs with EndUpdate at the end, so the items are added without repainting after
            // each one.
            listviewExtended.BeginUpdate();
            List<string> checkedViewNames = new List<string>();

            if (viewList.Count <= 0)
            {
                // Only a notice: the method goes on and leaves the list with its group and column
                // but no items.
                MessageBox.Show(@"0 journal view retrieved from the server");
            }

            foreach (var record in viewList)
            {
                ListViewItemExt item = new ListViewItemExt();
                item.Text = record.human_name;

                item.Group = group;

                // A name that appears on several entries in viewList checks each of them, and each
                // one adds to checkedViewNames.
                if (selectedViewNames != null && selectedViewNames.Contains(record.human_name, StringComparer.OrdinalIgnoreCase))
                {
                    item.Checked = true;
                    checkedViewNames.Add(record.human_name);
                }

                journalGroup.Items.Add(item);
                listviewExtended.Items.Add(item);

            }
            // Fallback when no name matched: the first item is checked, so at least one view is
            // checked whenever any were fetched.
            if (checkedViewNames.Count <= 0 && journalGroup.Items.Count > 0)
            {
                journalGroup.Items[0].Checked = true;
            }
            listviewExtended.EndUpdate();
        }


        /// <summary>
        /// Fills comboBox with the names of the project's journal views. The selection is
        /// selectedViewIndex unless viewName matches a view exactly, with case counting; with
        /// duplicate names the last match wins because the loop keeps going. For example, views A,
        /// B and C with viewName "B" select index 1; with no match and the default -1, the combo
        /// shows placeholder text.
        /// </summary>
        public static void InitJournalViewComboBox(System.Windows.Forms.ComboBox comboBox, ProjectInfo project, out List<EntryViewInfo_Json> viewList, string viewName = null, int selectedViewIndex = -1)
        {
            int index = selectedViewIndex;
            ProjectToken token = new ProjectToken
            {
                Token = Instance.GetDecodedApiKey(),
                ProjectId = project.id
            };

            GlassHouseClientServiceClient glasshouseclient = new GlassHouseClientServiceClient(new ServiceParam(Instance.Server, Instance.ApiVersion), true);
            viewList = glasshouseclient.GetViewInfos(token);

            int ii = 0;
            List<string> listViewName = new List<string>();
            foreach (var record in viewList)
            {
                if (!string.IsNullOrEmpty(viewName) && viewName == record.human_name) index = ii;
                listViewName.Add(record.human_name);
                ii++;
            }
            // Setting DataSource to null first drops the old binding before the new list is bound.
            comboBox.DataSource = null;
            comboBox.DataSource = listViewName;

            if (-1 == index)
                comboBox.Text = @"Select a view...";
            else
            {
                comboBox.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Returns the position in Instance.ProjectInfos of the first project whose NumberName
        /// equals the current document's. It returns -1 when there is no current setting, no
        /// project info, no NumberName or no match.
        /// </summary>
        public static int FindCurrentProjectIndex()
        {
            int projectIndex = -1;
            if (Instance.CurrentDocSetting != null && Instance.CurrentDocSetting.ProjectInfo != null && Instance.CurrentDocSetting.ProjectInfo.NumberName != null)
            {
                for (int index = 0; index < Instance.ProjectInfos.Count; ++index)
                {
                    if (Instance.ProjectInfos[index].NumberName == Instance.CurrentDocSetting.ProjectInfo.NumberName)
                    {
                        projectIndex = index;
                        break;
                    }
                }
            }
            return projectIndex;
        }
        #endregion


        #region InitialComboBoxItems
        /// <summary>
        /// Initial Phase filter combox item based on project file
        /// </summary>
        public static void InitialPhaseFiltersComboBox(Autodesk.Revit.DB.Document doc, DocumentSettings settings, System.Windows.Forms.ComboBox comboBox)
        {
            // Any exception is swallowed by the empty catch, so the caller gets no signal. The
            // settings fields change only if every earlier step succeeded.
            try
            {
                // Binds every phase filter name in the document and, when there are any, selects
                // the saved index. It then copies the list and the chosen name into settings.
                var phaseFilters = (new Autodesk.Revit.DB.FilteredElementCollector(doc)
                        .OfClass(typeof(Autodesk.Revit.DB.PhaseFilter)).Select((p) => p.Name)).ToList();
                
                if (phaseFilters != null)
                {
                    comboBox.DataSource = phaseFilters;
                }
            if (phaseFilters.Any())
            {
                comboBox.SelectedIndex = settings.SelectedPhaseFilterIndex >= 0 ? settings.SelectedPhaseFilterIndex : 0;
                settings.PhaseFiltersList = phaseFilters;
                settings.SelectedPhaseFilterName = comboBox.SelectedItem.ToString();
            }
                
            }
            catch (Exception)
            {}

        }

        /// <summary>
        /// Initial phases combobox items based on project file
        /// </summary>
        public static void InitialPhasesComboBox(Autodesk.Revit.DB.Document doc, DocumentSettings settings, System.Windows.Forms.ComboBox comboBox)
        {
            try
            {
                const string newConstructionPhase = "New Construction";
                // Collects the names of all phases in the document, in collector order, to bind to
                // the combo box.
                var phases = (new Autodesk.Revit.DB.FilteredElementCollector(doc)
                        .OfClass(typeof(Autodesk.Revit.DB.Phase))
                        .Select((p) => p.Name)).ToList();

                if (phases != null && phases.Any())
                {
                    comboBox.DataSource = phases;
                    // Without a saved phase index, the default is the position of the phase named
                    // "New Construction". IndexOf gives -1 when no item has that name, and the ??
                    // 0 applies only if Items is null.
                    var index = comboBox.Items?.IndexOf(newConstructionPhase) ?? 0;
                    // SelectedPhaseIndex starts at -1 in DocumentSettings, so a new settings
                    // object takes the default index.
                    comboBox.SelectedIndex = settings.SelectedPhaseIndex >= 0 ? settings.SelectedPhaseIndex : index;
                    settings.PhasesList = phases;
                    // The chosen name and the full list are written back to settings, so the
                    // choice travels with this document's settings.
                    settings.SelectedPhaseName = comboBox.SelectedItem.ToString();
                }

            }
            catch (Exception)
            { }

        }
        #endregion
    }

    /// <summary>
    /// Holds one document's export and journal choices. The phase helpers in GHSettings fill its
    /// phase lists and selected names, and GHSettings.Upgrade discards entries without a
    /// ProjectInfo.
    /// </summary>
    public class DocumentSettings
    {
        #region variables

        public List<string> PropertiesListRevitName = new List<string>();
        public List<string> PropertiesListGlasshouseName = new List<string>();
        public List<string> CategoriesList = new List<string>();

        public List<string> PhaseFiltersList = new List<string>();
        public List<string> PhasesList = new List<string>();
        /// <summary>
        /// -1 means no saved choice, which makes InitialPhasesComboBox fall back to its default
        /// phase.
        /// </summary>
        public int SelectedPhaseIndex { get; set; } = -1;

        #endregion

        public string XmlFilePath { get; set; }
        public string csvFilePathString { get; set; }

        public ProjectInfo ProjectInfo { get; set; }

        public ModelInfo Model { get; set; }
        public bool ExportToFile { get; set; }
        public bool ToUpdateModel { get; set; }
        public bool ImportFormFile { get; set; }
        public string ImportDateTimeStr { get; set; }

        public string LastChangeDateTimeStr { get; set; }

        public string SharedParamterFile { get; set; }
        public bool UseSharedParamterFile { get; set; }

        public bool isFilterProperties { get; set; }

        public bool IsExportAllWithSameRevitNames { get; set; }

        public string viewHuman_name { get; set; }
        public int ExportCateViewType { get; set; }

        public long CurrentViewId { get; set; }

        public string CurrentViewName { get; set; }


        public int PropertiesFilterOption { get; set; }

        public int ItemIndexToMatch { get; set; }
        /// <summary>
        /// Starts as an empty list, unlike selectedJournalViewList, which stays null until it is
        /// assigned.
        /// </summary>
        public List<int> ItemIndeiceToTag { get; set; } = new List<int>();

        public string familyNameHeader = "Family name";
        public string familyTypeHeader = "Type name";
        public string familyVersionParameter = "FamilyVersion";
        public bool exportGrossAreas { get; set; } = false;

        public int DesignOptionMode { get; set; }

        /// <summary>
        /// Gives SharedParamterFile a default location; UseSharedParamterFile is left false.
        /// </summary>
        public DocumentSettings()
        {
            SharedParamterFile = "http://parameters.example/SharedParameterFile.txt";
        }

        public string familyCategory { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to transfer the Glasshouse GUID of mapped objects to the corresponding Revit objects.
        /// </summary>
        public bool bTransferGLGUIDToObjs { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to create missing journal entries.
        /// </summary>
        public bool bCreateMissingEntries { get; set; }

        /// <summary>
        /// Gets or sets the selected journal mapping rule type.
        /// </summary>
        public JournalMappingRuleType journalMapRuleType { get; set; }

        /// <summary>
        /// Gets or sets the list of selected journal views.
        /// </summary>
        public List<string> selectedJournalViewList { get; set; }

        public bool showModelCategoriesOnly { get; set; }

        public string sharedParamFileLocation { get; set; }
        public string sharedParamFileName { get; set; }

        /// <summary>
        /// Has no initializer, so it starts at 0, and InitialPhaseFiltersComboBox then selects the
        /// first phase filter for a new settings object.
        /// </summary>
        public int SelectedPhaseFilterIndex { get; set; }
        public string SelectedPhaseFilterName { get; set; }
        public string SelectedPhaseName { get; set; }
        public bool skipDesignOptionFilter { get; set; }
        public bool skipPhasenFilter { get; set; }
    }

    /// <summary>
    /// Simple holder stored as a value in GHSettings.Categories; both its values are kept as
    /// strings.
    /// </summary>
    public class GHCategories
    {
        public string ProjectId { get; set; }
        public string CategoriesToExport { get; set; }

        public GHCategories()
        { }
    }

}
