// Stand-in for the Revit host API (README): element collectors and the filters they apply to a
// document's elements. Written from the suite's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class FilteredElementCollector : IEnumerable<Element>
    {
        IEnumerable<Element> elements;

        /// <summary>
        /// Elements can be listed or counted with no filter applied, unlike Revit, whose collector
        /// throws when it is iterated or converted before any filter is set.
        /// </summary>
        public FilteredElementCollector(Document document) { elements = document.elements.ToList(); }

        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));
        public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));
        public FilteredElementCollector WhereElementIsElementType() => Where(e => e is ElementType);
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));
        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.PassesElement);
        public IList<Element> ToElements() => elements.ToList();
        public ICollection<ElementId> ToElementIds() => elements.Select(e => e.Id).ToList();
        public IEnumerator<Element> GetEnumerator() => elements.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        FilteredElementCollector Where(Func<Element, bool> passes)
        {
            elements = elements.Where(passes);
            return this;
        }
    }

    public abstract class ElementFilter
    {
        public abstract bool PassesElement(Element element);
    }

    public class ElementClassFilter : ElementFilter
    {
        readonly Type type;
        readonly bool inverted;

        public ElementClassFilter(Type type, bool inverted = false)
        {
            this.type = type;
            this.inverted = inverted;
        }

        public override bool PassesElement(Element element) => type.IsInstanceOfType(element) != inverted;
    }

    public class ElementCategoryFilter : ElementFilter
    {
        readonly ElementId categoryId;
        readonly bool inverted;

        public ElementCategoryFilter(BuiltInCategory category, bool inverted = false) : this(new ElementId((long)category)) { this.inverted = inverted; }
        public ElementCategoryFilter(ElementId categoryId) { this.categoryId = categoryId; }
        public override bool PassesElement(Element element) => (element.Category?.Id == categoryId) != inverted;
    }
}
