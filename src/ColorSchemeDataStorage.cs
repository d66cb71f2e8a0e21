/*
 * Stores per-item-type colour scheme settings in an extensible storage entity attached to the
 * document's project information. Each ItemTypeWrapper is serialised to a string and kept in a map
 * keyed by the integer value of its ItemType, next to an integer version field. The schema is
 * looked up or built on first use and cached in a static field. Readers return empty results when
 * the entity is missing or invalid, or when CheckVersion is on and the entity carries another
 * version. Writers need a transaction that has started and not ended, because Revit accepts
 * document changes only inside an open transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using JetBrains.Annotations;
using WelvaTra.Shared.Revit;

namespace WelvaTra.Revit.Rooms3D
{
    internal class ColorSchemeDataStorage
    {
        #region Public Methods

        [NotNull]
        public static List<ItemTypeWrapper> GetData(Document doc)
        {
            var entity = doc?.ProjectInformation?.GetEntity(Schema);
            if (entity?.IsValid() != true)
                return new List<ItemTypeWrapper>();

            // Example: with CheckVersion true and a stored Version of 0, the value differs from
            // CurrentVersion 1, so the stored data is ignored.
            if (CheckVersion && !IsVersionValid(entity, CurrentVersion))
                return new List<ItemTypeWrapper>();

            var dict = entity.Get<IDictionary<int, string>>(DataFieldName);
            // Entries whose string deserialises to null are dropped rather than returned.
            var data = dict?.Select(t => t.Value.Deserialize<ItemTypeWrapper>()).Where(t => t != null).ToList();
            return data ?? new List<ItemTypeWrapper>();
        }

        [CanBeNull]
        public static ItemTypeWrapper GetData(Document doc, ItemType itemType)
        {
            var entity = doc?.ProjectInformation?.GetEntity(Schema);
            if (entity?.IsValid() != true) return null;
            if (CheckVersion && !IsVersionValid(entity, CurrentVersion)) return null;

            var dict = entity.Get<IDictionary<int, string>>(DataFieldName);
            // Only the key for the requested type is read; a missing map or key returns null.
            return dict != null && dict.TryGetValue((int) itemType, out var serialised) ? serialised.Deserialize<ItemTypeWrapper>() : null;
        }

        public static bool SaveData(Document doc, Transaction tr, List<ItemTypeWrapper> itemTypeWrappers)
        {
            if (doc?.ProjectInformation == null || tr == null || !tr.HasStarted() || tr.HasEnded()) return false;

            var entity = doc.ProjectInformation.GetEntity(Schema);
            // An absent or invalid entity is deleted and replaced by a fresh one, so the write
            // below targets a new entity.
            if (entity?.IsValid() != true)
            {
                doc.ProjectInformation.DeleteEntity(Schema);
                entity = new Entity(Schema);
            }

            // The whole map is rebuilt from the given list, so any type left out of the list is no
            // longer stored after this call.
            IDictionary<int, string> dict = itemTypeWrappers.ToDictionarySafe(t => (int) t.ItemType, t => t.Serialize());

            // Every write stamps the current version, which keeps the read-side version check
            // passing for data saved here.
            entity.Set(VersionFieldName, CurrentVersion);
            entity.Set(DataFieldName, dict);

            doc.ProjectInformation.SetEntity(entity);
            return true;
        }

        public static bool RemoveItem(Document doc, Transaction tr, ItemType itemType)
        {
            if (doc?.ProjectInformation == null || tr == null || !tr.HasStarted() || tr.HasEnded()) return false;

            var entity = doc.ProjectInformation.GetEntity(Schema);
            if (entity?.IsValid() != true)
            {
                doc.ProjectInformation.DeleteEntity(Schema);
                entity = new Entity(Schema);
            }

            var dict = entity.Get<IDictionary<int, string>>(DataFieldName);
            // A null map, or a type that was never stored, returns false and writes nothing.
            if (dict == null || !dict.ContainsKey((int) itemType)) return false;

            dict.Remove((int) itemType);

            // The trimmed map is set back on the entity and the entity is attached again, because
            // entity changes reach the document only through SetEntity.
            entity.Set(VersionFieldName, CurrentVersion);
            entity.Set(DataFieldName, dict);

            doc.ProjectInformation.SetEntity(entity);
            return true;
        }

        public static bool EraseData(Document doc, Transaction tr)
        {
            if (doc?.ProjectInformation == null || tr == null || !tr.HasStarted() || tr.HasEnded()) return false;

            // Returns whether an entity for this schema was deleted from the project information.
            return doc.ProjectInformation.DeleteEntity(Schema);
        }

        #endregion Public Methods

        #region Private Fields

        /// <summary>
        /// Written into every saved entity and compared on read; raising it makes earlier saved
        /// data unreadable while CheckVersion is true.
        /// </summary>
        private const int CurrentVersion = 1;
        private const string DataFieldName = "Data";
        private const string TypeName = nameof(ColorSchemeDataStorage);
        private const string VersionFieldName = "Version";
        private static readonly Guid Guid = new Guid("3ADA88B1-8B79-4D89-8BE7-6BDB5132323E");

        #endregion Private Fields

        #region Internal Properties

        /// <summary>
        /// A static switch shared by all calls; false skips the version comparison in both GetData
        /// overloads.
        /// </summary>
        internal static bool CheckVersion { get; set; } = true;

        #endregion Internal Properties

        #region Private Properties

        private static Schema _schema;

        private static Schema Schema => _schema ?? (_schema = GetSchema(TypeName, Guid));

        #endregion Private Properties

        #region Private Methods

        [NotNull]
        private static Schema GetSchema(string typeName, Guid schemaGuid)
        {
            // A schema with this GUID that already exists is reused instead of being built again.
            var schema = Schema.Lookup(schemaGuid);
            if (schema != null) return schema;

            var builder = CreateSchemaBuilder(typeName + "Schema", schemaGuid);

            builder.AddSimpleField(VersionFieldName, typeof(int)).SetDocumentation(
                "Version of the WelvaTra 3D Rooms Color Scheme data.");

            builder.AddMapField(DataFieldName, typeof(int), typeof(string)).SetDocumentation(
                "Serialised Color Scheme data of the WelvaTra 3D Rooms addin.");

            // Finish produces the schema, named after this class plus "Schema", with an int
            // Version field and an int-to-string Data map.
            return builder.Finish();
        }

        private static SchemaBuilder CreateSchemaBuilder(string typeName, Guid schemaGuid)
        {
            var builder = new SchemaBuilder(schemaGuid);

            builder.SetSchemaName(typeName);
            builder.SetDocumentation($"Color Scheme data of the WelvaTra 3D Rooms addin.");

            // Links the schema to the add-in's id and sets its vendor id.
            builder.SetApplicationGUID(Rooms3DPlugin.AddInId.GetGUID());
            builder.SetVendorId("WELVARIA");

            return builder;
        }

        private static bool IsVersionValid(Entity entity, int currentVersion)
        {
            // Reads the Version field and accepts only an exact match.
            return entity.Get<int>(VersionFieldName) == currentVersion;
        }

        #endregion Private Methods

        #region Deprecated

        [CanBeNull]
        private static DataStorage GetDataStorage(Document doc, string schemaGuid)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(DataStorage)).FirstOrDefault(t =>
                       t != null && t.Name == schemaGuid && t.IsValidObject) as DataStorage;
        }

        [NotNull]
        private static DataStorage CreateDataStorage(Document doc, string schemaGuid)
        {
            var ds = DataStorage.Create(doc);
            ds.Name = schemaGuid;
            return ds;
        }

        #endregion Deprecated
    }
}
