// Stand-in for the Revit host API (README): model updaters, which add-ins register at start-up, and
// the id of the add-in being started. Written from the suite's callers; the registry keeps the
// updaters by id (no triggers are added by the callers, so none fire).
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class AddInId
    {
        public AddInId(Guid id) { Id = id; }
        internal Guid Id { get; }
    }

    public class UpdaterId
    {
        readonly Guid addInId, updaterId;

        public UpdaterId(AddInId addInId, Guid updaterGuid)
        {
            this.addInId = addInId.Id;
            updaterId = updaterGuid;
        }

        public override bool Equals(object other) => other is UpdaterId id && id.addInId == addInId && id.updaterId == updaterId;
        public override int GetHashCode() => updaterId.GetHashCode();
    }

    public class UpdaterData { }

    public enum ChangePriority { Structure, FloorsRoofsStructuralWalls }

    public interface IUpdater
    {
        void Execute(UpdaterData data);
        string GetAdditionalInformation();
        ChangePriority GetChangePriority();
        UpdaterId GetUpdaterId();
        string GetUpdaterName();
    }

    public static class UpdaterRegistry
    {
        static readonly Dictionary<UpdaterId, IUpdater> updaters = new Dictionary<UpdaterId, IUpdater>();

        public static void RegisterUpdater(IUpdater updater)
        {
            if (updaters.ContainsKey(updater.GetUpdaterId())) throw new ArgumentException("The updater " + updater.GetUpdaterName() + " is already registered.");
            updaters.Add(updater.GetUpdaterId(), updater);
        }

        public static void RemoveAllTriggers(UpdaterId id)
        {
            if (!updaters.ContainsKey(id)) throw new ArgumentException("No updater of this id is registered.");
        }
    }
}
