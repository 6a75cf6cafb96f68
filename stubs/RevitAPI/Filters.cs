// Stand-in for the Revit host API (README): views, design options and phases, and the collectors and
// filters that use them. In the document file: {"$type": "View3D", "Id": 9, "Name": "{3D}",
// "HiddenCategories": ["Rooms"]}; {"$type": "DesignOption", "Id": 5, "IsPrimary": true} and an
// element's "DesignOption": 5 (the document's "ActiveDesignOption" names the active one);
// {"$type": "Phase", "Id": 6} in time order, an element's "PhaseCreated"/"PhaseDemolished" ids,
// {"$type": "PhaseFilter", "Name": "Show New", "Shown": ["New"]}. Written from the suite's callers.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        [JsonProperty("ActiveDesignOption")] internal long activeDesignOption = -1;
    }

    public partial class FilteredElementCollector
    {
        /// <summary>The elements that the view shows: model elements of the categories it does not hide (of those isolated, if any).</summary>
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            var view = (View)document.GetElement(viewId);
            elements = document.elements.Where(e => !(e is ElementType) && e.Category != null && !view.HiddenCategories.Contains(e.Category.Name) && (view.Isolated?.Contains(e.Id) ?? true)).ToList();
        }

        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
        {
            elements = document.elements.Where(e => elementIds.Contains(e.Id)).ToList();
        }
    }

    public partial class Element
    {
        [JsonProperty("DesignOption")] long? designOption;
        [JsonProperty("PhaseCreated")] long? phaseCreated;
        [JsonProperty("PhaseDemolished")] long? phaseDemolished;

        public DesignOption DesignOption => designOption == null ? null : (DesignOption)Document.GetElement(new ElementId(designOption.Value));

        /// <summary>Where the element stands in that phase; None for an element without phases.</summary>
        public ElementOnPhaseStatus GetPhaseStatus(ElementId phaseId)
        {
            if (phaseCreated == null) return ElementOnPhaseStatus.None;
            List<long> phases = Document.elements.OfType<Phase>().Select(p => p.Id.Value).ToList();
            int at = phases.IndexOf(phaseId.Value), created = phases.IndexOf(phaseCreated.Value);
            int demolished = phaseDemolished == null ? int.MaxValue : phases.IndexOf(phaseDemolished.Value);
            if (created > at) return ElementOnPhaseStatus.Future;
            if (demolished < at) return ElementOnPhaseStatus.Past;
            if (demolished == at) return created == at ? ElementOnPhaseStatus.Temporary : ElementOnPhaseStatus.Demolished;
            return created == at ? ElementOnPhaseStatus.New : ElementOnPhaseStatus.Existing;
        }
    }

    public class View : Element
    {
        [JsonProperty("HiddenCategories")] internal List<string> HiddenCategories { get; private set; } = new List<string>();
        /// <summary>The elements the view shows alone for now (not saved); null when it shows all.</summary>
        internal List<ElementId> Isolated { get; private set; }

        public void IsolateElementsTemporary(ICollection<ElementId> elementIds) { Isolated = elementIds.ToList(); }
    }

    public class View3D : View { }

    public class DesignOption : Element
    {
        [JsonProperty] public bool IsPrimary { get; private set; }

        public static ElementId GetActiveDesignOptionId(Document document) => new ElementId(document.activeDesignOption);
    }

    public class Phase : Element { }

    public enum ElementOnPhaseStatus { None, Past, Existing, Demolished, New, Temporary, Future }
    public enum PhaseStatusPresentation { NotShown, ShowByCategory }

    public class PhaseFilter : Element
    {
        [JsonProperty("Shown")] readonly List<ElementOnPhaseStatus> shown = new List<ElementOnPhaseStatus>();

        public PhaseStatusPresentation GetPhaseStatusPresentation(ElementOnPhaseStatus status) =>
            shown.Contains(status) ? PhaseStatusPresentation.ShowByCategory : PhaseStatusPresentation.NotShown;
    }

    public class LogicalOrFilter : ElementFilter
    {
        readonly IList<ElementFilter> filters;

        public LogicalOrFilter(IList<ElementFilter> filters) { this.filters = filters; }
        public LogicalOrFilter(ElementFilter filter1, ElementFilter filter2) : this(new List<ElementFilter> { filter1, filter2 }) { }
        public override bool PassesElement(Element element) => filters.Any(f => f.PassesElement(element));
    }

    /// <summary>Elements of the main model and of primary design options.</summary>
    public class PrimaryDesignOptionMemberFilter : ElementFilter
    {
        public override bool PassesElement(Element element) => element.DesignOption == null || element.DesignOption.IsPrimary;
    }

    public class ElementDesignOptionFilter : ElementFilter
    {
        readonly ElementId designOptionId;

        public ElementDesignOptionFilter(ElementId designOptionId) { this.designOptionId = designOptionId; }
        public override bool PassesElement(Element element) => element.DesignOption?.Id == designOptionId;
    }

    public class ElementPhaseStatusFilter : ElementFilter
    {
        readonly ElementId phaseId;
        readonly ICollection<ElementOnPhaseStatus> statuses;

        public ElementPhaseStatusFilter(ElementId phaseId, ICollection<ElementOnPhaseStatus> statuses)
        {
            this.phaseId = phaseId;
            this.statuses = statuses;
        }

        public override bool PassesElement(Element element) => statuses.Contains(element.GetPhaseStatus(phaseId));
    }
}
