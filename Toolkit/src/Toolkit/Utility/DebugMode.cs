/*
 * Keeps on/off switches keyed by the DebugModeType enum, each with a default and display name
 * taken from a DebugModeAttribute on its enum member. A mode's value is read from the DebugModes
 * section of Debug.ini, next to the executing assembly, the first time it is asked for; after that
 * it comes from a dictionary cache. SetDebugMode changes only the cache until SaveDebugModes
 * rewrites the file from it. The static members go through one lazily created instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Toolkit.Logging;

namespace Toolkit.Utility
{
    /// <summary>
    /// Placed on DebugModeType members; when a member has none, GetAttribute falls back to a false
    /// default and an empty display name.
    /// </summary>
    public class DebugModeAttribute : Attribute
    {
        public DebugModeAttribute(bool defaultValue = false, string displayName = "")
        {
            DefaultValue = defaultValue;
            DisplayName = displayName;
        }

        public bool DefaultValue { get; set; }

        public string DisplayName { get; set; }
        public override string ToString()
        {
            return this.GetObjectString(',', true);
        }
    }

    public class DebugMode
    {
        private const string _IniFileName = "Debug.ini";

        private static DebugMode _Instance;
        public static DebugMode Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new DebugMode();
                }

                return _Instance;
            }
        }

        private const string _SectionName = "DebugModes";

        /// <summary>
        /// Holds each mode once it has been read or set; SaveDebugModes writes only from this
        /// cache, so modes never touched are not saved.
        /// </summary>
        private Dictionary<DebugModeType, bool> _DebugModeDict = new Dictionary<DebugModeType, bool>();
        private IniFile _DebugIniFile = null;

        public DebugMode()
        {
            var iniFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), _IniFileName);
            ShowDebugModes = true;
            _DebugIniFile = new IniFile(iniFile);
        }

        /// <summary>
        /// On a cache miss, the ini value is used, or the attribute default when that value is
        /// missing, blank or not a bool. The result is cached either way.
        /// </summary>
        public bool GetDebugMode(DebugModeType type)
        {
            if (_DebugModeDict.Keys.Contains(type))
            {
                return _DebugModeDict[type];
            }

            var result = Read(type.ToString(), this.GetAttribute(type).DefaultValue);
            _DebugModeDict[type] = result;

            return result;
        }
        /// <summary>
        /// The DefaultValue of each returned attribute is overwritten with the mode's current
        /// value, not its declared default. Reading every mode also fills the cache for all of
        /// them, so a later SaveDebugModes considers every mode.
        /// </summary>
        public Dictionary<DebugModeType, DebugModeAttribute> GetAllDebugModes()
        {
            var strBuilder = new StringBuilder();
            strBuilder.AppendLine("Load debug modes");
            var dict = new Dictionary<DebugModeType, DebugModeAttribute>();
            foreach (var item in Enum.GetValues(typeof(DebugModeType)))
            {
                var type = (DebugModeType)item;
                var att = GetAttribute(type);

                var result = GetDebugMode(type);

                att.DefaultValue = result;
                dict[type] = att;
                strBuilder.AppendLine(string.Format("{0}={1}", type, result));
            }
            Logger.Info(strBuilder.ToString());
            return dict;
        }

        public void SaveDebugModes()
        {
            var strBuilder = new StringBuilder();
            strBuilder.AppendLine("Save Debug Mode");

            var iniFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), _IniFileName);
            if (!File.Exists(iniFile))
            {
                using (File.Create(iniFile)) { }
            }
            FileUtils.PrepareFileForWrite(iniFile, true);
            // The new IniFile is bound after the file is prepared, and it also becomes the one
            // Read uses for modes not yet cached.
            _DebugIniFile = new IniFile(iniFile);
            foreach (var kvp in _DebugModeDict)
            {
                var att = GetAttribute(kvp.Key);
                // Values equal to the default are skipped; the file was emptied above, so such a
                // mode reads its default at the next start.
                if (att.DefaultValue == kvp.Value)
                    continue;

                strBuilder.AppendLine(string.Format("{0}={1}", kvp.Key, kvp.Value));
                _DebugIniFile.Write(_SectionName, Enum.GetName(typeof(DebugModeType), kvp.Key), kvp.Value.ToString());
            }

            Logger.Info(strBuilder.ToString());
        }

        public void SetDebugMode(DebugModeType type, bool value)
        {
            Logger.Info(string.Format("Set DebugMode Key={0}, Value={1}", type, value));
            _DebugModeDict[type] = value;
        }

        public static bool Enabled(DebugModeType type)
        {
            return Instance.GetDebugMode(type);
        }

        public static bool WillShowDebugModes()
        {
            return Instance.ShowDebugModes;
        }

        public bool ShowDebugModes { get; set; }

        /// <summary>
        /// bool.Parse accepts True or False in any letter case; any other text is logged and the
        /// default is used.
        /// </summary>
        private bool Read(string key, bool defaulValue)
        {
            if (_DebugIniFile == null)
                return defaulValue;

            var str = _DebugIniFile.ReadValue(_SectionName, key, 255);
            if (string.IsNullOrWhiteSpace(str))
                return defaulValue;

            try
            {
                var value = bool.Parse(str);
                Logger.Info(string.Format("Use {0} for {1}", value, key));
                return value;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, string.Format("Cannot parse the debug mode={0}, Value={1}", key, str));
                return defaulValue;
            }
        }

        /// <summary>
        /// Looks up the enum field with the same name as the value and returns its first
        /// DebugModeAttribute, or a new attribute with a false default when there is none.
        /// </summary>
        private DebugModeAttribute GetAttribute(DebugModeType debugMode)
        {
            Type type = debugMode.GetType();
            FieldInfo fieldInfo = type.GetField(debugMode.ToString()); // fieldInfo of Enum.value
            object[] customAttributes = fieldInfo.GetCustomAttributes(typeof(DebugModeAttribute), false);
            foreach (DebugModeAttribute debugModeAttribute in customAttributes)
            {
                return debugModeAttribute;
            }

            return new DebugModeAttribute(false);
        }
    }
}
