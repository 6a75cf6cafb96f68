using System.Configuration;

namespace TagObjectsDialog.Properties
{
    /// <summary>The dialog's user settings (user.config).</summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>The keynote file written last, offered by the next keynote import.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string KeynoteFileName
        {
            get => (string)this["KeynoteFileName"];
            set => this["KeynoteFileName"] = value;
        }
    }
}
