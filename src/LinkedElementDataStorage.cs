/*
 * Keeps, on a RevitLinkInstance, a map from element id integers to ids of attached elements,
 * stored in one Extensible Storage entity per link instance. The schema is found or built on first
 * use, with an int version field and an int-to-ElementId map field, and cached. GetData looks up
 * one key and resolves the stored id in the document that holds the link instance, not in the
 * element's own document. SaveData and RemoveData read the whole map, change one entry, and write
 * the full map and CurrentVersion back; both need a transaction that has started and not ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using JetBrains.Annotations;

// ReSharper disable once CheckNamespace
namespace WelvaTra.Revit.Rooms3D
{
    internal class LinkedElementDataStorage
    {
        // Version 0 => created in an old version
        // Version 1 => created in the current version.
        private const int CurrentVersion = 1;
        private const string VersionFieldName = "Version";
        private const string DataFieldName = "Data";

        private const string TypeName = "LinkedElementDataStorage";

        /// <summary>
        /// Different GUID from ElementDataStorage's schema, so the two kinds of data never share an
        /// entity.
        /// </summary>
        private static readonly Guid Guid = new Guid("83FB8B99-E501-4C79-BB29-8D438B9CD006");

        private static Schema _schema;

        private static Schema Schema => _schema ??= GetSchema(TypeName, Guid);

        internal static bool CheckVersion { get; set; } = true;

        [CanBeNull]
        public static Element GetData(RevitLinkInstance linkInstance, Element element)
        {
            // A null linkInstance is not checked here; the null-conditional call below turns it
            // into a null entity and a null result.
            if (element == null || !element.IsValidObject)
                return null;

            var linkInstanceEntity = linkInstance?.GetEntity(Schema);

            if (linkInstanceEntity == null || !linkInstanceEntity.IsValid())
                return null;

            if (CheckVersion && !IsVersionValid(linkInstanceEntity, CurrentVersion))
                return null;

            var data = linkInstanceEntity.Get<IDictionary<int, ElementId>>(DataFieldName);

            // Keyed by the integer value of the element's id: element 1234 looks up key 1234; a
            // missing key or an invalid stored id gives null.
            return data != null && data.TryGetValue(element.Id.IntegerValue, out var id) && id != null &&
                   id != ElementId.InvalidElementId
                ? linkInstance.Document.GetElement(id)
                : null;
        }

        /// <summary>
        /// Adds or replaces the entry for one element and keeps all other entries on the same link
        /// instance.
        /// </summary>
        public static bool SaveData(Transaction tr, RevitLinkInstance linkInstance, Element element,
            Element attachedElement)
        {
            if (linkInstance == null || element == null || attachedElement == null || tr == null || !tr.HasStarted() ||
                tr.HasEnded())
                return false;

            var linkInstanceEntity = linkInstance.GetEntity(Schema);

            // With no usable entity, any leftover one is deleted and a fresh one started, which
            // also means an empty map.
            if (linkInstanceEntity == null || !linkInstanceEntity.IsValid())
            {
                linkInstance.DeleteEntity(Schema);
                linkInstanceEntity = new Entity(Schema);
            }

            // An entity without a map yet gets a new empty dictionary.
            var data = linkInstanceEntity.Get<IDictionary<int, ElementId>>(DataFieldName) ??
                       new Dictionary<int, ElementId>();

            // Remove before Add because Dictionary.Add throws on an existing key; saving 1234→60
            // over {1234: 50} gives {1234: 60}.
            data.Remove(element.Id.IntegerValue);
            data.Add(element.Id.IntegerValue, attachedElement.Id);

            // The version is rewritten on every save, so a version 0 entity becomes readable by
            // GetData once any entry is saved.
            linkInstanceEntity.Set(VersionFieldName, CurrentVersion);
            linkInstanceEntity.Set(DataFieldName, data);

            linkInstance.SetEntity(linkInstanceEntity);

            return true;
        }

        /// <summary>
        /// Removes only one element's entry and returns true even if the key was absent; on a link
        /// with no valid entity it still writes a new entity with an empty map.
        /// </summary>
        public static bool RemoveData(Transaction tr, RevitLinkInstance linkInstance, Element element)
        {
            if (linkInstance == null || element == null || tr == null || !tr.HasStarted() || tr.HasEnded())
                return false;

            var linkInstanceEntity = linkInstance.GetEntity(Schema);

            if (linkInstanceEntity == null || !linkInstanceEntity.IsValid())
            {
                linkInstance.DeleteEntity(Schema);
                linkInstanceEntity = new Entity(Schema);
            }

            var data = linkInstanceEntity.Get<IDictionary<int, ElementId>>(DataFieldName) ??
                       new Dictionary<int, ElementId>();

            data.Remove(element.Id.IntegerValue);

            linkInstanceEntity.Set(VersionFieldName, CurrentVersion);
            linkInstanceEntity.Set(DataFieldName, data);

            linkInstance.SetEntity(linkInstanceEntity);

            return true;
        }

        [NotNull]
        private static Schema GetSchema(string typeName, Guid schemaGuid)
        {
            if (Schema.Lookup(schemaGuid) is { } schema)
                return schema;

            var builder = CreateSchemaBuilder(typeName + "Schema", schemaGuid);
            builder.AddSimpleField(VersionFieldName, typeof(int))
                .SetDocumentation("Version of the WelvaTra 3D Rooms attached element data.");
            // Map field: int keys for element id values, ElementId values for the attached
            // elements.
            builder.AddMapField(DataFieldName, typeof(int), typeof(ElementId))
                .SetDocumentation("Attached element data of the WelvaTra 3D Rooms addin.");
            return builder.Finish();
        }

        private static SchemaBuilder CreateSchemaBuilder(string typeName, Guid schemaGuid)
        {
            var schemaBuilder = new SchemaBuilder(schemaGuid);
            schemaBuilder.SetSchemaName(typeName);
            schemaBuilder.SetDocumentation("Attached element data of the WelvaTra 3D Rooms addin.");
            schemaBuilder.SetApplicationGUID(Rooms3DPlugin.AddInId.GetGUID());
            schemaBuilder.SetVendorId("WELVARIA");

            return schemaBuilder;
        }

        /// <summary>
        /// Exact match against CurrentVersion; any other stored version fails.
        /// </summary>
        private static bool IsVersionValid(Entity entity, int currentVersion) =>
            entity.Get<int>(VersionFieldName) == currentVersion;

        /// <summary>
        /// Finds the first DataStorage element whose Name equals the given string.
        /// </summary>
        [CanBeNull]
        private static DataStorage GetDataStorage(Document doc, string schemaGuid) =>
            new FilteredElementCollector(doc).OfClass(typeof(DataStorage))
                    .FirstOrDefault(t => t != null && t.Name == schemaGuid && t.IsValidObject) as DataStorage;

        [NotNull]
        private static DataStorage CreateDataStorage(Document doc, string schemaGuid)
        {
            var dataStorage = DataStorage.Create(doc);
            dataStorage.Name = schemaGuid;
            return dataStorage;
        }
    }
}
