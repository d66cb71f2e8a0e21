// Stand-in for Revit's API (RevitAPI.dll), written from the add-in's calls so that it builds and
// its tests run without Revit; not Autodesk's code. A rollback deletes the elements made since
// the start; other changes stay.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public enum TransactionStatus
    {
        Uninitialized = 0,
        Started = 1,
        RolledBack = 2,
        Committed = 3
    }

    public class Transaction : IDisposable
    {
        private readonly Document _document;
        private int _elementCount;

        public Transaction(Document document, string name)
        {
            _document = document ?? throw new ArgumentNullException(nameof(document));
            Name = name;
        }

        public string Name { get; }
        public TransactionStatus Status { get; private set; } = TransactionStatus.Uninitialized;

        public TransactionStatus Start()
        {
            if (Status != TransactionStatus.Uninitialized) throw new InvalidOperationException("The transaction has already been started.");
            _elementCount = _document.ElementCount;
            // Revit refuses to start a transaction while another one is open in the document. This
            // stub lets transactions nest and only counts how many are open.
            _document.OpenTransactions++;
            return Status = TransactionStatus.Started;
        }

        public TransactionStatus Commit() => End(TransactionStatus.Committed);

        public TransactionStatus RollBack()
        {
            if (Status == TransactionStatus.Started) _document.DeleteCreatedSince(_elementCount);
            return End(TransactionStatus.RolledBack);
        }

        private TransactionStatus End(TransactionStatus status)
        {
            if (Status != TransactionStatus.Started) throw new InvalidOperationException("The transaction has not been started.");
            _document.OpenTransactions--;
            return Status = status;
        }

        public bool HasStarted() => Status != TransactionStatus.Uninitialized;
        public bool HasEnded() => Status == TransactionStatus.Committed || Status == TransactionStatus.RolledBack;

        public void Dispose()
        {
            if (Status == TransactionStatus.Started) RollBack();
        }
    }

    /// <summary>
    /// This stub has no Commit or Assimilate, so a started group can only end by RollBack or on
    /// Dispose. Revit's group can also be committed or assimilated.
    /// </summary>
    public class TransactionGroup : IDisposable
    {
        private readonly Document _document;
        private int _elementCount;

        public TransactionGroup(Document document, string name)
        {
            _document = document ?? throw new ArgumentNullException(nameof(document));
            Name = name;
        }

        public string Name { get; }
        public TransactionStatus Status { get; private set; } = TransactionStatus.Uninitialized;

        public TransactionStatus Start()
        {
            if (Status != TransactionStatus.Uninitialized) throw new InvalidOperationException("The group has already been started.");
            _elementCount = _document.ElementCount;
            return Status = TransactionStatus.Started;
        }

        public TransactionStatus RollBack()
        {
            if (Status == TransactionStatus.Started) _document.DeleteCreatedSince(_elementCount);
            return End(TransactionStatus.RolledBack);
        }

        private TransactionStatus End(TransactionStatus status)
        {
            if (Status != TransactionStatus.Started) throw new InvalidOperationException("The group has not been started.");
            return Status = status;
        }

        public bool HasStarted() => Status != TransactionStatus.Uninitialized;
        public bool HasEnded() => Status == TransactionStatus.Committed || Status == TransactionStatus.RolledBack;

        public void Dispose()
        {
            if (Status == TransactionStatus.Started) RollBack();
        }
    }

    public enum ChangePriority
    {
        Views = 0,
        Annotations = 1,
        GridsLevelsReferencePlanes = 2,
        DetailComponents = 3,
        FloorsRoofsStructuralWalls = 4,
        DoorsOpeningsWindows = 5,
        RoomsSpacesZones = 6,
        MEPAccessoriesFittingsSegmentsWires = 7,
        MEPFixtures = 8,
        MEPSystems = 9,
        Structure = 10
    }

    public class ChangeType
    {
        internal static ChangeType Any { get; } = new ChangeType();
        private ChangeType() { }
    }

    public class UpdaterId
    {
        private readonly AddInId _addInId;
        private readonly Guid _guid;

        public UpdaterId(AddInId addInId, Guid guid) { _addInId = addInId; _guid = guid; }

        public AddInId GetAddInId() => _addInId;
        public Guid GetGUID() => _guid;
    }

    public class UpdaterData
    {
        private readonly Document _document;
        private readonly ICollection<ElementId> _added, _modified, _deleted;

        /// <summary>
        /// Stand-in constructor: the changes one update reports.
        /// </summary>
        public UpdaterData(Document document, ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted)
        {
            _document = document; _added = added; _modified = modified; _deleted = deleted;
        }

        public Document GetDocument() => _document;
        public ICollection<ElementId> GetAddedElementIds() => _added;
        public ICollection<ElementId> GetModifiedElementIds() => _modified;
        public ICollection<ElementId> GetDeletedElementIds() => _deleted;
    }

    public interface IUpdater
    {
        void Execute(UpdaterData data);
        string GetAdditionalInformation();
        ChangePriority GetChangePriority();
        UpdaterId GetUpdaterId();
        string GetUpdaterName();
    }

    /// <summary>
    /// The session's updaters by their GUID, with their triggers and whether they are enabled.
    /// </summary>
    public static class UpdaterRegistry
    {
        private class Registration
        {
            public IUpdater Updater;
            public bool IsOptional;
            public bool IsEnabled = true;
            public readonly List<KeyValuePair<ElementFilter, ChangeType>> Triggers = new List<KeyValuePair<ElementFilter, ChangeType>>();
        }

        /// <summary>
        /// Triggers and the enabled flag are only stored: nothing in this stub calls an updater's
        /// Execute. Revit calls Execute when a transaction changes elements that match a trigger.
        /// </summary>
        private static readonly Dictionary<Guid, Registration> Registrations = new Dictionary<Guid, Registration>();

        private static Registration Get(UpdaterId id) =>
            Registrations.TryGetValue(id.GetGUID(), out var registration) ? registration : throw new ArgumentException("The updater is not registered.");

        public static void RegisterUpdater(IUpdater updater, bool isOptional)
        {
            var guid = updater.GetUpdaterId().GetGUID();
            if (Registrations.ContainsKey(guid)) throw new InvalidOperationException("The updater is already registered.");
            Registrations[guid] = new Registration { Updater = updater, IsOptional = isOptional };
        }

        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change) =>
            Get(id).Triggers.Add(new KeyValuePair<ElementFilter, ChangeType>(filter, change));

        public static void UnregisterUpdater(UpdaterId id)
        {
            Get(id);
            Registrations.Remove(id.GetGUID());
        }

        public static bool IsUpdaterRegistered(UpdaterId id) => Registrations.ContainsKey(id.GetGUID());
        public static bool GetIsUpdaterOptional(UpdaterId id) => Get(id).IsOptional;

        public static void EnableUpdater(UpdaterId id) => Get(id).IsEnabled = true;
        public static void DisableUpdater(UpdaterId id) => Get(id).IsEnabled = false;
    }
}
