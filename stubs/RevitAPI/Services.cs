// Stand-in for Revit's API (RevitAPI.dll), written from the add-in's calls so that it builds and
// its tests run without Revit; not Autodesk's code. The DirectContext3D service keeps its servers;
// the buffers keep what is written to them, and nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExternalService
{
    public class ExternalServiceId
    {
        internal ExternalServiceId(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
    }

    public static class ExternalServices
    {
        public static class BuiltInExternalServices
        {
            public static ExternalServiceId DirectContext3DService { get; } = new ExternalServiceId(new Guid("B7E4C5A2-6F1D-4B0E-9C3A-1D2E3F4A5B6C"));
        }
    }

    public interface IExternalServer
    {
        Guid GetServerId();
        ExternalServiceId GetServiceId();
        string GetName();
        string GetVendorId();
        string GetDescription();
    }

    public class ExternalService
    {
        protected readonly Dictionary<Guid, IExternalServer> Servers = new Dictionary<Guid, IExternalServer>();

        internal ExternalService(ExternalServiceId serviceId) { ServiceId = serviceId; }

        public ExternalServiceId ServiceId { get; }

        public void AddServer(IExternalServer server)
        {
            if (Servers.ContainsKey(server.GetServerId())) throw new ArgumentException("The server is already registered.");
            Servers.Add(server.GetServerId(), server);
        }

        public void RemoveServer(Guid serverId)
        {
            if (!Servers.Remove(serverId)) throw new ArgumentException("The server is not registered.");
        }

        public IExternalServer GetServer(Guid serverId) => Servers.TryGetValue(serverId, out var server) ? server : null;

        public IList<Guid> GetRegisteredServerIds() => Servers.Keys.ToList();
    }

    public class MultiServerService : ExternalService
    {
        private List<Guid> _activeServerIds = new List<Guid>();

        internal MultiServerService(ExternalServiceId serviceId) : base(serviceId) { }

        public IList<Guid> GetActiveServerIds() => _activeServerIds.Where(Servers.ContainsKey).ToList();

        public void SetActiveServers(IList<Guid> serverIds)
        {
            if (serverIds.Any(t => !Servers.ContainsKey(t))) throw new ArgumentException("A server is not registered.");
            _activeServerIds = serverIds.Distinct().ToList();
        }
    }

    public static class ExternalServiceRegistry
    {
        private static readonly Dictionary<Guid, ExternalService> Services = new Dictionary<Guid, ExternalService>
        {
            [ExternalServices.BuiltInExternalServices.DirectContext3DService.Guid] =
                new MultiServerService(ExternalServices.BuiltInExternalServices.DirectContext3DService)
        };

        /// <summary>
        /// Only the DirectContext3D service is held here, so any other ID gives null. Revit also
        /// returns its other built-in services.
        /// </summary>
        public static ExternalService GetService(ExternalServiceId serviceId) =>
            Services.TryGetValue(serviceId.Guid, out var service) ? service : null;
    }
}

namespace Autodesk.Revit.DB.DirectContext3D
{
    using Autodesk.Revit.DB.ExternalService;

    public interface IDirectContext3DServer : IExternalServer
    {
        string GetApplicationId();
        string GetSourceId();
        bool UsesHandles();
        bool CanExecute(View view);
        Outline GetBoundingBox(View view);
        bool UseInTransparentPass(View view);
        void RenderScene(View view, DisplayStyle displayStyle);
    }

    [Flags]
    public enum VertexFormatBits
    {
        Position = 1,
        PositionNormal = 3,
        PositionColored = 5,
        PositionNormalColored = 7
    }

    public enum PrimitiveType
    {
        TriangleList = 0,
        LineList = 1,
        PointList = 2
    }

    public class VertexPosition
    {
        public VertexPosition(XYZ position) { Position = position; }
        public XYZ Position { get; }
        public static int GetSizeInFloats() => 3;
    }

    public class VertexPositionColored
    {
        public VertexPositionColored(XYZ position, ColorWithTransparency color) { Position = position; Color = color; }
        public XYZ Position { get; }
        public ColorWithTransparency Color { get; }
        public static int GetSizeInFloats() => 4;
    }

    public class VertexPositionNormalColored
    {
        public VertexPositionNormalColored(XYZ position, XYZ normal, ColorWithTransparency color) { Position = position; Normal = normal; Color = color; }
        public XYZ Position { get; }
        public XYZ Normal { get; }
        public ColorWithTransparency Color { get; }
        public static int GetSizeInFloats() => 7;
    }

    public class IndexTriangle
    {
        public IndexTriangle(int index0, int index1, int index2) { Index0 = index0; Index1 = index1; Index2 = index2; }
        public int Index0 { get; }
        public int Index1 { get; }
        public int Index2 { get; }
        public static int GetSizeInShortInts() => 3;
    }

    public class IndexLine
    {
        public IndexLine(int index0, int index1) { Index0 = index0; Index1 = index1; }
        public int Index0 { get; }
        public int Index1 { get; }
        public static int GetSizeInShortInts() => 2;
    }

    /// <summary>
    /// A buffer of a fixed size that takes data only while it is mapped.
    /// </summary>
    public abstract class BufferBase
    {
        private readonly int _size;
        private int _used;

        protected BufferBase(int size) { _size = size; }

        public bool IsMapped { get; private set; }

        public bool IsValid() => _size > 0;

        public void Map(int size)
        {
            if (size > _size) throw new ArgumentException("The mapped size exceeds the buffer.");
            IsMapped = true;
        }

        public void Unmap() => IsMapped = false;

        internal void Write(int size)
        {
            if (!IsMapped) throw new InvalidOperationException("The buffer is not mapped.");
            if (_used + size > _size) throw new InvalidOperationException("The buffer is full.");
            _used += size;
        }
    }

    public class VertexBuffer : BufferBase
    {
        public VertexBuffer(int sizeInFloats) : base(sizeInFloats) { }
        public VertexStreamPosition GetVertexStreamPosition() => new VertexStreamPosition(this);
        public VertexStreamPositionColored GetVertexStreamPositionColored() => new VertexStreamPositionColored(this);
        public VertexStreamPositionNormalColored GetVertexStreamPositionNormalColored() => new VertexStreamPositionNormalColored(this);
    }

    public class IndexBuffer : BufferBase
    {
        public IndexBuffer(int sizeInShortInts) : base(sizeInShortInts) { }
        public IndexStreamTriangle GetIndexStreamTriangle() => new IndexStreamTriangle(this);
        public IndexStreamLine GetIndexStreamLine() => new IndexStreamLine(this);
    }

    public class VertexStreamPosition
    {
        private readonly VertexBuffer _buffer;
        internal VertexStreamPosition(VertexBuffer buffer) { _buffer = buffer; }
        /// <summary>
        /// The vertex passed in is dropped, and only its size in floats is counted against the
        /// buffer. Revit writes the vertex data into the mapped buffer.
        /// </summary>
        public void AddVertex(VertexPosition vertex) => _buffer.Write(VertexPosition.GetSizeInFloats());
    }

    public class VertexStreamPositionColored
    {
        private readonly VertexBuffer _buffer;
        internal VertexStreamPositionColored(VertexBuffer buffer) { _buffer = buffer; }
        public void AddVertex(VertexPositionColored vertex) => _buffer.Write(VertexPositionColored.GetSizeInFloats());
    }

    public class VertexStreamPositionNormalColored
    {
        private readonly VertexBuffer _buffer;
        internal VertexStreamPositionNormalColored(VertexBuffer buffer) { _buffer = buffer; }
        public void AddVertex(VertexPositionNormalColored vertex) => _buffer.Write(VertexPositionNormalColored.GetSizeInFloats());
    }

    public class IndexStreamTriangle
    {
        private readonly IndexBuffer _buffer;
        internal IndexStreamTriangle(IndexBuffer buffer) { _buffer = buffer; }
        /// <summary>
        /// The triangle's indices are dropped, and only their size in short ints is counted against
        /// the buffer. Revit stores them in the index buffer.
        /// </summary>
        public void AddTriangle(IndexTriangle triangle) => _buffer.Write(IndexTriangle.GetSizeInShortInts());
    }

    public class IndexStreamLine
    {
        private readonly IndexBuffer _buffer;
        internal IndexStreamLine(IndexBuffer buffer) { _buffer = buffer; }
        public void AddLine(IndexLine line) => _buffer.Write(IndexLine.GetSizeInShortInts());
    }

    public class VertexFormat
    {
        public VertexFormat(VertexFormatBits bits) { Bits = bits; }
        public VertexFormatBits Bits { get; }
        public bool IsValid() => true;
    }

    public class EffectInstance
    {
        public EffectInstance(VertexFormatBits bits) { Bits = bits; }
        public VertexFormatBits Bits { get; }
        public bool IsValid() => true;
    }

    /// <summary>
    /// Revit's renderer is not rebuilt: flushed buffers are only counted.
    /// </summary>
    public static class DrawContext
    {
        public static int FlushedPrimitiveCount { get; private set; }

        /// <summary>
        /// This stub always returns false, so code under test only ever takes its opaque-pass
        /// branch. In Revit, this call tells whether the current render pass is the transparent
        /// one.
        /// </summary>
        public static bool IsTransparentPass() => false;

        public static void FlushBuffer(VertexBuffer vertexBuffer, int vertexCount, IndexBuffer indexBuffer, int indexCount,
            VertexFormat vertexFormat, EffectInstance effectInstance, PrimitiveType primitiveType, int start, int primitiveCount)
        {
            FlushedPrimitiveCount += primitiveCount;
        }
    }
}
