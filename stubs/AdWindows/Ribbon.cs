// Stand-in for Revit's AdWindows.dll (Autodesk.Windows), written from the add-in's calls so that
// it builds and its tests run without Revit; not Autodesk's code. The ribbon is a plain model of
// tabs and panels; nothing is shown.
using System.Collections.ObjectModel;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        public static RibbonControl Ribbon { get; } = new RibbonControl();
    }

    public class RibbonControl
    {
        public ObservableCollection<RibbonTab> Tabs { get; } = new ObservableCollection<RibbonTab>();
    }

    public class RibbonTab
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public ObservableCollection<RibbonPanel> Panels { get; } = new ObservableCollection<RibbonPanel>();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Id { get; set; }
        public string Title { get; set; }
    }
}
