// Stand-in for Revit's API (RevitAPI.dll), written from the add-in's calls so that it builds and
// its tests run without Revit; not Autodesk's code. Curves are straight lines, and a solid is a
// set of extruded polygon loops (prisms) whose volume and bounding box follow from its points.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class GeometryObject
    {
        internal abstract GeometryObject TransformedBy(Transform transform);
    }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
        public abstract IList<XYZ> Tessellate();
        public abstract Curve CreateTransformed(Transform transform);
        internal override GeometryObject TransformedBy(Transform transform) => CreateTransformed(transform);
    }

    public class Line : Curve
    {
        private readonly XYZ _start;
        private readonly XYZ _end;

        private Line(XYZ start, XYZ end) { _start = start; _end = end; }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            if (endpoint1.IsAlmostEqualTo(endpoint2)) throw new ArgumentException("The points are too close together.");
            return new Line(endpoint1, endpoint2);
        }

        public override XYZ GetEndPoint(int index) => index == 0 ? _start : index == 1 ? _end : throw new ArgumentOutOfRangeException(nameof(index));
        public override IList<XYZ> Tessellate() => new List<XYZ> { _start, _end };
        public override Curve CreateTransformed(Transform transform) => new Line(transform.OfPoint(_start), transform.OfPoint(_end));
    }

    public class CurveArray : IEnumerable
    {
        private readonly List<Curve> _curves = new List<Curve>();
        public int Size => _curves.Count;
        public void Append(Curve curve) => _curves.Add(curve);
        public IEnumerator GetEnumerator() => _curves.GetEnumerator();
    }

    /// <summary>
    /// A chain of curves, each starting where the one before ends.
    /// </summary>
    public class CurveLoop : IEnumerable<Curve>
    {
        private const double Tolerance = 1e-5;
        private readonly List<Curve> _curves = new List<Curve>();

        public static CurveLoop Create(IList<Curve> curves)
        {
            var loop = new CurveLoop();
            foreach (var curve in curves) loop.Append(curve);
            return loop;
        }

        public void Append(Curve curve)
        {
            if (_curves.Count > 0 && !_curves[_curves.Count - 1].GetEndPoint(1).IsAlmostEqualTo(curve.GetEndPoint(0), Tolerance))
                throw new ArgumentException("The curve doesn't start where the loop ends.", nameof(curve));
            _curves.Add(curve);
        }

        public bool IsOpen() => _curves.Count == 0 || !_curves[_curves.Count - 1].GetEndPoint(1).IsAlmostEqualTo(_curves[0].GetEndPoint(0), Tolerance);

        public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal List<XYZ> ToPolygon() => _curves.SelectMany(t => t.Tessellate().Take(t.Tessellate().Count - 1)).ToList();
    }

    public class Options
    {
        public bool ComputeReferences { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
        public View View { get; set; }
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> _objects;

        /// <summary>
        /// Stand-in constructor for tests that give an element its geometry.
        /// </summary>
        public GeometryElement(IEnumerable<GeometryObject> objects) { _objects = objects.ToList(); }

        public BoundingBoxXYZ GetBoundingBox() => BoundingBoxXYZ.Of(_objects.SelectMany(Corners));

        public GeometryElement GetTransformed(Transform transform) => (GeometryElement)TransformedBy(transform);

        internal override GeometryObject TransformedBy(Transform transform) => new GeometryElement(_objects.Select(t => t.TransformedBy(transform)));

        private static IEnumerable<XYZ> Corners(GeometryObject geometryObject)
        {
            var box = geometryObject switch
            {
                Solid solid => solid.GetBoundingBox(),
                GeometryInstance instance => instance.GetInstanceGeometry()?.GetBoundingBox(),
                GeometryElement element => element.GetBoundingBox(),
                Curve curve => BoundingBoxXYZ.Of(curve.Tessellate()),
                _ => null
            };
            return box == null ? Enumerable.Empty<XYZ>() : new[] { box.Min, box.Max };
        }

        public IEnumerator<GeometryObject> GetEnumerator() => _objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GeometryInstance : GeometryObject
    {
        private readonly Transform _transform;

        /// <summary>
        /// Stand-in constructor: the symbol's geometry placed by the transform.
        /// </summary>
        public GeometryInstance(GeometryElement symbolGeometry, Transform transform)
        {
            SymbolGeometry = symbolGeometry;
            _transform = transform ?? Transform.Identity;
        }

        public GeometryElement SymbolGeometry { get; }
        public Transform Transform => _transform;

        public GeometryElement GetInstanceGeometry() => SymbolGeometry?.GetTransformed(_transform);

        internal override GeometryObject TransformedBy(Transform transform) => new GeometryInstance(SymbolGeometry, transform * _transform);
    }

    /// <summary>
    /// One extruded profile: a loop inside an odd number of other loops is a hole. A negative sign
    /// takes the prism away from the solid.
    /// </summary>
    internal class Prism
    {
        public Prism(List<List<XYZ>> loops, XYZ extrusion, int sign)
        {
            Loops = loops; Extrusion = extrusion; Sign = sign;
        }

        public List<List<XYZ>> Loops { get; }
        public XYZ Extrusion { get; }
        public int Sign { get; }

        public Prism Transformed(Transform t) =>
            new Prism(Loops.Select(l => l.Select(t.OfPoint).ToList()).ToList(), t.OfVector(Extrusion), Sign);

        public Prism Negated() => new Prism(Loops, Extrusion, -Sign);

        public static XYZ VectorArea(IList<XYZ> loop)
        {
            var sum = XYZ.Zero;
            for (var i = 0; i < loop.Count; i++) sum += loop[i].CrossProduct(loop[(i + 1) % loop.Count]);
            return sum * 0.5;
        }

        /// <summary>
        /// Whether the point lies inside the loop, seen along the extrusion.
        /// </summary>
        private bool Contains(List<XYZ> loop, XYZ point)
        {
            var n = Extrusion.Normalize();
            var u = (Math.Abs(n.X) < 0.9 ? XYZ.BasisX : XYZ.BasisY).CrossProduct(n).Normalize();
            var v = n.CrossProduct(u);
            var inside = false;
            for (int i = 0, j = loop.Count - 1; i < loop.Count; j = i++)
            {
                double yi = loop[i].DotProduct(v), yj = loop[j].DotProduct(v), py = point.DotProduct(v);
                double xi = loop[i].DotProduct(u), xj = loop[j].DotProduct(u), px = point.DotProduct(u);
                if ((yi > py) != (yj > py) && px < (xj - xi) * (py - yi) / (yj - yi) + xi) inside = !inside;
            }
            return inside;
        }

        public int Depth(List<XYZ> loop) => Loops.Count(other => other != loop && Contains(other, loop[0]));

        public double Volume => Sign * Loops.Sum(l => (Depth(l) % 2 == 0 ? 1 : -1) * Math.Abs(VectorArea(l).DotProduct(Extrusion)));

        /// <summary>
        /// Each outline with the holes right inside it.
        /// </summary>
        public IEnumerable<List<List<XYZ>>> Profiles =>
            Loops.Where(l => Depth(l) % 2 == 0).Select(outer => new[] { outer }
                .Concat(Loops.Where(h => Depth(h) == Depth(outer) + 1 && Contains(outer, h[0]))).ToList());

        public IEnumerable<XYZ> Points => Loops.SelectMany(l => l.Concat(l.Select(p => p + Extrusion)));
    }

    public class Solid : GeometryObject
    {
        internal Solid(IEnumerable<Prism> prisms) { Prisms = prisms.ToList(); }

        internal List<Prism> Prisms { get; }

        public double Volume => Prisms.Sum(t => t.Volume);

        public BoundingBoxXYZ GetBoundingBox() => BoundingBoxXYZ.Of(Prisms.Where(t => t.Sign > 0).SelectMany(t => t.Points));

        public FaceArray Faces
        {
            get
            {
                var faces = new FaceArray();
                foreach (var prism in Prisms)
                {
                    // Only added prisms get top and bottom faces, yet the loop below gives side
                    // faces for every prism, taken-away ones included, so this list is not the
                    // faces of the resulting solid that Revit would return.
                    foreach (var profile in prism.Sign > 0 ? prism.Profiles : Enumerable.Empty<List<List<XYZ>>>())
                    {
                        faces.Append(new PlanarFace(profile));
                        faces.Append(new PlanarFace(profile.Select(l => l.Select(p => p + prism.Extrusion).ToList()).ToList()));
                    }
                    foreach (var loop in prism.Loops)
                    {
                        for (var i = 0; i < loop.Count; i++)
                        {
                            var a = loop[i];
                            var b = loop[(i + 1) % loop.Count];
                            faces.Append(new PlanarFace(new List<List<XYZ>> { new List<XYZ> { a, b, b + prism.Extrusion, a + prism.Extrusion } }));
                        }
                    }
                }
                return faces;
            }
        }

        public EdgeArray Edges
        {
            get
            {
                var edges = new EdgeArray();
                // An edge shared by two faces is appended once for each of them, so it appears
                // twice here, whereas Revit lists each edge of a solid once.
                foreach (Face face in Faces)
                    foreach (EdgeArray loop in ((PlanarFace)face).EdgeLoops)
                        foreach (Edge edge in loop) edges.Append(edge);
                return edges;
            }
        }

        internal override GeometryObject TransformedBy(Transform transform) => new Solid(Prisms.Select(t => t.Transformed(transform)));
    }

    public abstract class Face : GeometryObject
    {
        public abstract double Area { get; }
        public abstract Mesh Triangulate();
        public abstract BoundingBoxUV GetBoundingBox();
        public abstract XYZ ComputeNormal(UV point);
    }

    /// <summary>
    /// A flat face: an outline and its holes.
    /// </summary>
    public class PlanarFace : Face
    {
        private readonly List<List<XYZ>> _loops;

        internal PlanarFace(List<List<XYZ>> loops) { _loops = loops; }

        private XYZ OuterVectorArea => Prism.VectorArea(_loops[0]);

        public XYZ FaceNormal => OuterVectorArea.Normalize();
        public XYZ XVector => (_loops[0][1] - _loops[0][0]).Normalize();
        public XYZ YVector => FaceNormal.CrossProduct(XVector);
        public XYZ Origin => _loops[0][0];

        public override double Area => OuterVectorArea.GetLength() - _loops.Skip(1).Sum(l => Prism.VectorArea(l).GetLength());

        public EdgeArrayArray EdgeLoops
        {
            get
            {
                var loops = new EdgeArrayArray();
                foreach (var loop in _loops)
                {
                    var edges = new EdgeArray();
                    for (var i = 0; i < loop.Count; i++) edges.Append(new Edge(Line.CreateBound(loop[i], loop[(i + 1) % loop.Count])));
                    loops.Append(edges);
                }
                return loops;
            }
        }

        /// <summary>
        /// A fan of triangles over the outline.
        /// </summary>
        public override Mesh Triangulate()
        {
            var outline = _loops[0];
            var triangles = new List<MeshTriangle>();
            // Hole loops are left out of this fan, unlike Revit, whose triangulation of a face
            // leaves its holes open.
            for (var i = 1; i < outline.Count - 1; i++) triangles.Add(new MeshTriangle(0, (uint)i, (uint)i + 1));
            return new Mesh(outline, triangles);
        }

        public override BoundingBoxUV GetBoundingBox()
        {
            var u = _loops[0].Select(p => (p - Origin).DotProduct(XVector)).ToList();
            var v = _loops[0].Select(p => (p - Origin).DotProduct(YVector)).ToList();
            return new BoundingBoxUV(u.Min(), v.Min(), u.Max(), v.Max());
        }

        public override XYZ ComputeNormal(UV point) => FaceNormal;

        internal override GeometryObject TransformedBy(Transform transform) =>
            new PlanarFace(_loops.Select(l => l.Select(transform.OfPoint).ToList()).ToList());
    }

    public class Edge : GeometryObject
    {
        private readonly Curve _curve;
        internal Edge(Curve curve) { _curve = curve; }
        public Curve AsCurve() => _curve;
        public IList<XYZ> Tessellate() => _curve.Tessellate();
        internal override GeometryObject TransformedBy(Transform transform) => new Edge(_curve.CreateTransformed(transform));
    }

    public class FaceArray : IEnumerable
    {
        private readonly List<Face> _faces = new List<Face>();
        public int Size => _faces.Count;
        public void Append(Face face) => _faces.Add(face);
        public IEnumerator GetEnumerator() => _faces.GetEnumerator();
    }

    public class EdgeArray : IEnumerable
    {
        private readonly List<Edge> _edges = new List<Edge>();
        public int Size => _edges.Count;
        public void Append(Edge edge) => _edges.Add(edge);
        public IEnumerator GetEnumerator() => _edges.GetEnumerator();
    }

    public class EdgeArrayArray : IEnumerable
    {
        private readonly List<EdgeArray> _loops = new List<EdgeArray>();
        public int Size => _loops.Count;
        public void Append(EdgeArray loop) => _loops.Add(loop);
        public IEnumerator GetEnumerator() => _loops.GetEnumerator();
    }

    public class MeshTriangle
    {
        private readonly uint[] _indices;
        internal MeshTriangle(uint a, uint b, uint c) { _indices = new[] { a, b, c }; }
        public uint get_Index(int index) => _indices[index];
    }

    public class Mesh : GeometryObject
    {
        private readonly List<MeshTriangle> _triangles;

        internal Mesh(IList<XYZ> vertices, List<MeshTriangle> triangles)
        {
            Vertices = vertices.ToList();
            _triangles = triangles;
        }

        public IList<XYZ> Vertices { get; }
        public int NumTriangles => _triangles.Count;
        public MeshTriangle get_Triangle(int index) => _triangles[index];

        internal override GeometryObject TransformedBy(Transform transform) => new Mesh(Vertices.Select(transform.OfPoint).ToList(), _triangles);
    }

    public static class GeometryCreationUtilities
    {
        public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist)
        {
            if (profileLoops == null || profileLoops.Count == 0) throw new ArgumentException("No profile loops.", nameof(profileLoops));
            if (extrusionDist <= 0) throw new ArgumentException("The extrusion distance must be positive.", nameof(extrusionDist));
            // Only open loops are rejected here, while Revit also rejects profiles that are not
            // planar or whose loops cross.
            if (profileLoops.Any(t => t.IsOpen())) throw new ArgumentException("A profile loop is open.", nameof(profileLoops));
            var loops = profileLoops.Select(t => t.ToPolygon()).ToList();
            return new Solid(new[] { new Prism(loops, extrusionDir.Normalize() * extrusionDist, 1) });
        }
    }

    public enum BooleanOperationsType
    {
        Union = 0,
        Difference = 1,
        Intersect = 2
    }

    public static class BooleanOperationsUtils
    {
        /// <summary>
        /// The stand-in keeps the solids as added or taken-away prisms; it counts a tool as lying
        /// wholly inside or wholly outside, as a hole or a separate part does.
        /// </summary>
        public static Solid ExecuteBooleanOperation(Solid solid0, Solid solid1, BooleanOperationsType booleanType)
        {
            switch (booleanType)
            {
                case BooleanOperationsType.Difference:
                    return new Solid(solid0.Prisms.Concat(solid1.Prisms.Select(t => t.Negated())));
                case BooleanOperationsType.Union:
                    return new Solid(solid0.Prisms.Concat(solid1.Prisms));
                default:
                    // Intersect throws in this stub, whereas Revit returns the common part of the
                    // two solids.
                    throw new NotSupportedException("The stand-in makes no intersections.");
            }
        }
    }

    public static class SolidUtils
    {
        public static Solid Clone(Solid solid) => new Solid(solid.Prisms);

        public static Solid CreateTransformed(Solid solid, Transform transform) => (Solid)solid.TransformedBy(transform);
    }
}
