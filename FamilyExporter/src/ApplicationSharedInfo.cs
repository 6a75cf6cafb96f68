using System.Collections.Generic;
using Autodesk.Revit.UI;

namespace FamilyExporter
{
    /// <summary>
    /// A request to the model from outside Revit's API context (the journal dialog, the live link):
    /// its fields are filled, actiontype set and s_exEvent raised, and the event's handler carries it
    /// out when Revit runs it.
    /// </summary>
    public static class ApplicationSharedInfo
    {
        public static ExternalEvent s_exEvent;
        /// <summary>MarkObjects between requests (ApplicationSharedInfoHandler).</summary>
        public static ActionType actiontype = ActionType.MarkObjects;
        /// <summary>The parameter that identifies the elements, e.g. GlassHouseJournalGUID.</summary>
        public static string parameterName;
        public static string parameterValue;
        public static List<string> parameterValueList = new List<string>();
        public static int targetedColIndex;
        public static string familyName;
        public static string familyType;
        public static int rowIndex;
        /// <summary>Journal row index to the version found for its family.</summary>
        public static Dictionary<int, string> IndexVersionInfo;
        /// <summary>The outcome of the last request, shown by the journal dialog.</summary>
        public static string message;

        /// <summary>
        /// Creates s_exEvent with ApplicationSharedInfoHandler, once; the commands that open the
        /// journal and the live link call it, in Revit's API context.
        /// </summary>
        public static void CreateEvent()
        {
            if (s_exEvent == null)
                s_exEvent = ExternalEvent.Create(new ApplicationSharedInfoHandler());
        }
    }

    public enum ActionType
    {
        HighlightObject,
        IsolateObjects,
        focus_RowsObjects,
        MarkObjects,
        ExecuteEvents,
        SelectObjects,
        LoadFamily,
        CheckFamilyVersion,
        tagTransfer
    }
}
