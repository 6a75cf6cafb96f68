namespace SystemFamilyGeneratorArranger
{
    public static class FormArranger
    {
        /// <summary>
        /// The arrangement file chosen for the generated types; empty means they are saved, one
        /// file per type.
        /// </summary>
        public static string ar_arrangementFilepath = "";
    }
}
