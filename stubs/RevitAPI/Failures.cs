// Stand-in for the Revit host API (README): the application's failures processor. The stand-in's
// transactions raise no failures, so a registered processor is kept and not called. Written from the
// suite's callers.
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB
{
    public enum FailureProcessingResult { Continue, ProceedWithCommit, ProceedWithRollBack }

    public interface IFailuresProcessor
    {
        FailureProcessingResult ProcessFailures(FailuresAccessor data);
        void Dismiss(Document document);
    }

    /// <summary>The warnings and errors of a transaction being committed.</summary>
    public class FailuresAccessor
    {
        internal readonly List<string> Warnings = new List<string>();

        public void DeleteAllWarnings() => Warnings.Clear();
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        internal static IFailuresProcessor FailuresProcessor { get; private set; }

        /// <summary>The Revit version the suite is built for.</summary>
        public string VersionName => "2024";

        public static void RegisterFailuresProcessor(IFailuresProcessor processor) { FailuresProcessor = processor; }
    }
}
