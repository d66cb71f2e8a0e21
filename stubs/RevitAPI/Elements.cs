// Stand-in for Revit's API (RevitAPI.dll), written from the add-in's calls so that it builds and
// its tests run without Revit; not Autodesk's code. A Document holds its elements in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011,
        OST_Floors = -2000032,
        OST_Rooms = -2000160,
        OST_Levels = -2000240,
        OST_Views = -2000279,
        OST_CaseworkHiddenLines = -2000302,
        OST_ColorFillSchema = -2000800,
        OST_MEPSystemZone = -2001001,
        OST_RvtLinks = -2001352,
        OST_ProjectInformation = -2003101,
        OST_Areas = -2003200,
        OST_AreaSchemes = -2003201,
        OST_Mass = -2003400,
        OST_MEPSpaces = -2003600,
        OST_HVAC_Zones = -2008107
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_INSTANCE_COMMENTS = -1010106,
        ALL_MODEL_MARK = -1001203
    }

    public class Document
    {
        private readonly List<Element> _elements = new List<Element>();
        private int _nextId = 100;

        /// <summary>
        /// Makes an empty model with its project information element (stand-in only).
        /// </summary>
        public Document(string title)
        {
            Title = title;
            ProjectInformation = new ProjectInfo(this);
        }

        public string Title { get; set; }
        public ApplicationServices.Application Application { get; set; }
        public View ActiveView { get; internal set; }
        public ProjectInfo ProjectInformation { get; }
        public bool IsModifiable => OpenTransactions > 0;
        internal int OpenTransactions { get; set; }
        internal Units Units { get; } = new Units();
        internal IEnumerable<Element> Elements => _elements;
        internal int ElementCount => _elements.Count;

        internal ElementId Add(Element element)
        {
            _elements.Add(element);
            return new ElementId(_nextId++);
        }

        public Element GetElement(ElementId id) => id == null ? null : _elements.FirstOrDefault(t => t.Id == id);

        public ICollection<ElementId> Delete(ElementId elementId)
        {
            var element = GetElement(elementId) ?? throw new ArgumentException("The element is not in the document.", nameof(elementId));
            _elements.Remove(element);
            element.IsValidObject = false;
            return new List<ElementId> { elementId };
        }

        /// <summary>
        /// Deletes the elements made after the given count, as undoing their creation does.
        /// </summary>
        internal void DeleteCreatedSince(int elementCount)
        {
            while (_elements.Count > elementCount) Delete(_elements[_elements.Count - 1].Id);
        }

        public Units GetUnits() => Units;
    }

    public class Category
    {
        private static readonly Dictionary<BuiltInCategory, Category> Categories = new Dictionary<BuiltInCategory, Category>();

        private Category(BuiltInCategory builtInCategory)
        {
            BuiltInCategory = builtInCategory;
            Id = new ElementId(builtInCategory);
            Name = builtInCategory.ToString().Replace("OST_", "");
        }

        public ElementId Id { get; }
        public string Name { get; }
        public BuiltInCategory BuiltInCategory { get; }

        public static Category GetCategory(Document document, BuiltInCategory categoryId)
        {
            if (categoryId == BuiltInCategory.INVALID) return null;
            if (!Categories.TryGetValue(categoryId, out var category)) Categories[categoryId] = category = new Category(categoryId);
            return category;
        }
    }

    public class Element
    {
        private readonly Dictionary<Guid, Entity> _entities = new Dictionary<Guid, Entity>();
        internal readonly List<Parameter> ParameterList = new List<Parameter>();
        internal readonly List<GeometryObject> GeometryObjects = new List<GeometryObject>();

        protected Element(Document document, BuiltInCategory category)
        {
            Document = document;
            Category = Category.GetCategory(document, category);
            Id = document.Add(this);
        }

        public ElementId Id { get; }
        public Document Document { get; }
        public Category Category { get; }
        public virtual string Name { get; set; } = "";
        public bool IsValidObject { get; internal set; } = true;
        public virtual Location Location { get; set; }
        public virtual ElementId LevelId => ElementId.InvalidElementId;
        public ElementId DemolishedPhaseId => ElementId.InvalidElementId;
        public ParameterSet Parameters => new ParameterSet(ParameterList);

        public ElementId GetTypeId() => ElementId.InvalidElementId;

        public static ChangeType GetChangeTypeAny() => ChangeType.Any;

        public Parameter get_Parameter(BuiltInParameter parameterId) => ParameterList.FirstOrDefault(t => t.BuiltInParameter == parameterId && parameterId != BuiltInParameter.INVALID);
        public Parameter get_Parameter(Guid guid) => ParameterList.FirstOrDefault(t => t.Guid == guid);
        public Parameter get_Parameter(Definition definition) => ParameterList.FirstOrDefault(t => t.Definition == definition);
        public IList<Parameter> GetParameters(string name) => ParameterList.Where(t => t.Definition.Name == name).ToList();
        public Parameter LookupParameter(string name) => GetParameters(name).FirstOrDefault();

        public virtual GeometryElement get_Geometry(Options options) => new GeometryElement(GeometryObjects);

        public virtual BoundingBoxXYZ get_BoundingBox(View view) => get_Geometry(null)?.GetBoundingBox();

        public bool IsHidden(View view) => view.HiddenElementIds.Contains(Id);

        public Entity GetEntity(Schema schema) => _entities.TryGetValue(schema.GUID, out var entity) ? new Entity(entity) : new Entity();

        public void SetEntity(Entity entity)
        {
            if (!entity.IsValid()) throw new ArgumentException("The entity is not valid.", nameof(entity));
            _entities[entity.Schema.GUID] = new Entity(entity);
        }

        public bool DeleteEntity(Schema schema) => _entities.Remove(schema.GUID);

        internal void MoveGeometry(XYZ translation)
        {
            var transform = Transform.CreateTranslation(translation);
            for (var i = 0; i < GeometryObjects.Count; i++) GeometryObjects[i] = GeometryObjects[i].TransformedBy(transform);
        }
    }

    public class ElementType : Element
    {
        protected ElementType(Document document, BuiltInCategory category) : base(document, category) { }
    }

    public class Location
    {
        internal Element Owner { get; set; }

        public virtual bool Move(XYZ translation)
        {
            Owner?.MoveGeometry(translation);
            return true;
        }
    }

    public class LocationPoint : Location
    {
        /// <summary>
        /// Stand-in constructor for tests that place an element.
        /// </summary>
        public LocationPoint(XYZ point) { Point = point; }

        public XYZ Point { get; set; }

        public override bool Move(XYZ translation)
        {
            Point += translation;
            return base.Move(translation);
        }
    }

    public class ParameterSet : IEnumerable
    {
        private readonly List<Parameter> _parameters;
        internal ParameterSet(List<Parameter> parameters) { _parameters = parameters.ToList(); }
        public IEnumerator GetEnumerator() => _parameters.GetEnumerator();
    }

    public class Definition
    {
        internal Definition(string name) { Name = name; }
        public string Name { get; }
    }

    public class InternalDefinition : Definition
    {
        private readonly ForgeTypeId _specTypeId;

        internal InternalDefinition(string name, ElementId id, ForgeTypeId specTypeId) : base(name)
        {
            Id = id;
            _specTypeId = specTypeId;
        }

        public ElementId Id { get; }
        public ForgeTypeId GetSpecTypeId() => _specTypeId;
    }

    public class Parameter
    {
        private object _value;

        /// <summary>
        /// Stand-in constructor: a parameter on the element, empty until set.
        /// </summary>
        public Parameter(Element element, string name, StorageType storageType, BuiltInParameter builtInParameter = BuiltInParameter.INVALID, Guid guid = default, bool isReadOnly = false)
        {
            Element = element;
            StorageType = storageType;
            BuiltInParameter = builtInParameter;
            Guid = guid;
            IsReadOnly = isReadOnly;
            Definition = new InternalDefinition(name, new ElementId((int)builtInParameter), SpecTypeId.String.Text);
            element.ParameterList.Add(this);
        }

        public Element Element { get; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly { get; }
        public bool HasValue => _value != null;
        internal Guid Guid { get; }
        internal BuiltInParameter BuiltInParameter { get; }

        public string AsString() => StorageType == StorageType.String ? _value as string : null;
        public double AsDouble() => _value is double d ? d : 0;
        public int AsInteger() => _value is int i ? i : 0;
        public string AsValueString() => _value?.ToString();

        public bool Set(string value) => SetValue(StorageType.String, value);
        public bool Set(int value) => SetValue(StorageType.Integer, value);
        public bool Set(double value) => SetValue(StorageType.Double, value);

        private bool SetValue(StorageType storageType, object value)
        {
            if (IsReadOnly) throw new InvalidOperationException("The parameter is read-only.");
            if (storageType != StorageType) throw new ArgumentException("The value doesn't fit the parameter's storage type.");
            _value = value;
            return true;
        }
    }

    public class ProjectInfo : Element
    {
        internal ProjectInfo(Document document) : base(document, BuiltInCategory.OST_ProjectInformation) { }
    }

    public class Level : Element
    {
        private Level(Document document, double elevation) : base(document, BuiltInCategory.OST_Levels)
        {
            Elevation = elevation;
        }

        public double Elevation { get; set; }

        public static Level Create(Document document, double elevation) => new Level(document, elevation);
    }

    public class Wall : Element
    {
        /// <summary>
        /// Stand-in constructor for tests.
        /// </summary>
        public Wall(Document document) : base(document, BuiltInCategory.OST_Walls) { }
    }

    public class RevitLinkInstance : Element
    {
        private readonly Document _linkDocument;
        private readonly Transform _transform;

        /// <summary>
        /// Stand-in constructor: an instance of the link document in the host, placed by the
        /// transform; a null link document is an unloaded link.
        /// </summary>
        public RevitLinkInstance(Document host, Document linkDocument, Transform transform) : base(host, BuiltInCategory.OST_RvtLinks)
        {
            _linkDocument = linkDocument;
            _transform = transform ?? Transform.Identity;
        }

        public Document GetLinkDocument() => _linkDocument;
        public Transform GetTransform() => _transform;
        public Transform GetTotalTransform() => _transform;
    }

    public class DirectShape : Element
    {
        private DirectShape(Document document, ElementId categoryId) : base(document, (BuiltInCategory)categoryId.IntegerValue)
        {
            Location = new Location { Owner = this };
            _ = new Parameter(this, "Comments", StorageType.String, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
            _ = new Parameter(this, "Mark", StorageType.String, BuiltInParameter.ALL_MODEL_MARK);
        }

        public static DirectShape CreateElement(Document document, ElementId categoryId) => new DirectShape(document, categoryId);

        public void SetShape(IList<GeometryObject> shape)
        {
            GeometryObjects.Clear();
            GeometryObjects.AddRange(shape);
        }
    }

    public class DataStorage : Element
    {
        private DataStorage(Document document) : base(document, BuiltInCategory.INVALID) { }

        public static DataStorage Create(Document document) => new DataStorage(document);
    }

    public class AreaScheme : Element
    {
        /// <summary>
        /// Stand-in constructor for tests.
        /// </summary>
        public AreaScheme(Document document) : base(document, BuiltInCategory.OST_AreaSchemes) { }
    }

    public class FillPattern
    {
        /// <summary>
        /// Stand-in constructor: a solid fill or a hatch.
        /// </summary>
        public FillPattern(string name, bool isSolidFill) { Name = name; IsSolidFill = isSolidFill; }
        public string Name { get; }
        public bool IsSolidFill { get; }
    }

    public class FillPatternElement : Element
    {
        private readonly FillPattern _fillPattern;

        private FillPatternElement(Document document, FillPattern fillPattern) : base(document, BuiltInCategory.INVALID)
        {
            _fillPattern = fillPattern;
            Name = fillPattern.Name;
        }

        public static FillPatternElement Create(Document document, FillPattern fillPattern) => new FillPatternElement(document, fillPattern);

        public FillPattern GetFillPattern() => _fillPattern;
    }

    public class LinePatternElement : Element
    {
        /// <summary>
        /// The solid line pattern is no element; it has this reserved id.
        /// </summary>
        private static readonly ElementId SolidPatternId = new ElementId(-3000010);

        private LinePatternElement(Document document) : base(document, BuiltInCategory.INVALID) { }

        public static ElementId GetSolidPatternId() => SolidPatternId;
    }

    /// <summary>
    /// Areas, rooms and spaces: a level, a number and boundary loops.
    /// </summary>
    public abstract class SpatialElement : Element
    {
        protected SpatialElement(Document document, BuiltInCategory category) : base(document, category) { }

        public Level Level { get; set; }
        public override ElementId LevelId => Level?.Id ?? ElementId.InvalidElementId;
        public string Number { get; set; }

        /// <summary>
        /// Stand-in for the model's walls and separation lines: the loops that bound the element.
        /// </summary>
        public List<IList<BoundarySegment>> BoundaryLoops { get; } = new List<IList<BoundarySegment>>();

        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options) =>
            BoundaryLoops.Select(t => (IList<BoundarySegment>)t.ToList()).ToList();

        public override BoundingBoxXYZ get_BoundingBox(View view) =>
            BoundingBoxXYZ.Of(BoundaryLoops.SelectMany(t => t).SelectMany(t => t.GetCurve().Tessellate())) ?? base.get_BoundingBox(view);
    }

    public class Area : SpatialElement
    {
        /// <summary>
        /// Stand-in constructor for tests.
        /// </summary>
        public Area(Document document) : base(document, BuiltInCategory.OST_Areas) { }
    }

    public class BoundarySegment
    {
        private readonly Curve _curve;

        /// <summary>
        /// Stand-in constructor: a boundary segment along the curve.
        /// </summary>
        public BoundarySegment(Curve curve) { _curve = curve; }

        public Curve GetCurve() => _curve;
    }

    public enum SpatialElementBoundaryLocation
    {
        Finish = 0,
        Center = 1,
        CoreBoundary = 2,
        CoreCenter = 3
    }

    public class SpatialElementBoundaryOptions
    {
        public bool StoreFreeBoundaryFaces { get; set; }
        public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; }
    }

    public class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId(string typeId) { TypeId = typeId; }
        public string TypeId { get; }
        public bool Equals(ForgeTypeId other) => other is not null && other.TypeId == TypeId;
        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
        public override int GetHashCode() => TypeId?.GetHashCode() ?? 0;
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Length { get; } = new ForgeTypeId("autodesk.spec.aec:length-2.0.0");
        public static ForgeTypeId Area { get; } = new ForgeTypeId("autodesk.spec.aec:area-2.0.0");
        public static ForgeTypeId Volume { get; } = new ForgeTypeId("autodesk.spec.aec:volume-2.0.0");

        public static class String
        {
            public static ForgeTypeId Text { get; } = new ForgeTypeId("autodesk.spec.string:text-2.0.0");
        }
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Feet { get; } = new ForgeTypeId("autodesk.unit.unit:feet-1.0.1");
        public static ForgeTypeId Meters { get; } = new ForgeTypeId("autodesk.unit.unit:meters-1.0.1");
        public static ForgeTypeId SquareFeet { get; } = new ForgeTypeId("autodesk.unit.unit:squareFeet-1.0.1");
        public static ForgeTypeId SquareMeters { get; } = new ForgeTypeId("autodesk.unit.unit:squareMeters-1.0.1");
        public static ForgeTypeId CubicFeet { get; } = new ForgeTypeId("autodesk.unit.unit:cubicFeet-1.0.1");
        public static ForgeTypeId CubicMeters { get; } = new ForgeTypeId("autodesk.unit.unit:cubicMeters-1.0.1");
        public static ForgeTypeId General { get; } = new ForgeTypeId("autodesk.unit.unit:general-1.0.1");
    }

    public class FormatOptions
    {
        private readonly ForgeTypeId _unitTypeId;
        public FormatOptions(ForgeTypeId unitTypeId) { _unitTypeId = unitTypeId; }
        public ForgeTypeId GetUnitTypeId() => _unitTypeId;
    }

    /// <summary>
    /// The document's display units per spec; imperial until set.
    /// </summary>
    public class Units
    {
        private readonly Dictionary<ForgeTypeId, FormatOptions> _formatOptions = new Dictionary<ForgeTypeId, FormatOptions>
        {
            [SpecTypeId.Length] = new FormatOptions(UnitTypeId.Feet),
            [SpecTypeId.Area] = new FormatOptions(UnitTypeId.SquareFeet),
            [SpecTypeId.Volume] = new FormatOptions(UnitTypeId.CubicFeet)
        };

        public FormatOptions GetFormatOptions(ForgeTypeId specTypeId) =>
            _formatOptions.TryGetValue(specTypeId, out var options) ? options : new FormatOptions(UnitTypeId.General);

        public void SetFormatOptions(ForgeTypeId specTypeId, FormatOptions options) => _formatOptions[specTypeId] = options;
    }

    public static class UnitUtils
    {
        /// <summary>
        /// How many of each unit one internal unit (foot, square foot, cubic foot) makes.
        /// </summary>
        private static readonly Dictionary<ForgeTypeId, double> Factors = new Dictionary<ForgeTypeId, double>
        {
            [UnitTypeId.Feet] = 1,
            [UnitTypeId.Meters] = 0.3048,
            [UnitTypeId.SquareFeet] = 1,
            [UnitTypeId.SquareMeters] = 0.3048 * 0.3048,
            [UnitTypeId.CubicFeet] = 1,
            [UnitTypeId.CubicMeters] = 0.3048 * 0.3048 * 0.3048,
            [UnitTypeId.General] = 1
        };

        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) =>
            Factors.TryGetValue(unitTypeId, out var factor) ? value * factor : throw new ArgumentException("Unknown unit.", nameof(unitTypeId));
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
        /// <summary>
        /// Stand-in constructor for tests.
        /// </summary>
        public Room(Document document) : base(document, BuiltInCategory.OST_Rooms) { }

        /// <summary>
        /// The room's closed shell; set by tests in place of Revit's room calculation.
        /// </summary>
        public GeometryElement ClosedShell { get; set; }

        public override GeometryElement get_Geometry(Options options) => ClosedShell ?? base.get_Geometry(options);

        public override BoundingBoxXYZ get_BoundingBox(View view) => ClosedShell?.GetBoundingBox() ?? base.get_BoundingBox(view);
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Space : SpatialElement
    {
        /// <summary>
        /// Stand-in constructor for tests.
        /// </summary>
        public Space(Document document) : base(document, BuiltInCategory.OST_MEPSpaces) { }
    }

    public class SpaceSet : IEnumerable
    {
        private readonly List<Space> _spaces = new List<Space>();
        public int Size => _spaces.Count;
        public bool IsEmpty => _spaces.Count == 0;
        public bool Insert(Space space) { if (_spaces.Contains(space)) return false; _spaces.Add(space); return true; }
        public IEnumerator GetEnumerator() => _spaces.GetEnumerator();
    }

    public class Zone : Element
    {
        private readonly ElementId _levelId;

        /// <summary>
        /// Stand-in constructor for tests: a zone on the level, without a boundary or spaces.
        /// </summary>
        public Zone(Document document, ElementId levelId) : base(document, BuiltInCategory.OST_HVAC_Zones)
        {
            _levelId = levelId;
        }

        public override ElementId LevelId => _levelId;

        public CurveArray Boundary { get; set; }

        public SpaceSet Spaces { get; set; }
    }
}

namespace Autodesk.Revit.DB.Analysis
{
    public class GenericZone : Element
    {
        private readonly ElementId _levelId;

        /// <summary>
        /// Stand-in constructor for tests: a zone on the level with the boundary loops.
        /// </summary>
        public GenericZone(Document document, ElementId levelId) : base(document, BuiltInCategory.OST_MEPSystemZone)
        {
            _levelId = levelId;
        }

        public override ElementId LevelId => _levelId;

        public List<CurveLoop> Boundaries { get; } = new List<CurveLoop>();

        public IList<CurveLoop> GetBoundaries() => Boundaries.ToList();
    }
}
