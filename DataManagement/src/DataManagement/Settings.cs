/*
 * Keeps plug-in settings in one static Settings.Instance, which is read from and written to an XML
 * file under the common application data folder. LoadSettings replaces Instance with the file's
 * contents and drops document entries that have no project; SaveSettings writes Instance back.
 * GetProjectIDs uses the stored server, API version and key to fetch the project list into
 * Instance. BuiltInParameterGroupLookup maps Revit's display labels for parameter groups back to
 * their enum values.
 */
using System;
using System.Collections.Generic;
using Toolkit.Utility;
using System.IO;
using Autodesk.Revit.DB;

namespace DataManagement
{
    public class Settings
    {
        /// <summary>
        /// Starts as a default object so callers have settings before any load. LoadSettings
        /// replaces it, so a reference taken earlier can go stale.
        /// </summary>
        public static Settings Instance = new Settings();

        public static string settingsFileFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
        /// <summary>
        /// On a typical Windows setup this resolves to ProgramData\FamilyUpdater\Settings.xml.
        /// </summary>
        public static string settingsFilePath = Path.Combine(settingsFileFolderPath, "FamilyUpdater", "Settings.xml");

        public SerializableDictionary<string, DocumentSettings> DocSettings { get; set; }

        public List<GlassHouseClient.ProjectInfo> ProjectInfos;

        public SerializableDictionary<string, Categories> Categories { get; set; }

        public string Server { get; set; }
        public string ApiVersion { get; set; }
        public string ApiKey { get; set; }

        /// <summary>
        /// All three connection values must be non-blank; any one of them being empty or whitespace
        /// makes this false.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrWhiteSpace(Server) ||
                string.IsNullOrWhiteSpace(ApiVersion) ||
                string.IsNullOrWhiteSpace(ApiKey))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes document entries whose Project is null. Keys are collected first because
        /// removing from the dictionary while enumerating it would throw. A null DocSettings is
        /// left as is.
        /// </summary>
        public void Upgrade()
        {
            if (DocSettings == null) { }
            else
            {
                var removal = new List<string>();
                foreach (var item in DocSettings)
                {
                    if (item.Value.Project == null)
                        removal.Add(item.Key);
                }
                foreach (var key in removal)
                    DocSettings.Remove(key);
            }
        }

        /// <summary>
        /// When ApiKey is blank, SettingForm is shown, and cancelling it throws. After OK, the
        /// token is built from ApiKey as it stands at that point.
        /// </summary>
        public GlassHouseClient.Token.AccessToken GetAccessToken()
        {
            if (string.IsNullOrWhiteSpace(ApiKey))
            {
                var form = new SettingForm();
                if (form.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    throw new Exception("Please finish the Application Settings.");
                }
            }

            var token = new GlassHouseClient.Token.AccessToken() { Token = ApiKey };

            return token;
        }

        /// <summary>
        /// Fills Instance.ProjectInfos and returns how many projects came back. Errors from the
        /// client or from GetAccessToken propagate to the caller.
        /// </summary>
        public static int GetProjectIDs()
        {
            var client = new GlassHouseClient.GlassHouseClientServiceClient(new GlassHouseClient.ServiceParam(Settings.Instance.Server, Settings.Instance.ApiVersion), true);
            Settings.Instance.ProjectInfos = client.GetProjectInfos(Settings.Instance.GetAccessToken());
            return Settings.Instance.ProjectInfos.Count;
        }

        public Settings()
        {
            DocSettings = new SerializableDictionary<string, DocumentSettings>();
            Categories = new SerializableDictionary<string, Categories>();
        }

        /// <summary>
        /// Returns false when the file is missing or reads as null; Instance is unchanged in both
        /// cases.
        /// </summary>
        public static bool LoadSettings()
        {
            if (File.Exists(settingsFilePath))
            {
                Settings settings = XmlFile.Read<Settings>(settingsFilePath);
                if (settings == null) return false;
                Settings.Instance = settings;
                Settings.Instance.Upgrade();
            }
            else
            {
                return false;
            }

            return true;
        }

        public static bool SaveSettings()
        {
            return XmlFile.Write(settingsFilePath, Settings.Instance);
        }
    }

    public class DocumentSettings
    {
        public string XmlFilePath { get; set; }
        public GlassHouseClient.ProjectInfo Project { get; set; }
        public GlassHouseClient.ModelInfo Model { get; set; }
        public bool ExportToFile { get; set; }
        public bool ToUpdateModel { get; set; }
        public bool ImportFormFile { get; set; }
        public string ImportDateTimeStr { get; set; }
        public string SharedParamterFile { get; set; }
        public bool UseSharedParamterFile { get; set; }
        public string CategoriesToExport { get; set; }
        public DocumentSettings()
        {
            // Each new instance starts with a fixed shared-parameter file location.
            SharedParamterFile = "http://shared-parameters.example/SharedParameter.txt";
        }
    }

    public class Categories
    {
        public string ProjectId { get; set; }
        public string CategoriesToExport { get; set; }
        public Categories() { }
    }

    public class BuiltInParameterGroupLookup
    {
        private Dictionary<string, BuiltInParameterGroup> _lookup;
        public BuiltInParameterGroupLookup()
        {
            _lookup = new Dictionary<string, BuiltInParameterGroup>();
            BuildLookup();
        }
        /// <summary>
        /// An unknown label returns BuiltInParameterGroup.INVALID instead of throwing.
        /// </summary>
        public BuiltInParameterGroup this[string label]
        {
            get
            {
                if (_lookup.ContainsKey(label))
                {
                    return _lookup[label];
                }
                else
                {
                    return BuiltInParameterGroup.INVALID;
                }
            }
        }
        /// <summary>
        /// Keys are Revit's display labels for the groups. When several enum values share a label,
        /// the first one enumerated keeps it.
        /// </summary>
        private void BuildLookup()
        {
            Array groups = Enum.GetValues(typeof(BuiltInParameterGroup));
            foreach (BuiltInParameterGroup group in groups)
            {
                string label = LabelUtils.GetLabelFor(group);
                if (!_lookup.ContainsKey(label))
                    _lookup.Add(label, group);
            }
        }
    }
}
