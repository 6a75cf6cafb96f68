namespace DataManagement
{
    /// <summary>
    /// The options of a run, kept in the user settings (Properties.Settings); SaveData stores them.
    /// </summary>
    public static class ConfigureData
    {
        /// <summary>
        /// Every property reads and writes Properties.Settings.Default in memory only; nothing
        /// reaches the user settings file until SaveData runs.
        /// </summary>
        static Properties.Settings Settings => Properties.Settings.Default;

        public static bool TemplateSubfolderIncluded { get => Settings.templateSubfolderIncluded; set => Settings.templateSubfolderIncluded = value; }
        public static bool RfaSubfolderIncluded { get => Settings.rfaSubfolderIncluded; set => Settings.rfaSubfolderIncluded = value; }
        public static string SelectedSetupName { get => Settings.SelectedSetupName; set => Settings.SelectedSetupName = value; }
        public static string OutputFilesLocation { get => Settings.OutputFilesLocation; set => Settings.OutputFilesLocation = value; }
        public static string SelectedPrinter { get => Settings.SelectedPrinter; set => Settings.SelectedPrinter = value; }
        public static string JournalFileNameFilePath { get => Settings.JournalFileNameFilePath; set => Settings.JournalFileNameFilePath = value; }

        /// <summary>
        /// Persists all six options at once, so a change that is not followed by this call is lost
        /// at the end of the session.
        /// </summary>
        public static void SaveData()
        {
            Settings.Save();
        }
    }
}
