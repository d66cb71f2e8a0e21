// Stand-in for Revit's API (RevitAPI.dll), written from the add-in's calls so that it builds and
// its tests run without Revit; not Autodesk's code. A view keeps its display settings in memory;
// nothing is drawn.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public enum ViewType
    {
        Undefined = 0,
        FloorPlan = 1,
        CeilingPlan = 2,
        Elevation = 3,
        ThreeD = 4,
        Section = 117
    }

    public enum DisplayStyle
    {
        Undefined = 0,
        Wireframe = 1,
        HLR = 2,
        Shading = 3,
        ShadingWithEdges = 4,
        Rendering = 5,
        Realistic = 6,
        FlatColors = 7,
        RealisticWithEdges = 8
    }

    public enum TemporaryViewMode
    {
        RevealHiddenElements = 1,
        TemporaryHideIsolate = 2,
        WorksharingDisplay = 3,
        TemporaryViewProperties = 4
    }

    public class ViewDisplayModel
    {
        public int Transparency { get; set; }

        internal ViewDisplayModel Copy() => new ViewDisplayModel { Transparency = Transparency };
    }

    public class OverrideGraphicSettings
    {
        public ElementId ProjectionLinePatternId { get; private set; } = ElementId.InvalidElementId;
        public Color ProjectionLineColor { get; private set; }
        public ElementId SurfaceForegroundPatternId { get; private set; } = ElementId.InvalidElementId;
        public Color SurfaceForegroundPatternColor { get; private set; }
        public int Transparency { get; private set; }

        public OverrideGraphicSettings SetProjectionLinePatternId(ElementId id) { ProjectionLinePatternId = id; return this; }
        public OverrideGraphicSettings SetProjectionLineColor(Color color) { ProjectionLineColor = color; return this; }
        public OverrideGraphicSettings SetSurfaceForegroundPatternId(ElementId id) { SurfaceForegroundPatternId = id; return this; }
        public OverrideGraphicSettings SetSurfaceForegroundPatternColor(Color color) { SurfaceForegroundPatternColor = color; return this; }

        public OverrideGraphicSettings SetSurfaceTransparency(int transparency)
        {
            if (transparency < 0 || transparency > 100) throw new ArgumentOutOfRangeException(nameof(transparency));
            Transparency = transparency;
            return this;
        }
    }

    public class View : Element
    {
        private ViewDisplayModel _displayModel = new ViewDisplayModel();
        private readonly Dictionary<ElementId, OverrideGraphicSettings> _overrides = new Dictionary<ElementId, OverrideGraphicSettings>();
        private readonly HashSet<ElementId> _hiddenCategories = new HashSet<ElementId>();
        private ElementId _temporaryViewPropertiesId = ElementId.InvalidElementId;
        internal readonly HashSet<ElementId> HiddenElementIds = new HashSet<ElementId>();

        /// <summary>
        /// Stand-in constructor for tests: a view of that type in the document.
        /// </summary>
        public View(Document document, ViewType viewType) : base(document, BuiltInCategory.OST_Views)
        {
            ViewType = viewType;
        }

        public ViewType ViewType { get; }
        public DisplayStyle DisplayStyle { get; set; } = DisplayStyle.Shading;
        public bool IsTemplate { get; private set; }
        public ElementId ViewTemplateId { get; set; } = ElementId.InvalidElementId;

        public bool CanModifyDisplayStyle() => ViewTemplateId == ElementId.InvalidElementId;

        public ViewDisplayModel GetViewDisplayModel() => _displayModel.Copy();

        public void SetViewDisplayModel(ViewDisplayModel model) => _displayModel = model.Copy();

        public View CreateViewTemplate()
        {
            var template = ViewType == ViewType.ThreeD ? new View3D(Document) : new View(Document, ViewType);
            template.IsTemplate = true;
            template.Name = Name + " Template";
            template.DisplayStyle = DisplayStyle;
            template._displayModel = _displayModel.Copy();
            return template;
        }

        public bool GetCategoryHidden(ElementId categoryId) => _hiddenCategories.Contains(categoryId);

        public void SetCategoryHidden(ElementId categoryId, bool hide)
        {
            if (hide) _hiddenCategories.Add(categoryId);
            else _hiddenCategories.Remove(categoryId);
        }

        public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings overrideGraphicSettings) => _overrides[elementId] = overrideGraphicSettings;

        public bool EnableTemporaryViewPropertiesMode(ElementId templateId)
        {
            if (!(Document.GetElement(templateId) is View { IsTemplate: true })) throw new ArgumentException("Not a view template.", nameof(templateId));
            _temporaryViewPropertiesId = templateId;
            return true;
        }

        public void DisableTemporaryViewMode(TemporaryViewMode mode)
        {
            // Any other mode is ignored here. Revit ends whichever mode is given, such as
            // temporary hide/isolate.
            if (mode == TemporaryViewMode.TemporaryViewProperties) _temporaryViewPropertiesId = ElementId.InvalidElementId;
        }

        public bool IsTemporaryViewPropertiesModeEnabled() => _temporaryViewPropertiesId != ElementId.InvalidElementId;

        public ElementId GetTemporaryViewPropertiesId() => _temporaryViewPropertiesId;
    }

    public class View3D : View
    {
        /// <summary>
        /// Stand-in constructor for tests.
        /// </summary>
        public View3D(Document document) : base(document, ViewType.ThreeD) { }
    }
}
