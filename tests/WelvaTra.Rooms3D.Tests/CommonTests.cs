/*
 * Checks the collection, geometry and parameter helpers of Common against in-memory documents
 * built through the stub API. The tests cover which rooms, areas, zones and spaces are gathered
 * from the host and its loaded links, how each level's height is derived, and how areas, spaces,
 * zones and room shells become solids. They also cover how number parameters are read. Each test
 * builds its own documents and levels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using WelvaTra.Revit.Rooms3D;
using Xunit;

namespace WelvaTra.Rooms3D.Tests
{
    public class CommonTests
    {
        [Fact]
        public void CollectorsPairHostElementsWithNoLinkAndLinkedOnesWithEachLoadedInstance()
        {
            var host = new Document("Host");
            var hostArea = new Area(host);
            var hostRoom = new Room(host);
            var hostZone = new Zone(host, ElementId.InvalidElementId);
            var hostSystemZone = new GenericZone(host, ElementId.InvalidElementId);
            var hostSpace = new Space(host);
            var linked = new Document("Linked");
            var linkedRoom = new Room(linked);
            var linkedSpace = new Space(linked);
            var first = new RevitLinkInstance(host, linked, Transform.Identity);
            var second = new RevitLinkInstance(host, linked, Transform.CreateTranslation(new XYZ(50, 0, 0)));
            // A link instance whose linked document is null stands for an unloaded link, and the
            // assertions below expect it to contribute nothing.
            _ = new RevitLinkInstance(host, null, Transform.Identity);

            Assert.Equal(new Dictionary<Area, RevitLinkInstance> { [hostArea] = null }, Common.GetAreas(host));
            // The linked room is reached through two instances, but a dictionary can hold it only
            // once, and the expected value is the first instance.
            Assert.Equal(new Dictionary<Room, RevitLinkInstance> { [hostRoom] = null, [linkedRoom] = first }, Common.GetRooms(host));
            Assert.Equal(new Dictionary<Zone, RevitLinkInstance> { [hostZone] = null }, Common.GetHvacZones(host));
            Assert.Equal(new Dictionary<GenericZone, RevitLinkInstance> { [hostSystemZone] = null }, Common.GetMepSystemZones(host));
            Assert.Equal(new Dictionary<Space, RevitLinkInstance> { [hostSpace] = null, [linkedSpace] = first }, Common.GetSpaces(host));
            // A null document gives an empty dictionary rather than an exception.
            Assert.Empty(Common.GetRooms(null));

            // GetLinkedElements keeps every loaded instance: two pairs, first then second, both
            // keyed by the same linked room, and none for the unloaded link.
            var pairs = Common.GetLinkedElements<Room>(host, BuiltInCategory.OST_Rooms).ToList();
            Assert.Equal(new[] { first, second }, pairs.Select(t => t.Value));
            Assert.All(pairs, t => Assert.Same(linkedRoom, t.Key));
        }

        [Fact]
        public void LevelHeightIsTheRiseToTheNextLevelAndZeroAtTheTop()
        {
            var doc = new Document("Model");
            // Levels are created out of elevation order, so the heights must come from sorting by
            // elevation. Ground 0 to middle 3 gives 3, middle 3 to top 6.5 gives 3.5, and top has
            // no level above it, so it gets 0.
            var top = Level.Create(doc, 6.5);
            var ground = Level.Create(doc, 0);
            var middle = Level.Create(doc, 3);

            var heights = Common.GetLevelHeights(doc);

            Assert.Equal(3, heights[ground.Id], 9);
            Assert.Equal(3.5, heights[middle.Id], 9);
            Assert.Equal(0, heights[top.Id], 9);
        }

        [Fact]
        public void AreaAndSpaceSolidsAreExtrudedByTheirLevelHeightFromTheBoundary()
        {
            var doc = new Document("Model");
            var ground = Level.Create(doc, 0);
            var top = Level.Create(doc, 4);
            var heights = new Dictionary<ElementId, double> { [ground.Id] = 4, [top.Id] = 0 };

            var area = new Area(doc) { Level = ground };
            // The 10 by 5 rectangle lies at z 2, as Min.Z shows, so with the ground height 4 the
            // solid rises from 2 to 6 and holds 10 × 5 × 4 = 200. The extrusion starts at the
            // boundary, not at the level's elevation 0.
            area.BoundaryLoops.Add(Shapes.Boundary(Shapes.Rectangle(0, 0, 10, 5, 2)));
            var solid = Common.CreateSolidFromArea(area, heights);
            Assert.Equal(200, solid.Volume, 6);
            Assert.Equal(2, solid.GetBoundingBox().Min.Z, 9);
            Assert.Equal(6, solid.GetBoundingBox().Max.Z, 9);

            // A level height of 0 and a missing level both give 50 = 10 × 5 × 1, so the extrusion
            // falls back to a height of 1.
            area.Level = top;
            Assert.Equal(50, Common.CreateSolidFromArea(area, heights).Volume, 6);
            area.Level = null;
            Assert.Equal(50, Common.CreateSolidFromArea(area, heights).Volume, 6);

            var space = new Space(doc) { Level = ground };
            space.BoundaryLoops.Add(Shapes.Boundary(Shapes.Rectangle(0, 0, 10, 10)));
            // The second loop is a hole: 10 × 10 minus the 2 × 3 opening is 94, and 94 × 4 = 376.
            space.BoundaryLoops.Add(Shapes.Boundary(Shapes.Rectangle(2, 2, 4, 5)));
            var spaceSolid = Common.CreateSolidFromSpace(space, heights);
            Assert.Equal((100 - 6) * 4, spaceSolid.Volume, 6);
            Assert.Equal(10, spaceSolid.GetBoundingBox().Max.X, 9);
        }

        [Fact]
        public void ZoneBoundaryCurvesSplitIntoLoopsAtGapsAndTheSolidStandsOnTheZoneLevel()
        {
            var doc = new Document("Model");
            var level = Level.Create(doc, 10);
            var heights = new Dictionary<ElementId, double> { [level.Id] = 3 };
            var zone = new Zone(doc, level.Id) { Boundary = new CurveArray() };
            // Both rectangles go into one CurveArray, so Common has to split the curves into two
            // loops where one rectangle ends and the next begins elsewhere.
            foreach (var curve in Shapes.Rectangle(0, 0, 4, 4).Concat(Shapes.Rectangle(10, 0, 12, 2))) zone.Boundary.Append(curve);

            var solid = Common.CreateSolidFromZone(zone, heights);

            // Areas 16 and 4 times the level height 3 give 60. The solid stands on the level's
            // elevation 10 and rises to 13.
            Assert.Equal((16 + 4) * 3, solid.Volume, 6);
            Assert.Equal(10, solid.GetBoundingBox().Min.Z, 9);
            Assert.Equal(13, solid.GetBoundingBox().Max.Z, 9);
            Assert.Equal(12, solid.GetBoundingBox().Max.X, 9);
            // A zone whose Boundary was never set yields null instead of a solid.
            Assert.Null(Common.CreateSolidFromZone(new Zone(doc, level.Id), heights));
        }

        [Fact]
        public void NumberParametersReadIntegersAsIntegersAndUnsetOnesAsNull()
        {
            var room = new Room(new Document("Model"));
            var countGuid = Guid.NewGuid();
            var count = new Parameter(room, "Count", StorageType.Integer, guid: countGuid);
            var width = new Parameter(room, "Width", StorageType.Double);

            // Width exists but holds no value yet, so the result is null, not 0.
            Assert.Null(Common.GetParameterValueNumber(room, "Width"));
            count.Set(7);
            width.Set(2.5);
            // The integer parameter is found both by its name and by the Guid given when it was
            // created.
            Assert.Equal(7, Common.GetParameterValueNumber(room, "Count"));
            Assert.Equal(7, Common.GetParameterValueNumber(room, countGuid));
            Assert.Equal(2.5, Common.GetParameterValueNumber(room, "Width"));
        }

        [Fact]
        public void RoomShellSolidsSkipDegenerateOnesButKeepThoseOfGeometryInstances()
        {
            var doc = new Document("Model");
            var tiny = Shapes.Box(0.01, 0.01);
            var room = new Room(doc)
            {
                ClosedShell = new GeometryElement(new GeometryObject[]
                {
                    tiny,
                    Shapes.Box(2, 3),
                    new GeometryInstance(new GeometryElement(new GeometryObject[] { tiny }), Transform.CreateTranslation(new XYZ(0, 0, 5)))
                })
            };

            // Of the three shell items, the top-level 0.01 box is dropped as degenerate and the 2
            // by 3 box stays with volume 12. The same tiny box inside the GeometryInstance is kept
            // with its translation applied, so its Min.Z is 5.
            var solids = Common.CreateSolidsFromRoom(room, null);

            Assert.Equal(2, solids.Count);
            Assert.Equal(12, solids[0].Volume, 6);
            Assert.Equal(5, solids[1].GetBoundingBox().Min.Z, 9);
            // A room without a ClosedShell yields null, not an empty list.
            Assert.Null(Common.CreateSolidsFromRoom(new Room(doc), null));
        }
    }
}
