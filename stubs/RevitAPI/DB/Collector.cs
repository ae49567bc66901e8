// Stand-in for Autodesk Revit's API (filtered element collector and element filters): Revit is a CAD host and is not rebuilt; only the members the add-in calls.
using System.Collections;

namespace Autodesk.Revit.DB
{
    public abstract class ElementFilter
    {
        public bool Inverted { get; protected set; }
        internal abstract bool Test(Element e);
        public bool PassesFilter(Element element) => Test(element) != Inverted;
        public bool PassesFilter(Document document, ElementId id) => PassesFilter(document.GetElement(id));
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly ElementId category;
        public ElementCategoryFilter(BuiltInCategory category, bool inverted = false) : this(new ElementId(category), inverted) { }
        public ElementCategoryFilter(ElementId categoryId, bool inverted = false) { category = categoryId; Inverted = inverted; }
        internal override bool Test(Element e) => e.Category?.Id == category;
    }

    public class ElementMulticategoryFilter : ElementFilter
    {
        private readonly HashSet<ElementId> categories;
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories, bool inverted = false) { this.categories = categories.Select(c => new ElementId(c)).ToHashSet(); Inverted = inverted; }
        public ElementMulticategoryFilter(ICollection<ElementId> categoryIds, bool inverted = false) { categories = categoryIds.ToHashSet(); Inverted = inverted; }
        internal override bool Test(Element e) => e.Category != null && categories.Contains(e.Category.Id);
    }

    public class ElementClassFilter : ElementFilter
    {
        private readonly Type type;
        public ElementClassFilter(Type type, bool inverted = false) { this.type = type; Inverted = inverted; }
        internal override bool Test(Element e) => type.IsInstanceOfType(e);
    }

    public class ElementIsElementTypeFilter : ElementFilter
    {
        public ElementIsElementTypeFilter(bool inverted = false) { Inverted = inverted; }
        internal override bool Test(Element e) => e is ElementType;
    }

    public class ElementIdSetFilter : ElementFilter
    {
        private readonly HashSet<ElementId> ids;
        public ElementIdSetFilter(ICollection<ElementId> ids) { this.ids = ids.ToHashSet(); }
        internal override bool Test(Element e) => ids.Contains(e.Id);
    }

    public class ExclusionFilter : ElementFilter
    {
        private readonly HashSet<ElementId> ids;
        public ExclusionFilter(ICollection<ElementId> ids) { this.ids = ids.ToHashSet(); }
        internal override bool Test(Element e) => !ids.Contains(e.Id);
    }

    public class FamilySymbolFilter : ElementFilter
    {
        private readonly ElementId family;
        public FamilySymbolFilter(ElementId familyId) { family = familyId; }
        internal override bool Test(Element e) => e is FamilySymbol s && s.Family.Id == family;
    }

    public class FamilyInstanceFilter : ElementFilter
    {
        private readonly ElementId symbol;
        public FamilyInstanceFilter(Document document, ElementId familySymbolId) { symbol = familySymbolId; }
        internal override bool Test(Element e) => e is FamilyInstance f && f.GetTypeId() == symbol;
    }

    public class LogicalOrFilter : ElementFilter
    {
        private readonly IList<ElementFilter> filters;
        public LogicalOrFilter(ElementFilter a, ElementFilter b) : this(new List<ElementFilter> { a, b }) { }
        public LogicalOrFilter(IList<ElementFilter> filters) { this.filters = filters; }
        internal override bool Test(Element e) => filters.Any(f => f.PassesFilter(e));
    }

    public class LogicalAndFilter : ElementFilter
    {
        private readonly IList<ElementFilter> filters;
        public LogicalAndFilter(ElementFilter a, ElementFilter b) : this(new List<ElementFilter> { a, b }) { }
        public LogicalAndFilter(IList<ElementFilter> filters) { this.filters = filters; }
        internal override bool Test(Element e) => filters.All(f => f.PassesFilter(e));
    }

    internal class PredicateFilter : ElementFilter
    {
        private readonly Func<Element, bool> predicate;
        internal PredicateFilter(Func<Element, bool> predicate) { this.predicate = predicate; }
        internal override bool Test(Element e) => predicate(e);
    }

    public class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private readonly Document document;
        private IEnumerable<Element> source;
        private readonly List<ElementFilter> filters = new();

        public FilteredElementCollector(Document document)
        {
            this.document = document;
            source = document.Elements;
        }
        /// <summary>Elements visible in the view: the stand-in has no graphics, so every model element and the view's own elements.</summary>
        public FilteredElementCollector(Document document, ElementId viewId) : this(document)
        {
            source = source.Where(e => e.OwnerViewId == ElementId.InvalidElementId || e.OwnerViewId == viewId).Where(e => e is not ElementType && e.Category != null);
        }
        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds) : this(document)
        {
            source = elementIds.Select(document.GetElement).Where(e => e != null).ToList();
        }

        private FilteredElementCollector Add(ElementFilter f) { filters.Add(f); return this; }
        public FilteredElementCollector OfClass(Type type) => Add(new ElementClassFilter(type));
        public FilteredElementCollector OfCategory(BuiltInCategory category) => Add(new ElementCategoryFilter(category));
        public FilteredElementCollector OfCategoryId(ElementId categoryId) => Add(new ElementCategoryFilter(categoryId));
        public FilteredElementCollector WhereElementIsElementType() => Add(new ElementIsElementTypeFilter());
        public FilteredElementCollector WhereElementIsNotElementType() => Add(new ElementIsElementTypeFilter(true));
        public FilteredElementCollector WhereElementIsViewIndependent() => Add(new PredicateFilter(e => e.OwnerViewId == ElementId.InvalidElementId));
        public FilteredElementCollector OwnedByView(ElementId viewId) => Add(new PredicateFilter(e => e.OwnerViewId == viewId));
        public FilteredElementCollector WherePasses(ElementFilter filter) => Add(filter);
        public FilteredElementCollector Excluding(ICollection<ElementId> ids) => Add(new ExclusionFilter(ids));
        public FilteredElementCollector UnionWith(FilteredElementCollector other)
        {
            var mine = this.ToList();
            source = mine.Union(other).ToList();
            filters.Clear();
            return this;
        }
        public FilteredElementCollector IntersectWith(FilteredElementCollector other)
        {
            var theirs = other.ToHashSet();
            return Add(new PredicateFilter(theirs.Contains));
        }

        public IList<Element> ToElements() => this.ToList();
        public ICollection<ElementId> ToElementIds() => this.Select(e => e.Id).ToList();
        public Element FirstElement() => this.FirstOrDefault();
        public ElementId FirstElementId() => FirstElement()?.Id ?? ElementId.InvalidElementId;
        public int GetElementCount() => this.Count();
        public IEnumerator<Element> GetEnumerator() => source.Where(e => filters.All(f => f.PassesFilter(e))).OrderBy(e => e.Id).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }
}
