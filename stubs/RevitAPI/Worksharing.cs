// Stand-in for the Revit host API (README): worksharing and transaction groups. A document whose
// file names a "CentralModel" path is workshared; the stand-in has one user, who owns every
// element, and only this session writes the central file. Written from the suite's callers.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        [JsonProperty("CentralModel")] string centralModel;

        public bool IsWorkshared => centralModel != null;
        public ModelPath GetWorksharingCentralModelPath() => centralModel == null ? null : new ModelPath(centralModel);

        /// <summary>Writes the document to its central file, and to its own file when asked to.</summary>
        public void SynchronizeWithCentral(TransactWithCentralOptions transactOptions, SynchronizeWithCentralOptions options)
        {
            File.WriteAllText(centralModel, Write());
            if (options.SaveLocalAfter) Save();
        }
    }

    public enum ModelUpdatesStatus { CurrentWithCentral, NotYetInCentral, DeletedInCentral, UpdatedInCentral }
    public enum CheckoutStatus { OwnedByCurrentUser, OwnedByOtherUser, NotOwned }

    public static class WorksharingUtils
    {
        public static ModelUpdatesStatus GetModelUpdatesStatus(Document document, ElementId elementId) => ModelUpdatesStatus.CurrentWithCentral;
        public static CheckoutStatus GetCheckoutStatus(Document document, ElementId elementId) => CheckoutStatus.OwnedByCurrentUser;
        public static ICollection<ElementId> CheckoutElements(Document document, ICollection<ElementId> elementsToCheckout) => new List<ElementId>(elementsToCheckout);
    }

    public class TransactWithCentralOptions { }

    public class SynchronizeWithCentralOptions
    {
        public string Comment { get; set; }
        public bool SaveLocalAfter { get; set; } = true;
        public RelinquishOptions RelinquishOptions { get; private set; }
        public void SetRelinquishOptions(RelinquishOptions options) { RelinquishOptions = options; }
    }

    public class RelinquishOptions
    {
        public RelinquishOptions(bool relinquishEverything) { RelinquishEverything = relinquishEverything; }
        public bool RelinquishEverything { get; }
    }

    public class ModelPath
    {
        internal ModelPath(string path) { Path = path; }
        internal string Path { get; }
    }

    public static class ModelPathUtils
    {
        public static string ConvertModelPathToUserVisiblePath(ModelPath path) => path.Path;
        public static ModelPath ConvertUserVisiblePathToModelPath(string path) => new ModelPath(path);
    }

    /// <summary>Groups transactions; assimilating keeps what they changed.</summary>
    public class TransactionGroup
    {
        TransactionStatus status;

        public TransactionGroup(Document document, string name) { }
        public TransactionStatus Start() => status = TransactionStatus.Started;
        public TransactionStatus Assimilate() => status = TransactionStatus.Committed;
    }
}
