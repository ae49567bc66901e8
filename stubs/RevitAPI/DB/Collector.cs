// Stand-in for Autodesk Revit's API (filtered element collector and element filters): Revit is a CAD host and is not rebuilt; only the members the add-in calls.
using System.Collections;

namespace Autodesk.Revit.DB
{
    public abstract partial class ElementFilter
    {
        internal bool Inverted { get; set; }
        internal abstract bool Test(Element e);
        public bool PassesFilter(Element element) => Test(element) != Inverted;
    }

    public partial class ElementCategoryFilter : ElementFilter
    {
        private readonly ElementId category;
        public ElementCategoryFilter(BuiltInCategory category, bool inverted = false) : this(new ElementId(category), inverted) { }
        public ElementCategoryFilter(ElementId categoryId, bool inverted = false) { category = categoryId; Inverted = inverted; }
        internal override bool Test(Element e) => e.Category?.Id == category;
    }

    public partial class ElementClassFilter : ElementFilter
    {
        private readonly Type type;
        public ElementClassFilter(Type type, bool inverted = false) { this.type = type; Inverted = inverted; }
        internal override bool Test(Element e) => type.IsInstanceOfType(e);
    }

    public partial class ElementIsElementTypeFilter : ElementFilter
    {
        public ElementIsElementTypeFilter(bool inverted = false) { Inverted = inverted; }
        internal override bool Test(Element e) => e is ElementType;
    }

    internal partial class PredicateFilter : ElementFilter
    {
        private readonly Func<Element, bool> predicate;
        internal PredicateFilter(Func<Element, bool> predicate) { this.predicate = predicate; }
        internal override bool Test(Element e) => predicate(e);
    }

    public partial class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private readonly Document document;
        private IEnumerable<Element> source;
        private readonly List<ElementFilter> filters = new();

        public FilteredElementCollector(Document document)
        {
            this.document = document;
            source = document.Elements;
        }
        public FilteredElementCollector(Document document, ElementId viewId) : this(document)
        {
            // This stub keeps the elements owned by no view or by this view and ignores what the
            // view actually shows, whereas Revit's view collector returns the elements visible in
            // that view.
            source = source.Where(e => e.OwnerViewId == ElementId.InvalidElementId || e.OwnerViewId == viewId).Where(e => e is not ElementType && e.Category != null);
        }

        private FilteredElementCollector Add(ElementFilter f) { filters.Add(f); return this; }
        public FilteredElementCollector OfClass(Type type) => Add(new ElementClassFilter(type));
        public FilteredElementCollector OfCategory(BuiltInCategory category) => Add(new ElementCategoryFilter(category));
        public FilteredElementCollector WhereElementIsElementType() => Add(new ElementIsElementTypeFilter());
        public FilteredElementCollector WhereElementIsNotElementType() => Add(new ElementIsElementTypeFilter(true));
        public FilteredElementCollector WherePasses(ElementFilter filter) => Add(filter);
        public FilteredElementCollector UnionWith(FilteredElementCollector other)
        {
            var mine = this.ToList();
            source = mine.Union(other).ToList();
            filters.Clear();
            return this;
        }

        public IList<Element> ToElements() => this.ToList();
        public ICollection<ElementId> ToElementIds() => this.Select(e => e.Id).ToList();
        public Element FirstElement() => this.FirstOrDefault();
        // Like Revit's, the iterator stops with an error once an element is added or deleted while it runs.
        public IEnumerator<Element> GetEnumerator()
        {
            var version = document.ElementsVersion;
            // Iteration here needs no filter, unlike Revit, which throws when a collector with no
            // filter is iterated; this stub also yields elements sorted by id, an order Revit does
            // not promise.
            foreach (var e in source.Where(e => filters.All(f => f.PassesFilter(e))).OrderBy(e => e.Id).ToList())
            {
                if (document.ElementsVersion != version) throw new Exceptions.InvalidOperationException("The iterator cannot proceed due to changes made to the Element table in Revit's database.");
                yield return e;
            }
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }
}
