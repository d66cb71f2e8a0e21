// Stand-in for Revit's API (RevitAPI.dll), written from the add-in's calls so that it builds and
// its tests run without Revit; not Autodesk's code. The collector filters the document's elements
// in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document _document;
        private readonly List<Func<Element, bool>> _filters = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document)
        {
            _document = document ?? throw new ArgumentNullException(nameof(document));
        }

        /// <summary>
        /// Only the elements shown in the view: not hidden themselves nor by their category.
        /// </summary>
        public FilteredElementCollector(Document document, ElementId viewId) : this(document)
        {
            var view = document.GetElement(viewId) as View ?? throw new ArgumentException("Not a view.", nameof(viewId));
            _filters.Add(t => !(t is View) && !t.IsHidden(view) && (t.Category == null || !view.GetCategoryHidden(t.Category.Id)));
        }

        private FilteredElementCollector Where(Func<Element, bool> filter)
        {
            _filters.Add(filter);
            return this;
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category) => Where(t => t.Category?.BuiltInCategory == category);
        public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);
        public FilteredElementCollector WhereElementIsNotElementType() => Where(t => !(t is ElementType));
        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.PassesFilter);

        public IList<Element> ToElements() => this.ToList();
        public ICollection<ElementId> ToElementIds() => this.Select(t => t.Id).ToList();
        public Element FirstElement() => this.FirstOrDefault();

        public IEnumerator<Element> GetEnumerator() =>
            _document.Elements.Where(t => _filters.All(f => f(t))).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class ElementFilter
    {
        public abstract bool PassesFilter(Element element);
    }

    public class ElementLevelFilter : ElementFilter
    {
        private readonly ElementId _levelId;
        public ElementLevelFilter(ElementId levelId) { _levelId = levelId; }
        public override bool PassesFilter(Element element) => element.LevelId == _levelId;
    }

    public class BoundingBoxIsInsideFilter : ElementFilter
    {
        private readonly Outline _outline;
        public BoundingBoxIsInsideFilter(Outline outline) { _outline = outline; }

        public override bool PassesFilter(Element element) =>
            element.get_BoundingBox(null) is { } box && _outline.Contains(box.Min, 0) && _outline.Contains(box.Max, 0);
    }

    public class BoundingBoxIntersectsFilter : ElementFilter
    {
        private readonly Outline _outline;
        public BoundingBoxIntersectsFilter(Outline outline) { _outline = outline; }

        public override bool PassesFilter(Element element) =>
            element.get_BoundingBox(null) is { } box && _outline.Intersects(new Outline(box.Min, box.Max), 0);
    }

    public class LogicalOrFilter : ElementFilter
    {
        private readonly ElementFilter _filter1, _filter2;
        public LogicalOrFilter(ElementFilter filter1, ElementFilter filter2) { _filter1 = filter1; _filter2 = filter2; }
        public override bool PassesFilter(Element element) => _filter1.PassesFilter(element) || _filter2.PassesFilter(element);
    }

    public class LogicalAndFilter : ElementFilter
    {
        private readonly ElementFilter _filter1, _filter2;
        public LogicalAndFilter(ElementFilter filter1, ElementFilter filter2) { _filter1 = filter1; _filter2 = filter2; }
        public override bool PassesFilter(Element element) => _filter1.PassesFilter(element) && _filter2.PassesFilter(element);
    }

    public class ElementIdSetFilter : ElementFilter
    {
        private readonly HashSet<ElementId> _ids;

        public ElementIdSetFilter(ICollection<ElementId> ids)
        {
            if (ids == null || ids.Count == 0) throw new ArgumentException("The id set is empty.", nameof(ids));
            _ids = new HashSet<ElementId>(ids);
        }

        public override bool PassesFilter(Element element) => _ids.Contains(element.Id);
    }

    public class ElementMulticategoryFilter : ElementFilter
    {
        private readonly HashSet<BuiltInCategory> _categories;
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) { _categories = new HashSet<BuiltInCategory>(categories); }
        public override bool PassesFilter(Element element) => element.Category != null && _categories.Contains(element.Category.BuiltInCategory);
    }
}
