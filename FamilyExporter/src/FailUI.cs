using Autodesk.Revit.DB;

namespace FamilyExporter
{
    /// <summary>
    /// The application's failures processor in suppress-failures mode: warnings are deleted instead
    /// of being shown, so batch runs are not stopped by warning dialogs.
    /// </summary>
    public class FailUI : IFailuresProcessor
    {
        public FailureProcessingResult ProcessFailures(FailuresAccessor data)
        {
            data.DeleteAllWarnings();
            return FailureProcessingResult.Continue;
        }

        /// <summary>No failures UI is ever pending, so there is nothing to dismiss.</summary>
        public void Dismiss(Document document)
        {
        }
    }
}
