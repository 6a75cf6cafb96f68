// Stand-in for AdWindows (README), the ribbon control under Revit's ribbon: the tabs and panels
// that UIControlledApplication creates, in display order. Written from the suite's callers.
using System.Collections.ObjectModel;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        /// <summary>One ribbon per running application; UIControlledApplication makes it.</summary>
        public static RibbonControl Ribbon { get; internal set; } = new RibbonControl();
    }

    public class RibbonControl
    {
        public RibbonTabCollection Tabs { get; } = new RibbonTabCollection();
    }

    public class RibbonTabCollection : ObservableCollection<RibbonTab> { }

    public class RibbonTab
    {
        public string Name { get; set; }
        public RibbonPanelCollection Panels { get; } = new RibbonPanelCollection();
    }

    public class RibbonPanelCollection : ObservableCollection<RibbonPanel> { }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Title { get; set; }
    }
}
