using System.Collections;
using Autodesk.Revit.UI;

namespace TagObjectsDialog
{
    /// <summary>
    /// A request from the keynote dialog to the model, which the dialog cannot change outside Revit's
    /// API context: its fields are filled, actiontype set and s_exEvent raised, and the event's handler
    /// (ObjectTagger.ExternalEventSharedElement) carries it out when Revit runs it.
    /// </summary>
    public static class ApplicationSharedInfo
    {
        public static ExternalEvent s_exEvent;
        public static ActionType actiontype;
        /// <summary>The parameter read from the selected element: the journal GUID that the dialog's rows are highlighted by.</summary>
        public static string parameterName = PreviewCsv.taggedColumnName;
        public static string parameterValue;
        public static int targetedColIndex;
        public static string familyName;
        public static string familyType;
        public static int rowIndex;
        /// <summary>Grid row index to the version comparison of its family, where the project's copy is older.</summary>
        public static Hashtable IndexVersionInfo;
        /// <summary>The keynote file for the model's keynote table.</summary>
        public static string keynotesFile;
    }

    public enum ActionType
    {
        /// <summary>The handler's default: read parameterName of the selected element.</summary>
        GetParameterValue,
        HighlightEntry,
        ActiveDialog,
        LoadFamily,
        CheckFamilyVersion,
        ImportKeynotes
    }
}
