using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelvaTra.Rooms3D.Tests
{
    /// <summary>
    /// Small pieces of test models.
    /// </summary>
    internal static class Shapes
    {
        /// <summary>
        /// The four sides of an axis-aligned rectangle at height z, end to start.
        /// </summary>
        internal static List<Curve> Rectangle(double x0, double y0, double x1, double y1, double z = 0)
        {
            var corners = new[] { new XYZ(x0, y0, z), new XYZ(x1, y0, z), new XYZ(x1, y1, z), new XYZ(x0, y1, z) };
            return corners.Select((p, i) => (Curve)Line.CreateBound(p, corners[(i + 1) % 4])).ToList();
        }

        internal static IList<BoundarySegment> Boundary(IEnumerable<Curve> curves) => curves.Select(t => new BoundarySegment(t)).ToList();

        internal static Solid Box(double size, double height, double x = 0) =>
            GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { CurveLoop.Create(Rectangle(x, 0, x + size, size)) }, XYZ.BasisZ, height);
    }
}
