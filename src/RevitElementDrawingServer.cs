/*
 * Draws a coloured highlight of one Revit element into 3D views through the DirectContext3D
 * service. For Area, Zone, GenericZone and Space elements it builds a solid with the Common
 * helpers, using level heights read once in the constructor. For a Room it takes the element
 * geometry and scales it about its bounding-box centre. RenderScene rebuilds three buffer storages
 * (opaque faces, transparent faces, edges) whenever any is missing or stale: the
 * CreateBufferStorage methods gather meshes, polylines and counts, then ProcessFaces and
 * ProcessEdges write them into vertex and index buffers shifted by the offset. It then flushes the
 * faces and edges that suit the display style and the current pass.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.DirectContext3D;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using WelvaTra.Shared.Revit;
using View = Autodesk.Revit.DB.View;

namespace WelvaTra.Revit.Rooms3D
{
    public class RevitElementDrawingServer : IDirectContext3DServer
    {
        /// <summary>
        /// Solids with a volume and faces with an area at or below this threshold are treated as
        /// degenerate and skipped.
        /// </summary>
        private const double Eps = 0.000001;

        /// <summary>
        /// Generated anew for each instance, so every server registered with the service reports
        /// its own id.
        /// </summary>
        private readonly Guid _guid;
        private readonly UIDocument _uiDocument;
        private readonly Element _element;
        /// <summary>
        /// Added to every vertex and to the bounding box corners; a null offset becomes XYZ.Zero in
        /// the constructor.
        /// </summary>
        private readonly XYZ _offset;
        /// <summary>
        /// Used only for Room geometry and the Room bounding box; the other element types are drawn
        /// at their built size.
        /// </summary>
        private readonly double _highlightScale;
        private readonly ColorWithTransparency _highlightColor;
        /// <summary>
        /// Passed to every Common solid builder; it is read once in the constructor and not
        /// refreshed afterwards.
        /// </summary>
        private readonly Dictionary<ElementId, double> _levelHeights;
        /// <summary>
        /// These three storages stay null until the first successful rebuild in RenderScene, and
        /// each rebuild replaces all three objects.
        /// </summary>
        private RenderingPassBufferStorage _nonTransparentFaceBufferStorage;
        private RenderingPassBufferStorage _transparentFaceBufferStorage;
        private RenderingPassBufferStorage _edgeBufferStorage;

        public Document Document => _uiDocument?.Document;

        public RevitElementDrawingServer(UIDocument uiDoc, Element element, XYZ offset, double highlightScale)
        {
            _guid = Guid.NewGuid();
            _uiDocument = uiDoc;
            _element = element;
            // The colour is fixed at construction, so a later colour-scheme change needs a new
            // server instance.
            _highlightColor = ColorSchemeSettings.GetColorForElement(_element);
            _offset = offset ?? XYZ.Zero;
            // Clamped to the range 0.1 to 10: for example 0.05 becomes 0.1, 25 becomes 10, and 1.2
            // is kept.
            _highlightScale = Math.Min(Math.Max(0.1, highlightScale), 10.0);
            _levelHeights = Common.GetLevelHeights(uiDoc?.Document);
        }

        public Guid GetServerId()
        {
            return _guid;
        }

        public string GetVendorId()
        {
            return "ADSK";
        }

        public ExternalServiceId GetServiceId()
        {
            return ExternalServices.BuiltInExternalServices.DirectContext3DService;
        }

        public string GetName()
        {
            return "Revit Element Drawing Server";
        }

        public string GetDescription()
        {
            return "Creates a highlight around an element.";
        }

        public string GetApplicationId()
        {
            return "";
        }

        public string GetSourceId()
        {
            return "";
        }

        public bool UsesHandles()
        {
            return false;
        }

        /// <summary>
        /// Draws only while the element is still valid, and only in 3D views whose document equals
        /// the one this server was built for.
        /// </summary>
        public bool CanExecute(View view)
        {
            return _element != null && _element.IsValidObject
                                    && view != null && view.ViewType == ViewType.ThreeD
                                    && view.Document.Equals(Document);
        }

        /// <summary>
        /// Each call rebuilds the solid instead of reusing the buffers, then shifts its box by the
        /// offset. Unsupported element types, null boxes and any exception all fall back to a cube
        /// from (-1,-1,-1) to (1,1,1).
        /// </summary>
        public Outline GetBoundingBox(View view)
        {
            if (_element is Area area)
            {
                try
                {
                    var bbox = Common.CreateSolidFromArea(area, _levelHeights)?.GetBoundingBox();
                    if (bbox == null) return new Outline(new XYZ(-1, -1, -1), new XYZ(1, 1, 1));

                    return new Outline(bbox.Min + _offset, bbox.Max + _offset);
                }
                catch (Exception)
                {
                    return new Outline(new XYZ(-1, -1, -1), new XYZ(1, 1, 1));
                }
            }
            else if (_element is Zone zone)
            {
                try
                {
                    var bbox = Common.CreateSolidFromZone(zone, _levelHeights)?.GetBoundingBox();
                    if (bbox == null) return new Outline(new XYZ(-1, -1, -1), new XYZ(1, 1, 1));

                    return new Outline(bbox.Min + _offset, bbox.Max + _offset);
                }
                catch (Exception)
                {
                    return new Outline(new XYZ(-1, -1, -1), new XYZ(1, 1, 1));
                }
            }
            else if (_element is GenericZone genericZone)
            {
                try
                {
                    var bbox = Common.CreateSolidFromGenericZone(genericZone, _levelHeights)?.GetBoundingBox();
                    if (bbox == null) return new Outline(new XYZ(-1, -1, -1), new XYZ(1, 1, 1));

                    return new Outline(bbox.Min + _offset, bbox.Max + _offset);
                }
                catch (Exception)
                {
                    return new Outline(new XYZ(-1, -1, -1), new XYZ(1, 1, 1));
                }
            }
            else if (_element is Space space)
            {
                try
                {
                    var bbox = Common.CreateSolidFromSpace(space, _levelHeights)?.GetBoundingBox();
                    if (bbox == null) return new Outline(new XYZ(-1, -1, -1), new XYZ(1, 1, 1));

                    return new Outline(bbox.Min + _offset, bbox.Max + _offset);
                }
                catch (Exception)
                {
                    return new Outline(new XYZ(-1, -1, -1), new XYZ(1, 1, 1));
                }
            }
            else if (_element is Room)
            {
                try
                {
                    // Rooms use the element's model bounding box (null view) instead of a built
                    // solid, scaled about its centre like the drawn room geometry.
                    var bbox = _element?.get_BoundingBox(null);
                    if (bbox == null) return new Outline(new XYZ(-1, -1, -1), new XYZ(1, 1, 1));

                    // Worked example: with Min (0,0,0), Max (10,4,3) and scale 1.5, center is
                    // (5,2,1.5) and halfSize is (7.5,3,2.25). The outline runs from
                    // (-2.5,-1,-0.75) to (12.5,5,3.75), plus the offset.
                    var center = 0.5 * (bbox.Min + bbox.Max);
                    var halfSize = 0.5 * _highlightScale * (bbox.Max - bbox.Min);
                    return new Outline(center - halfSize + _offset, center + halfSize + _offset);
                }
                catch (Exception)
                {
                    return new Outline(new XYZ(-1, -1, -1), new XYZ(1, 1, 1));
                }
            }
            else
                return new Outline(new XYZ(-1, -1, -1), new XYZ(1, 1, 1));
        }

        /// <summary>
        /// Returning true makes the service call RenderScene in the transparent pass as well;
        /// RenderScene picks the face storage according to DrawContext.IsTransparentPass.
        /// </summary>
        public bool UseInTransparentPass(View view)
        {
            return true;
        }

        /// <summary>
        /// Render scene by DirectContext3D
        /// </summary>
        /// <param name="view">The view</param>
        /// <param name="displayStyle">The display style</param>
        public void RenderScene(View view, DisplayStyle displayStyle)
        {
            try
            {
                // A rebuild happens if any storage is null, or if any reports a changed display
                // style or invalid GPU objects through NeedsUpdate.
                if (_nonTransparentFaceBufferStorage == null || _nonTransparentFaceBufferStorage.NeedsUpdate(displayStyle)
                    || _transparentFaceBufferStorage == null || _transparentFaceBufferStorage.NeedsUpdate(displayStyle)
                    || _edgeBufferStorage == null || _edgeBufferStorage.NeedsUpdate(displayStyle))
                {
                    // Default geometry options, used only by the Room branch.
                    var opt = new Options();
                    if (_element is Area area)
                    {
                        var solid = Common.CreateSolidFromArea(area, _levelHeights);
                        // When no solid can be built the method returns without drawing. On the
                        // first call the storages then stay null, so the next frame tries again.
                        if (solid == null)
                            return;

                        CreateBufferStorageForSolid(solid, displayStyle);
                    }
                    else if (_element is Zone zone)
                    {
                        var solid = Common.CreateSolidFromZone(zone, _levelHeights);
                        if (solid == null)
                            return;

                        CreateBufferStorageForSolid(solid, displayStyle);
                    }
                    else if (_element is GenericZone genericZone)
                    {
                        var solid = Common.CreateSolidFromGenericZone(genericZone, _levelHeights);
                        if (solid == null)
                            return;

                        CreateBufferStorageForSolid(solid, displayStyle);
                    }
                    else if (_element is Space space)
                    {
                        var solid = Common.CreateSolidFromSpace(space, _levelHeights);
                        if (solid == null)
                            return;

                        CreateBufferStorageForSolid(solid, displayStyle);
                    }
                    else if (_element is Room room)
                    {
                        var geomElem = room.get_Geometry(opt);
                        if (geomElem == null)
                            return;

                        CreateBufferStorageForElement(geomElem, displayStyle);
                    }
                }

                // The same server is invoked once for each pass, and this line selects which face
                // storage belongs to the current one.
                RenderingPassBufferStorage bufferStorage = DrawContext.IsTransparentPass() ? _transparentFaceBufferStorage : _nonTransparentFaceBufferStorage;
                // Faces are skipped in Wireframe and edges are skipped in plain Shading, so
                // ShadingWithEdges and the other styles draw both.
                if (displayStyle != DisplayStyle.Wireframe && bufferStorage.PrimitiveCount != 0)
                {
                    DrawContext.FlushBuffer(bufferStorage.VertexBuffer, bufferStorage.VertexBufferCount, bufferStorage.IndexBuffer, bufferStorage.IndexBufferCount,
                      bufferStorage.VertexFormat, bufferStorage.EffectInstance, PrimitiveType.TriangleList, 0, bufferStorage.PrimitiveCount);
                }
                if (displayStyle != DisplayStyle.Shading && _edgeBufferStorage.PrimitiveCount != 0)
                {
                    DrawContext.FlushBuffer(_edgeBufferStorage.VertexBuffer, _edgeBufferStorage.VertexBufferCount, _edgeBufferStorage.IndexBuffer, _edgeBufferStorage.IndexBufferCount,
                                    _edgeBufferStorage.VertexFormat, _edgeBufferStorage.EffectInstance, PrimitiveType.LineList, 0, _edgeBufferStorage.PrimitiveCount);
                }
            }
            catch (Exception ex)
            {
                // Any exception raised during a render call is reported in an error dialog instead
                // of propagating to Revit.
                TaskDialogEx.ShowError("Error", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Scales the room about its own bounding-box centre. It moves the centre to the origin,
        /// scales the basis, then moves back. Scaling first would scale about the model origin and
        /// displace the room.
        /// </summary>
        private void CreateBufferStorageForElement(GeometryElement geomElem, DisplayStyle displayStyle)
        {
            var bbox = geomElem.GetBoundingBox();
            var center = 0.5 * (bbox.Min + bbox.Max);
            var translation = Transform.CreateTranslation(center);
            var inversedTranslation = translation.Inverse;
            var roomSizeScale = Transform.Identity.ScaleBasis(_highlightScale);

            geomElem = geomElem.GetTransformed(inversedTranslation);
            geomElem = geomElem.GetTransformed(roomSizeScale);
            geomElem = geomElem.GetTransformed(translation);

            var solids = new List<Solid>();
            foreach (var geomObj in geomElem)
            {
                // Top-level solids must exceed Eps in volume. Solids from a geometry instance are
                // added without that volume check.
                if (geomObj is Solid solid && Eps < solid.Volume)
                {
                    solids.Add(solid);
                }
                else if (geomObj is GeometryInstance instance && instance.SymbolGeometry != null)
                {
                    var instanceGeometry = instance.GetInstanceGeometry();
                    if (instanceGeometry != null)
                    {
                        var solidsInInstance = instanceGeometry.OfType<Solid>();
                        foreach (var instanceSolid in solidsInInstance)
                        {
                            solids.Add(instanceSolid);
                        }
                    }
                }
            }

            // New storages are tagged with the current display style, which NeedsUpdate later
            // compares against.
            _nonTransparentFaceBufferStorage = new RenderingPassBufferStorage(displayStyle);
            _transparentFaceBufferStorage = new RenderingPassBufferStorage(displayStyle);
            _edgeBufferStorage = new RenderingPassBufferStorage(displayStyle);
            foreach (var solid in solids)
            {
                foreach (Face face in solid.Faces)
                {
                    // With some shapes we can get zero-area faces: these cause API errors, so we should exclude them.
                    if (Eps < face.Area)
                    {
                        var mesh = face.Triangulate();
                        var bboxUV = face.GetBoundingBox();
                        var centerUV = 0.5 * (bboxUV.Min + bboxUV.Max);
                        // The normal at the face's UV-box centre is stored once per face. Every
                        // vertex of that face then shares it, which gives flat shading per face.
                        var normal = face.ComputeNormal(centerUV);

                        var meshInfo = new MeshInfo(mesh, normal, _highlightColor);
                        // Every face goes to the transparent storage; the opaque storage receives
                        // no meshes here, so its PrimitiveCount stays 0 and RenderScene draws
                        // nothing from it.
                        _transparentFaceBufferStorage.Meshes.Add(meshInfo);
                        _transparentFaceBufferStorage.VertexBufferCount += mesh.Vertices.Count;
                        _transparentFaceBufferStorage.PrimitiveCount += mesh.NumTriangles;
                    }
                }

                foreach (Edge edge in solid.Edges)
                {
                    var polyline = edge.Tessellate();
                    _edgeBufferStorage.VertexBufferCount += polyline.Count;
                    // A tessellated edge of n points gives n vertices and n-1 line segments. For
                    // example, 5 points give 4 lines.
                    _edgeBufferStorage.PrimitiveCount += polyline.Count - 1;
                    _edgeBufferStorage.Edges.Add(polyline);
                }
            }

            // Buffers can only be filled after all counts are summed, because the buffer sizes
            // come from those totals.
            ProcessFaces(_nonTransparentFaceBufferStorage);
            ProcessFaces(_transparentFaceBufferStorage);
            ProcessEdges(_edgeBufferStorage);
        }

        /// <summary>
        /// Same gathering as CreateBufferStorageForElement for a single solid, but without scaling;
        /// only the vertex offset is applied later.
        /// </summary>
        private void CreateBufferStorageForSolid(Solid solid, DisplayStyle displayStyle)
        {
            var bbox = solid?.GetBoundingBox();
            // With no bounding box the previous storages are kept unchanged.
            if (bbox == null)
                return;

            _nonTransparentFaceBufferStorage = new RenderingPassBufferStorage(displayStyle);
            _transparentFaceBufferStorage = new RenderingPassBufferStorage(displayStyle);
            _edgeBufferStorage = new RenderingPassBufferStorage(displayStyle);
            foreach (Face face in solid.Faces)
            {
                // With some shapes we can get zero-area faces: these cause API errors, so we should exclude them.
                if (Eps < face.Area)
                {
                    var mesh = face.Triangulate();
                    var bboxUV = face.GetBoundingBox();
                    var centerUV = 0.5 * (bboxUV.Min + bboxUV.Max);
                    var normal = face.ComputeNormal(centerUV);

                    var meshInfo = new MeshInfo(mesh, normal, _highlightColor);
                    _transparentFaceBufferStorage.Meshes.Add(meshInfo);
                    _transparentFaceBufferStorage.VertexBufferCount += mesh.Vertices.Count;
                    _transparentFaceBufferStorage.PrimitiveCount += mesh.NumTriangles;
                }
            }

            foreach (Edge edge in solid.Edges)
            {
                var polyline = edge.Tessellate();
                _edgeBufferStorage.VertexBufferCount += polyline.Count;
                _edgeBufferStorage.PrimitiveCount += polyline.Count - 1;
                _edgeBufferStorage.Edges.Add(polyline);
            }

            ProcessFaces(_nonTransparentFaceBufferStorage);
            ProcessFaces(_transparentFaceBufferStorage);
            ProcessEdges(_edgeBufferStorage);
        }

        /// <summary>
        /// Converts the gathered meshes into one shared vertex buffer and one triangle index
        /// buffer. With no meshes it returns early and leaves the buffers null and PrimitiveCount
        /// at 0.
        /// </summary>
        private void ProcessFaces(RenderingPassBufferStorage bufferStorage)
        {
            var meshes = bufferStorage?.Meshes;
            if (meshes == null || meshes.Count == 0)
                return;

            var vertexCounts = new List<int>();

            // We'll need to use a different vertex and effects format depending on whether
            // a shaded view is requested, or some less elaborate sort of rendering is implied.
            bool buildRealisticBuffers = bufferStorage.DisplayStyle is DisplayStyle.Shading or DisplayStyle.ShadingWithEdges;
            // Shaded styles carry a normal per vertex for lighting; all other styles use only
            // position and colour.
            bufferStorage.FormatBits = buildRealisticBuffers ? VertexFormatBits.PositionNormalColored : VertexFormatBits.PositionColored;

            // The size is in floats: floats per vertex times the total vertex count summed while
            // gathering.
            var vertexBufferSize = (buildRealisticBuffers ? VertexPositionNormalColored.GetSizeInFloats() : VertexPositionColored.GetSizeInFloats()) * bufferStorage.VertexBufferCount;
            // vertexCounts holds running start indices, one per mesh. Meshes of 4 and 6 vertices
            // give [0, 4, 10], so local index 2 of the second mesh becomes global index 6.
            vertexCounts.Add(0);

            bufferStorage.VertexBuffer = new VertexBuffer(vertexBufferSize);
            bufferStorage.VertexBuffer.Map(vertexBufferSize);

            if (buildRealisticBuffers)
            {
                var vertexStream = bufferStorage.VertexBuffer.GetVertexStreamPositionNormalColored();
                foreach (var subMesh in meshes)
                {
                    var mesh = subMesh.Mesh;
                    foreach (var pt in mesh.Vertices)
                    {
                        vertexStream.AddVertex(new VertexPositionNormalColored(pt + _offset, subMesh.Normal,
                            subMesh.ColorWithTransparency));
                    }

                    vertexCounts.Add(vertexCounts.Last() + mesh.Vertices.Count);
                }
            }
            else
            {
                var vertexStream = bufferStorage.VertexBuffer.GetVertexStreamPositionColored();
                foreach (var subMesh in meshes)
                {
                    var mesh = subMesh.Mesh;

                    // In HLR the faces are drawn white but keep the transparency of the highlight
                    // colour.
                    var colorWithTransparency = bufferStorage.DisplayStyle == DisplayStyle.HLR ?
                        new ColorWithTransparency(255, 255, 255, subMesh.ColorWithTransparency.GetTransparency()) :
                        subMesh.ColorWithTransparency;

                    foreach (var pt in mesh.Vertices)
                    {
                        vertexStream.AddVertex(new VertexPositionColored(pt + _offset, colorWithTransparency));
                    }

                    vertexCounts.Add(vertexCounts.Last() + mesh.Vertices.Count);
                }
            }
            // The vertex buffer must be unmapped before the index buffer is filled and before the
            // buffer is drawn.
            bufferStorage.VertexBuffer.Unmap();

            // Note that there are three vertices per faceted triangle.
            int meshIndex = 0;
            // The index count is the number of triangles times the short ints per triangle,
            // matching the PrimitiveCount summed from NumTriangles.
            bufferStorage.IndexBufferCount = bufferStorage.PrimitiveCount * IndexTriangle.GetSizeInShortInts();
            var indexBufferSize = bufferStorage.IndexBufferCount;
            bufferStorage.IndexBuffer = new IndexBuffer(indexBufferSize);
            bufferStorage.IndexBuffer.Map(indexBufferSize);

            var indexStream = bufferStorage.IndexBuffer.GetIndexStreamTriangle();
            foreach (var subMesh in meshes)
            {
                var mesh = subMesh.Mesh;
                // Shifts the mesh-local triangle indices to this mesh's first vertex in the shared
                // buffer.
                var offset = vertexCounts[meshIndex];

                for (var i = 0; i < mesh.NumTriangles; ++i)
                {
                    var meshTriangle = mesh.get_Triangle(i);
                    indexStream.AddTriangle(new IndexTriangle(
                      (int)(offset + meshTriangle.get_Index(0)),
                      (int)(offset + meshTriangle.get_Index(1)),
                      (int)(offset + meshTriangle.get_Index(2))));
                }
                meshIndex++;
            }
            bufferStorage.IndexBuffer.Unmap();

            // Finally, we have to tell the renderer what kind of vertices are contained in the vertex buffer.
            bufferStorage.VertexFormat = new VertexFormat(bufferStorage.FormatBits);
            bufferStorage.EffectInstance = new EffectInstance(bufferStorage.FormatBits);
        }

        /// <summary>
        /// Converts each tessellated edge into line segments between consecutive points, all in one
        /// shared buffer. It returns early when there are no edges.
        /// </summary>
        private void ProcessEdges(RenderingPassBufferStorage bufferStorage)
        {
            var polylines = bufferStorage.Edges;
            if (polylines.Count == 0)
                return;

            var vertexCounts = new List<int>();

            // Edge vertices carry only a position, with no normal or per-vertex colour.
            bufferStorage.FormatBits = VertexFormatBits.Position;

            var vertexBufferSize = VertexPosition.GetSizeInFloats() * bufferStorage.VertexBufferCount;
            vertexCounts.Add(0);

            bufferStorage.VertexBuffer = new VertexBuffer(vertexBufferSize);
            bufferStorage.VertexBuffer.Map(vertexBufferSize);

            var vertexStream = bufferStorage.VertexBuffer.GetVertexStreamPosition();
            foreach (var polyline in polylines)
            {
                foreach (var pt in polyline)
                    vertexStream.AddVertex(new VertexPosition(pt + _offset));

                // Same running start indices as ProcessFaces, here one entry per polyline.
                vertexCounts.Add(vertexCounts.Last() + polyline.Count);
            }
            bufferStorage.VertexBuffer.Unmap();

            int meshIndex = 0;
            bufferStorage.IndexBufferCount = bufferStorage.PrimitiveCount * IndexLine.GetSizeInShortInts();
            var indexBufferSize = bufferStorage.IndexBufferCount;
            bufferStorage.IndexBuffer = new IndexBuffer(indexBufferSize);
            bufferStorage.IndexBuffer.Map(indexBufferSize);

            var indexStream = bufferStorage.IndexBuffer.GetIndexStreamLine();
            foreach (var polyline in polylines)
            {
                var offset = vertexCounts[meshIndex];

                // Joins each point to the previous one. A 3-point polyline starting at offset 5
                // gives lines (5,6) and (6,7).
                for (var i = 1; i < polyline.Count; ++i)
                {
                    indexStream.AddLine(new IndexLine(offset + i - 1, offset + i));
                }
                meshIndex++;
            }
            bufferStorage.IndexBuffer.Unmap();

            // Finally, we have to tell the renderer what kind of vertices are contained in the vertex buffer.
            bufferStorage.VertexFormat = new VertexFormat(bufferStorage.FormatBits);
            bufferStorage.EffectInstance = new EffectInstance(bufferStorage.FormatBits);
        }

        /// <summary>
        /// A single triangulated face together with the one normal and colour applied to all of its
        /// vertices.
        /// </summary>
        private class MeshInfo
        {
            public Mesh Mesh { get; }

            public XYZ Normal { get; }

            public ColorWithTransparency ColorWithTransparency { get; }

            public MeshInfo(Mesh mesh, XYZ normal, ColorWithTransparency color)
            {
                Mesh = mesh;
                Normal = normal;
                ColorWithTransparency = color;
            }
        }

        /// <summary>
        /// Holds the gathered meshes or polylines, their vertex and primitive counts, and the GPU
        /// objects built from them for one rendering pass.
        /// </summary>
        private class RenderingPassBufferStorage
        {
            public DisplayStyle DisplayStyle { get; }

            public VertexFormatBits FormatBits { get; set; }

            /// <summary>
            /// Summed while gathering and used to size the index buffer; a value of 0 means nothing
            /// is flushed for this storage.
            /// </summary>
            public int PrimitiveCount { get; set; }

            public int VertexBufferCount { get; set; }

            public int IndexBufferCount { get; set; }

            public VertexBuffer VertexBuffer { get; set; }

            public IndexBuffer IndexBuffer { get; set; }

            public VertexFormat VertexFormat { get; set; }

            public EffectInstance EffectInstance { get; set; }

            public List<MeshInfo> Meshes { get; } = new List<MeshInfo>();
            public List<IList<XYZ>> Edges { get; } = new List<IList<XYZ>>();

            public RenderingPassBufferStorage(DisplayStyle displayStyle)
            {
                DisplayStyle = displayStyle;
            }

            /// <summary>
            /// Returns true when the style differs from the one the storage was built for. It also
            /// returns true when the storage has primitives but any buffer, format or effect is
            /// null or no longer valid. An empty storage of the same style never needs an update.
            /// </summary>
            public bool NeedsUpdate(DisplayStyle newDisplayStyle)
            {
                if (newDisplayStyle != DisplayStyle)
                    return true;

                if (PrimitiveCount > 0)
                {
                    if (VertexBuffer == null || !VertexBuffer.IsValid() ||
                        IndexBuffer == null || !IndexBuffer.IsValid() ||
                        VertexFormat == null || !VertexFormat.IsValid() ||
                        EffectInstance == null || !EffectInstance.IsValid())
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
