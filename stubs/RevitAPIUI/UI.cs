// Stand-in for Revit's API (RevitAPIUI.dll), written from the add-in's calls so that it builds and
// its tests run without Revit; not Autodesk's code. Revit's windows are not rebuilt: the stand-in
// keeps the ribbon, panes, selection and dialog texts in memory and shows nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

#pragma warning disable CS0067 // the host raises these events

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public enum ExternalEventRequest
    {
        Accepted = 0,
        Pending = 1,
        Denied = 2,
        TimedOut = 3
    }

    /// <summary>
    /// Revit runs a raised event's handler when it is next idle; the stand-in host never idles, so
    /// a raised event stays pending.
    /// </summary>
    public class ExternalEvent
    {
        private readonly IExternalEventHandler _handler;

        private ExternalEvent(IExternalEventHandler handler) { _handler = handler; }

        public bool IsPending { get; private set; }

        public static ExternalEvent Create(IExternalEventHandler handler) =>
            new ExternalEvent(handler ?? throw new ArgumentNullException(nameof(handler)));

        public ExternalEventRequest Raise()
        {
            if (IsPending) return ExternalEventRequest.Pending;
            IsPending = true;
            return ExternalEventRequest.Accepted;
        }
    }

    public class UIControlledApplication
    {
        private const string AddInsTabId = "Add-Ins";
        private readonly List<RibbonPanel> _panels = new List<RibbonPanel>();

        /// <summary>
        /// Stand-in constructor: what Revit hands an add-in at startup.
        /// </summary>
        public UIControlledApplication(AddInId activeAddInId, ControlledApplication controlledApplication)
        {
            ActiveAddInId = activeAddInId;
            ControlledApplication = controlledApplication;
        }

        public AddInId ActiveAddInId { get; }
        public ControlledApplication ControlledApplication { get; }

        public event EventHandler<DockableFrameVisibilityChangedEventArgs> DockableFrameVisibilityChanged;
        public event EventHandler<ViewActivatedEventArgs> ViewActivated;
        public event EventHandler<IdlingEventArgs> Idling;

        private static Autodesk.Windows.RibbonTab FindTab(string tabName) =>
            Autodesk.Windows.ComponentManager.Ribbon.Tabs.FirstOrDefault(t => t.Id == tabName);

        public void CreateRibbonTab(string tabName)
        {
            if (string.IsNullOrEmpty(tabName) || FindTab(tabName) != null) throw new ArgumentException("The tab name is empty or already used.", nameof(tabName));
            Autodesk.Windows.ComponentManager.Ribbon.Tabs.Add(new Autodesk.Windows.RibbonTab { Id = tabName, Title = tabName });
        }

        public RibbonPanel CreateRibbonPanel(string panelName)
        {
            if (FindTab(AddInsTabId) == null) CreateRibbonTab(AddInsTabId);
            return CreateRibbonPanel(AddInsTabId, panelName);
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            var tab = FindTab(tabName) ?? throw new ArgumentException("There is no such tab.", nameof(tabName));
            if (_panels.Any(t => t.TabName == tabName && t.Name == panelName)) throw new ArgumentException("The panel already exists.", nameof(panelName));
            var source = new Autodesk.Windows.RibbonPanelSource { Id = tabName + "_" + panelName, Title = panelName };
            tab.Panels.Add(new Autodesk.Windows.RibbonPanel { Source = source });
            var panel = new RibbonPanel(tabName, panelName, source);
            _panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels() => GetRibbonPanels(AddInsTabId);

        public List<RibbonPanel> GetRibbonPanels(string tabName) => _panels.Where(t => t.TabName == tabName).ToList();

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            var data = new DockablePaneProviderData();
            provider.SetupDockablePane(data);
            // The stub keeps only VisibleByDefault from the provider's data and drops the
            // FrameworkElement and InitialState. Revit uses those to fill the pane and to place
            // it.
            DockablePane.Register(id, title, data.VisibleByDefault);
        }
    }

    public class UIApplication
    {
        /// <summary>
        /// Builds the UI application over the host's application, as Revit's own constructor does.
        /// </summary>
        public UIApplication(Application application) { Application = application; }

        public Application Application { get; }

        /// <summary>
        /// The document whose view is active; a stand-in host has no window that would set it.
        /// </summary>
        public UIDocument ActiveUIDocument { get; set; }

        /// <summary>
        /// The stand-in host has no main window.
        /// </summary>
        public IntPtr MainWindowHandle => IntPtr.Zero;

        public DockablePane GetDockablePane(DockablePaneId id) => DockablePane.Find(id);

        /// <summary>
        /// Revit's commands are not rebuilt; the stand-in only checks what is posted.
        /// </summary>
        public void PostCommand(RevitCommandId commandId)
        {
            if (commandId == null) throw new ArgumentNullException(nameof(commandId));
        }
    }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document ?? throw new ArgumentNullException(nameof(document));
        }

        public Document Document { get; }

        public View ActiveView
        {
            get => Document.ActiveView;
            set => Document.ActiveView = value;
        }

        public Selection.Selection Selection { get; } = new Selection.Selection();

        /// <summary>
        /// The stand-in host draws nothing, so refreshing and zooming change no state.
        /// </summary>
        public void RefreshActiveView() { }

        /// <summary>
        /// This body is empty as well, whereas Revit redraws every open view.
        /// </summary>
        public void UpdateAllOpenViews() { }

        public void ShowElements(ICollection<ElementId> elementIds)
        {
            // Only the argument check is kept. Revit also zooms to fit the given elements, opening
            // another view if needed.
            if (elementIds == null || elementIds.Count == 0) throw new ArgumentException("No elements to show.", nameof(elementIds));
        }

        /// <summary>
        /// The stand-in host opens no view windows.
        /// </summary>
        public IList<UIView> GetOpenUIViews() => new List<UIView>();
    }

    public class UIView
    {
        private readonly Rectangle _rectangle;

        internal UIView(ElementId viewId, Rectangle rectangle) { ViewId = viewId; _rectangle = rectangle; }

        public ElementId ViewId { get; }

        public Rectangle GetWindowRectangle() => _rectangle;
    }

    public enum PostableCommand
    {
        ColorSchemes = 33106
    }

    public class RevitCommandId
    {
        private RevitCommandId(string name) { Name = name; }

        public string Name { get; }

        public static RevitCommandId LookupPostableCommandId(PostableCommand postableCommand) => new RevitCommandId("ID_" + postableCommand);
    }

    public class RibbonPanel
    {
        private readonly Autodesk.Windows.RibbonPanelSource _source;
        private readonly List<RibbonItem> _items = new List<RibbonItem>();

        internal RibbonPanel(string tabName, string name, Autodesk.Windows.RibbonPanelSource source)
        {
            TabName = tabName;
            Name = name;
            _source = source;
        }

        internal string TabName { get; }
        public string Name { get; }

        public string Title
        {
            get => _source.Title;
            set => _source.Title = value;
        }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (_items.Any(t => t.Name == itemData.Name)) throw new ArgumentException("An item with this name already exists.", nameof(itemData));
            // Only the name and text reach the button. The images, tooltip, assembly and class
            // name in itemData are dropped, whereas Revit builds the button from them and runs
            // that class when it is clicked.
            var item = new PushButton(itemData.Name, itemData.Text);
            _items.Add(item);
            return item;
        }

        /// <summary>
        /// The body is empty, so no separator is added, unlike Revit, which adds a separator line
        /// to the panel.
        /// </summary>
        public void AddSeparator() { }
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name) { Name = name; }
        public string Name { get; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
        public ImageSource ToolTipImage { get; set; }
    }

    public abstract class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text) : base(name) { Text = text; }
        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
    }

    public class RibbonItem
    {
        private ContextualHelp _contextualHelp;

        internal RibbonItem(string name, string itemText) { Name = name; ItemText = itemText; }

        public string Name { get; }
        public string ItemText { get; set; }

        public void SetContextualHelp(ContextualHelp contextualHelp) => _contextualHelp = contextualHelp;
        public ContextualHelp GetContextualHelp() => _contextualHelp;
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(string name, string itemText) : base(name, itemText) { }
    }

    public enum ContextualHelpType
    {
        None = 0,
        Url = 1,
        ContextId = 2,
        ChmFile = 3
    }

    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType helpType, string helpPath) { HelpType = helpType; HelpPath = helpPath; }
        public ContextualHelpType HelpType { get; }
        public string HelpPath { get; }
    }

    public enum TaskDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Retry = 4,
        Yes = 6,
        No = 7,
        Close = 8,
        CommandLink1 = 1001,
        CommandLink2 = 1002,
        CommandLink3 = 1003,
        CommandLink4 = 1004
    }

    [Flags]
    public enum TaskDialogCommonButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        Retry = 16,
        Close = 32
    }

    public enum TaskDialogIcon
    {
        TaskDialogIconNone = 0,
        TaskDialogIconWarning = 1,
        TaskDialogIconError = 2,
        TaskDialogIconInformation = 3,
        TaskDialogIconShield = 4
    }

    public enum TaskDialogCommandLinkId
    {
        CommandLink1 = 1001,
        CommandLink2 = 1002,
        CommandLink3 = 1003,
        CommandLink4 = 1004
    }

    /// <summary>
    /// The stand-in shows no window and nobody answers: a shown dialog closes unanswered.
    /// </summary>
    public class TaskDialog
    {
        private readonly Dictionary<TaskDialogCommandLinkId, string> _commandLinks = new Dictionary<TaskDialogCommandLinkId, string>();

        public TaskDialog(string title) { Title = title; }

        public string Id { get; set; }
        public string Title { get; set; }
        public bool TitleAutoPrefix { get; set; } = true;
        public bool AllowCancellation { get; set; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public string ExpandedContent { get; set; }
        public string FooterText { get; set; }
        public string VerificationText { get; set; }
        public TaskDialogIcon MainIcon { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public TaskDialogResult DefaultButton { get; set; }

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent) => _commandLinks[id] = mainContent;

        public TaskDialogResult Show() => TaskDialogResult.Cancel;

        public bool WasVerificationChecked() => false;
    }

    public class DockablePaneId
    {
        public DockablePaneId(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
    }

    public class DockablePane
    {
        private static readonly Dictionary<Guid, DockablePane> Panes = new Dictionary<Guid, DockablePane>();
        private bool _isShown;

        private DockablePane(DockablePaneId id, string title, bool isShown) { Id = id; Title = title; _isShown = isShown; }

        public DockablePaneId Id { get; }
        public string Title { get; }

        internal static void Register(DockablePaneId id, string title, bool isShown)
        {
            if (Panes.ContainsKey(id.Guid)) throw new ArgumentException("The pane is already registered.", nameof(id));
            Panes[id.Guid] = new DockablePane(id, title, isShown);
        }

        internal static DockablePane Find(DockablePaneId id) => id != null && Panes.TryGetValue(id.Guid, out var pane) ? pane : null;

        public bool IsShown() => _isShown;
        public void Show() => _isShown = true;
        public void Hide() => _isShown = false;
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public enum DockPosition
    {
        Top = 56,
        Left = 57,
        Right = 58,
        Bottom = 59,
        Tabbed = 60,
        Floating = 61
    }

    public class DockablePaneState
    {
        private Rectangle _floatingRectangle;
        public DockPosition DockPosition { get; set; } = DockPosition.Tabbed;
        public void SetFloatingRectangle(Rectangle rectangle) => _floatingRectangle = rectangle;
        public Rectangle GetFloatingRectangle() => _floatingRectangle;
    }

    public enum EditorInteractionType
    {
        Dismiss = 0,
        KeepAlive = 1
    }

    public class EditorInteraction
    {
        public EditorInteractionType InteractionType { get; set; }
    }

    public class DockablePaneProviderData
    {
        public System.Windows.FrameworkElement FrameworkElement { get; set; }
        public bool VisibleByDefault { get; set; }
        public DockablePaneState InitialState { get; set; } = new DockablePaneState();
        public EditorInteraction EditorInteraction { get; set; } = new EditorInteraction();
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private List<ElementId> _elementIds = new List<ElementId>();

        public ICollection<ElementId> GetElementIds() => _elementIds.ToList();

        public void SetElementIds(ICollection<ElementId> elementIds) => _elementIds = elementIds.ToList();
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class DockableFrameVisibilityChangedEventArgs : EventArgs
    {
        public DockableFrameVisibilityChangedEventArgs(DockablePaneId paneId, bool dockableFrameShown)
        {
            PaneId = paneId;
            DockableFrameShown = dockableFrameShown;
        }

        public DockablePaneId PaneId { get; }
        public bool DockableFrameShown { get; }
    }

    public class ViewActivatedEventArgs : EventArgs
    {
        public ViewActivatedEventArgs(Document document, View currentActiveView, View previousActiveView)
        {
            Document = document;
            CurrentActiveView = currentActiveView;
            PreviousActiveView = previousActiveView;
        }

        public Document Document { get; }
        public View CurrentActiveView { get; }
        public View PreviousActiveView { get; }
    }

    public class IdlingEventArgs : EventArgs { }
}
