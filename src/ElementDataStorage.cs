/*
 * Saves and reads back, through a Revit Extensible Storage entity on one element, the id of one
 * other element in the same document. The schema is found or built on first use of Schema, with an
 * int version field and an ElementId data field, and is then cached for the session. GetData
 * returns null unless the element, its entity and the stored id are all usable and, while
 * CheckVersion is on, the entity's version equals CurrentVersion. SaveData and RemoveData need a
 * transaction that has started and not ended, and change the element's entity in place.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using JetBrains.Annotations;

// ReSharper disable once CheckNamespace
namespace WelvaTra.Revit.Rooms3D
{
    internal class ElementDataStorage
    {
        // Version 0 => created in an old version
        // Version 1 => created in the current version.
        private const int CurrentVersion = 1;
        private const string VersionFieldName = "Version";
        private const string DataFieldName = "Data";

        private const string TypeName = "ElementDataStorage";

        /// <summary>
        /// Schema GUID used both to look up and to create the schema; entities saved under one GUID
        /// are not found through another.
        /// </summary>
        private static readonly Guid Guid = new Guid("8FE65226-BDD2-4811-8024-FDAF46205E7E");

        private static Schema _schema;

        /// <summary>
        /// Lazy: the first read of Schema calls GetSchema, which may build and register the schema.
        /// </summary>
        private static Schema Schema => _schema ??= GetSchema(TypeName, Guid);

        /// <summary>
        /// When false, GetData also accepts entities whose version differs from CurrentVersion,
        /// such as version 0.
        /// </summary>
        internal static bool CheckVersion { get; set; } = true;

        [CanBeNull]
        public static Element GetData(Element element)
        {
            // Guard on the element itself so GetEntity is only called on a live element that
            // belongs to a document.
            if (element?.Document == null || !element.IsValidObject)
                return null;

            var elementData = element.GetEntity(Schema);

            if (elementData == null || !elementData.IsValid())
                return null;

            if (CheckVersion && !IsVersionValid(elementData, CurrentVersion))
                return null;

            var id = elementData.Get<ElementId>(DataFieldName);

            // The id is resolved in the element's own document; if that element was deleted,
            // GetElement gives null.
            return id != null && id != ElementId.InvalidElementId
                ? element.Document.GetElement(id)
                : null;
        }

        /// <summary>
        /// Overwrites any earlier link on the element: the entity always ends up holding
        /// CurrentVersion and the attached element's id.
        /// </summary>
        public static bool SaveData(Transaction tr, Element element, Element attachedElement)
        {
            // The transaction is only checked for being open; the writes go to the document that
            // owns element.
            if (element == null || attachedElement == null || tr == null || !tr.HasStarted() || tr.HasEnded())
                return false;

            var elementData = element.GetEntity(Schema);

            // With no usable entity, any leftover one is deleted first and a fresh empty entity is
            // built from the schema.
            if (elementData == null || !elementData.IsValid())
            {
                element.DeleteEntity(Schema);
                elementData = new Entity(Schema);
            }

            elementData.Set(VersionFieldName, CurrentVersion);
            elementData.Set(DataFieldName, attachedElement.Id);

            element.SetEntity(elementData);

            return true;
        }

        public static bool RemoveData(Transaction tr, Element element)
        {
            if (element == null || tr == null || !tr.HasStarted() || tr.HasEnded())
                return false;

            // Deletes the whole entity, version and data together, and returns true even if the
            // element had none.
            element.DeleteEntity(Schema);

            return true;
        }

        [NotNull]
        private static Schema GetSchema(string typeName, Guid schemaGuid)
        {
            // Reuses the schema if it is already registered, so Finish is only reached once per
            // GUID.
            if (Schema.Lookup(schemaGuid) is { } schema)
                return schema;

            var builder = CreateSchemaBuilder(typeName + "Schema", schemaGuid);
            builder.AddSimpleField(VersionFieldName, typeof(int))
                .SetDocumentation("Version of the WelvaTra 3D Rooms attached element data.");
            builder.AddSimpleField(DataFieldName, typeof(ElementId))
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
        /// Exact match: with CurrentVersion 1, stored versions 0 and 2 both fail.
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
