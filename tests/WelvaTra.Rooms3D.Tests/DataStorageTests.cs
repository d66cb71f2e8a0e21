/*
 * Tests how ElementDataStorage and LinkedElementDataStorage tie generated mass DirectShapes to
 * rooms through extensible storage. ElementDataStorage keeps one entity on the room itself, and
 * LinkedElementDataStorage keeps one map entity on the link instance with an entry per linked
 * room. Both are checked for four things: writes refused unless the transaction is started,
 * reading back the very same mass, removal, and ignoring an entity whose Version field was
 * changed. The schemas come from Schema.Lookup when already registered under their Guid, so the
 * tests can share them.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using WelvaTra.Revit.Rooms3D;
using Xunit;

namespace WelvaTra.Rooms3D.Tests
{
    public class DataStorageTests
    {
        /// <summary>
        /// The schema the storage class builds, registered as a document with the add-in's data
        /// brings it; building it would need the add-in's id from Rooms3DPlugin.
        /// </summary>
        private static Schema RegisterSchema(string guid, string name, Action<SchemaBuilder> addDataField)
        {
            var existing = Schema.Lookup(new Guid(guid));
            if (existing != null) return existing;
            var builder = new SchemaBuilder(new Guid(guid)).SetSchemaName(name);
            builder.AddSimpleField("Version", typeof(int));
            addDataField(builder);
            return builder.Finish();
        }

        /// <summary>
        /// Each call makes a new DirectShape in the Mass category, so every mass is a distinct
        /// element.
        /// </summary>
        private static DirectShape Mass(Document doc) => DirectShape.CreateElement(doc, new ElementId(BuiltInCategory.OST_Mass));

        [Fact]
        public void ElementDataStorageKeepsTheMassWithinATransactionAndOfItsOwnVersion()
        {
            var schema = RegisterSchema("8FE65226-BDD2-4811-8024-FDAF46205E7E", "ElementDataStorageSchema", t => t.AddSimpleField("Data", typeof(ElementId)));
            var doc = new Document("Model");
            var room = new Room(doc);
            var mass = Mass(doc);
            var tr = new Transaction(doc, "Generate Masses");

            // The transaction has not been started, so the save is refused and nothing is stored.
            Assert.False(ElementDataStorage.SaveData(tr, room, mass));
            Assert.Null(ElementDataStorage.GetData(room));

            tr.Start();
            Assert.True(ElementDataStorage.SaveData(tr, room, mass));
            Assert.Same(mass, ElementDataStorage.GetData(room));

            // An entity written by hand with Version 0 replaces the stored one, and GetData must
            // treat that version as no data.
            var old = new Entity(schema);
            old.Set("Version", 0);
            old.Set("Data", mass.Id);
            room.SetEntity(old);
            Assert.Null(ElementDataStorage.GetData(room));

            Assert.True(ElementDataStorage.SaveData(tr, room, mass));
            Assert.True(ElementDataStorage.RemoveData(tr, room));
            Assert.Null(ElementDataStorage.GetData(room));
            tr.Commit();
            // Once committed, the transaction is no longer open, so saving fails again and the
            // removal made earlier still holds.
            Assert.False(ElementDataStorage.SaveData(tr, room, mass));
            Assert.Null(ElementDataStorage.GetData(room));
        }

        [Fact]
        public void LinkedElementDataStorageKeepsOneMassPerSourceElementOnTheLinkInstance()
        {
            var schema = RegisterSchema("83FB8B99-E501-4C79-BB29-8D438B9CD006", "LinkedElementDataStorageSchema", t => t.AddMapField("Data", typeof(int), typeof(ElementId)));
            var host = new Document("Host");
            var linked = new Document("Linked");
            var first = new Room(linked);
            var second = new Room(linked);
            var link = new RevitLinkInstance(host, linked, Transform.Identity);
            var tr = new Transaction(host, "Generate Masses");

            Assert.False(LinkedElementDataStorage.SaveData(tr, link, first, Mass(host)));
            Assert.Null(LinkedElementDataStorage.GetData(link, first));

            tr.Start();
            var secondMass = Mass(host);
            var firstMass = Mass(host);
            // The room first is saved twice, and the later firstMass replaces the earlier mass
            // while second's entry is left alone.
            Assert.True(LinkedElementDataStorage.SaveData(tr, link, first, Mass(host)));
            Assert.True(LinkedElementDataStorage.SaveData(tr, link, second, secondMass));
            Assert.True(LinkedElementDataStorage.SaveData(tr, link, first, firstMass));
            Assert.Same(firstMass, LinkedElementDataStorage.GetData(link, first));
            Assert.Same(secondMass, LinkedElementDataStorage.GetData(link, second));

            Assert.True(LinkedElementDataStorage.RemoveData(tr, link, first));
            Assert.Null(LinkedElementDataStorage.GetData(link, first));
            Assert.Same(secondMass, LinkedElementDataStorage.GetData(link, second));

            // Changing the Version on the link's entity hides every entry, including second's,
            // which was still stored.
            var entity = link.GetEntity(schema);
            entity.Set("Version", 2);
            link.SetEntity(entity);
            Assert.Null(LinkedElementDataStorage.GetData(link, second));
            tr.Commit();
        }
    }
}
