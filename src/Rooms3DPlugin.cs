/*
 * Acts as the Revit add-in entry point. OnStartup registers three updaters, the palettes, the
 * ribbon panel, the external event handlers and a DirectContext3D instance, then subscribes to
 * document, view, dockable frame and idling events. OnShutdown removes the same subscriptions,
 * shuts those parts down and saves user settings. Between the two, the event handlers keep the
 * static UiApp, UiDoc, App, Doc and LastActiveView current, and reload the browser view model when
 * the active document changes while its palette is shown. GetIsAuthenticated gates features behind
 * a Revit login and an entitlement check, and FamilyFolder is a bindable, copyable folder entry.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using WelvaTra.Shared;
using WelvaTra.Shared.Revit;

namespace WelvaTra.Revit.Rooms3D
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Rooms3DPlugin : IExternalApplication
    {
        /// <summary>
        /// Set from the first non-null login id seen in OnViewActivated and passed to the
        /// entitlement check in GetIsAuthenticated.
        /// </summary>
        internal static string UserId { get; private set; } = null;

        internal static UIControlledApplication UiControlledApp { get; private set; } = null;

        internal static AddInId AddInId { get; private set; } = null;

        /// <summary>
        /// UiApp, UiDoc, App and LastActiveView are assigned only in OnViewActivated, so they stay
        /// null until Revit activates a first view; Doc is also refreshed by several document
        /// events.
        /// </summary>
        internal static UIApplication UiApp { get; private set; } = null;

        internal static UIDocument UiDoc { get; private set; } = null;

        internal static Autodesk.Revit.ApplicationServices.Application App { get; private set; } = null;

        internal static Document Doc { get; private set; } = null;

        internal static View LastActiveView { get; private set; } = null;

        internal static Rooms3DBrowserViewModel BrowserViewModel { get; } = new Rooms3DBrowserViewModel();

        /// <summary>
        /// When true, GetIsAuthenticated returns true without checking the login or the
        /// entitlement.
        /// </summary>
        internal static bool IsAuthenticationSuspended { get; set; } = false;

        /// <summary>
        /// Every assignment, even of an unchanged value, stores the flag and calls
        /// Rooms3DUpdaterEnablerEventHandler.InvokeCommand; opening a document sets it false, then
        /// true.
        /// </summary>
        internal static bool IsUpdaterEnabled
        {
            get => _isUpdaterEnabled;
            set { _isUpdaterEnabled = value; Rooms3DUpdaterEnablerEventHandler.InvokeCommand(); }
        }
        /// <summary>
        /// Cached result of a passed entitlement check; the shown code only ever sets it to true,
        /// so once set it stays true for the session.
        /// </summary>
        private static bool _isAuthenticated = false;
        /// <summary>
        /// Palette visibility captured at DocumentClosing, so the next created or opened document
        /// can show the browser palette again.
        /// </summary>
        private static bool _isBrowserVisible = false;
        private static bool _isUpdaterEnabled = false;

        public Result OnStartup(UIControlledApplication application)
        {
            UiControlledApp = application;
            // Stored before the updater registrations below, which take this id.
            AddInId = application.ActiveAddInId;

            // register this app as updater
            Rooms3DUpdater.Register(AddInId);
            Rooms3DLinkUpdater.Register(AddInId);
            Rooms3DSchemeUpdater.Register(AddInId);

            // register palettes, ribbon panel and event handlers
            PaletteManager.RegisterPalettes(application);
            RibbonManager.CreateRibbonPanel(application);
            HighlightElementsEventHandler.Create();
            SetViewTransparencyEventHandler.Create();
            OpenEditColorSchemeDialogEventHandler.Create();
            Rooms3DUpdaterEnablerEventHandler.Create();
            ZoomElementsEventHandler.Create();
            SelectElementsEventHandler.Create();
            SaveColorSchemeSettingsEventHandler.Create();
            GenerateMassesEventHandler.Create();
            SelectMassesEventHandler.Create();
            RemoveMassesEventHandler.Create();

            // The new instance is not kept here; OnShutdown reaches it through
            // DirectContext3D.Instance.
            _ = new DirectContext3D(application);

            // Each handler subscribed here is removed again in OnShutdown, so adding a
            // subscription means adding its matching unsubscribe.
            application.DockableFrameVisibilityChanged += OnDockableFrameVisibilityChanged;
            application.ControlledApplication.DocumentCreated += OnDocumentCreated;
            application.ControlledApplication.DocumentOpening += OnDocumentOpening;
            application.ControlledApplication.DocumentOpened += OnDocumentOpened;
            application.ControlledApplication.DocumentChanged += OnDocumentChanged;
            application.ControlledApplication.DocumentClosing += OnDocumentClosing;
            application.ControlledApplication.DocumentClosed += OnDocumentClosed;
            application.ControlledApplication.DocumentSaved += OnDocumentSaved;
            application.ControlledApplication.FamilyLoadedIntoDocument += OnFamilyLoadedIntoDocument;
            application.ViewActivated += OnViewActivated;
            application.Idling += OnIdling;

            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            application.DockableFrameVisibilityChanged -= OnDockableFrameVisibilityChanged;
            application.ControlledApplication.DocumentCreated -= OnDocumentCreated;
            application.ControlledApplication.DocumentOpening -= OnDocumentOpening;
            application.ControlledApplication.DocumentOpened -= OnDocumentOpened;
            application.ControlledApplication.DocumentChanged -= OnDocumentChanged;
            application.ControlledApplication.DocumentClosing -= OnDocumentClosing;
            application.ControlledApplication.DocumentClosed -= OnDocumentClosed;
            application.ControlledApplication.DocumentSaved -= OnDocumentSaved;
            application.ControlledApplication.FamilyLoadedIntoDocument -= OnFamilyLoadedIntoDocument;
            application.ViewActivated -= OnViewActivated;
            application.Idling -= OnIdling;

            // Null-conditional, so shutdown carries on when no DirectContext3D instance is
            // available.
            DirectContext3D.Instance?.OnShutdown(application);

            Rooms3DUpdater.UnRegister();
            Rooms3DLinkUpdater.UnRegister();
            Rooms3DSchemeUpdater.UnRegister();

            // Persists user settings changed during the session, such as the transparency levels
            // and the ribbon tab.
            Properties.Settings.Default.Save();

            return Result.Succeeded;
        }

        private static void OnDockableFrameVisibilityChanged(object? sender, DockableFrameVisibilityChangedEventArgs e)
        {
            // Ignores other dockable panes, and does nothing until the browser view model reports
            // it is initialized.
            if (e.PaneId != PaletteManager.BrowserPalettePaneId) return;
            if (!BrowserViewModel.IsInitialized) return;

            if (e.DockableFrameShown)
            {
                BrowserViewModel.LoadData();
            }
            else
            {
                // Hiding the palette drops the room and space lists and removes highlights, so a
                // hidden browser holds no item data; showing it again reloads from the current
                // document.
                BrowserViewModel.RoomItems = null;
                BrowserViewModel.SpaceItems = null;
                DirectContext3D.RemoveHighlights();
            }
        }

        private void OnDocumentCreated(object? sender, DocumentCreatedEventArgs e)
        {
            // Reopens the browser palette only if it was visible when the last document closed and
            // is hidden now; UiApp is whatever the last view activation stored.
            if (_isBrowserVisible && !PaletteManager.IsBrowserPaletteVisible)
            {
                PaletteManager.ShowBrowserPalette(UiApp);
            }

            UpdateViewModelItems();
        }

        private static void OnDocumentOpening(object? sender, DocumentOpeningEventArgs e)
        {
            // The updater is switched off while the document opens and back on in
            // OnDocumentOpened.
            IsUpdaterEnabled = false;
        }

        private static void OnDocumentOpened(object? sender, DocumentOpenedEventArgs e)
        {
            IsUpdaterEnabled = true;

            if (_isBrowserVisible && !PaletteManager.IsBrowserPaletteVisible)
            {
                PaletteManager.ShowBrowserPalette(UiApp);
            }

            UpdateViewModelItems();
        }

        private static void OnDocumentChanged(object? sender, DocumentChangedEventArgs e)
        {
            // Doc follows the document of every change. The browser reload below runs only for
            // rolled-back transactions or transaction groups, and only when auto update is on, the
            // palette is shown and at least one element was added, modified or deleted.
            Doc = e.GetDocument();
            if (e.Operation is UndoOperation.TransactionGroupRolledBack or UndoOperation.TransactionRolledBack)
            {
                if (BrowserViewModel.SettingsAutoUpdate && PaletteManager.IsBrowserPaletteVisible)
                {
                    // update only when model has been changed
                    if (e.GetAddedElementIds().Count > 0 || e.GetModifiedElementIds().Count > 0 || e.GetDeletedElementIds().Count > 0)
                    {
                        BrowserViewModel.LoadData();
                    }
                }
            }
        }

        private void OnDocumentClosing(object? sender, DocumentClosingEventArgs e)
        {
            // Captured here because OnDocumentCreated and OnDocumentOpened read it to decide
            // whether to show the palette again.
            _isBrowserVisible = PaletteManager.IsBrowserPaletteVisible;
        }

        private static void OnDocumentClosed(object? sender, DocumentClosedEventArgs e)
        {
            // After a close, the active document, if any, becomes Doc; with no active UI document
            // left, Doc becomes null.
            Doc = UiApp?.ActiveUIDocument?.Document;
            UpdateViewModelItems();
        }

        private static void OnDocumentSaved(object? sender, DocumentSavedEventArgs e)
        {
            Doc = e.Document;
        }

        private static void OnFamilyLoadedIntoDocument(object? sender, FamilyLoadedIntoDocumentEventArgs e)
        {
            // Takes the active UI document's document, not the one the family was loaded into.
            Doc = UiApp?.ActiveUIDocument?.Document;
        }

        private static void OnViewActivated(object? sender, ViewActivatedEventArgs e)
        {
            // Computed before Doc is overwritten below. Computed after, it would always compare
            // the same document, and a document switch would never reload the browser.
            var isDifferentDocument = !Equals(Doc, e.Document);

            UiApp = sender as UIApplication;
            UiDoc = UiApp?.ActiveUIDocument;
            App = e.Document?.Application;
            Doc = e.Document;
            LastActiveView = e.CurrentActiveView;
            // Keeps the first non-null login id; later activations do not replace it.
            UserId ??= App?.LoginUserId;

            if (isDifferentDocument)
            {
                UpdateViewModelItems();
            }
        }

        private static void OnIdling(object? sender, IdlingEventArgs e)
        {
        }

        private static void UpdateViewModelItems()
        {
            // Loads browser data only while its palette is visible; a hidden palette gets its data
            // when shown, through OnDockableFrameVisibilityChanged.
            if (BrowserViewModel == null) return;
            if (PaletteManager.IsBrowserPaletteVisible)
            {
                BrowserViewModel.LoadData();
            }
        }

        /// <summary>
        /// Returns true at once if an earlier call passed or checks are suspended. Otherwise a
        /// missing Revit login, then a failed entitlement check, each return false, unless
        /// showError is set and the user picks Maybe later, which returns true. That answer is not
        /// cached, so the next call checks again; only a passed entitlement check sets the cache.
        /// </summary>
        internal static bool GetIsAuthenticated(bool showError)
        {
            if (_isAuthenticated) return true;
            if (IsAuthenticationSuspended) return true;

            if (Autodesk.Revit.ApplicationServices.Application.IsLoggedIn == false)
            {
                if (showError)
                {
                    var taskDialog = new TaskDialog("Authentication Error")
                    {
                        TitleAutoPrefix = false,
                        MainInstruction = "You are not logged in.",
                        MainContent = "Please log in with your Autodesk account.",
                        MainIcon = TaskDialogIcon.TaskDialogIconWarning
                    };
                    taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Maybe later");
                    var result = taskDialog.Show();
                    if (result == TaskDialogResult.CommandLink1)
                    {
                        UiDoc.RefreshActiveView();
                        return false;
                    }
                    if (result == TaskDialogResult.CommandLink2)
                    {
                        UiDoc.RefreshActiveView();
                        return true;
                    }
                }
                UiDoc.RefreshActiveView();
                return false;
            }

            // UserId is the login id captured in OnViewActivated; licenseUrl, when the check
            // returns one, goes into the dialog's expanded content.
            if (Entitlement.IsEntitlementValid("APP_STORE_APP_ID", UserId, out var licenseUrl, 15000) == false)
            {
                if (showError)
                {
                    var taskDialog = new TaskDialog("Authentication Error")
                    {
                        TitleAutoPrefix = false,
                        MainInstruction = "3D Rooms is not registered.",
                        MainContent = "Please visit the App Store page and register it.",
                        MainIcon = TaskDialogIcon.TaskDialogIconWarning
                    };
                    if (licenseUrl != null)
                    {
                        taskDialog.ExpandedContent = licenseUrl;
                    }
                    taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Open App Store page...");
                    taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Maybe later");
                    var result = taskDialog.Show();
                    if (result == TaskDialogResult.CommandLink1)
                    {
                        System.Diagnostics.Process.Start("https://apps.autodesk.com/RVT/en/Detail/Index?id=APP_STORE_APP_ID");
                        UiDoc.RefreshActiveView();
                        return false;
                    }
                    else if (result == TaskDialogResult.CommandLink2)
                    {
                        UiDoc.RefreshActiveView();
                        return true;
                    }
                }
                UiDoc.RefreshActiveView();
                return false;
            }
            _isAuthenticated = true;
            return _isAuthenticated;
        }
    }

    /// <summary>
    /// Folder entry whose use and subfolder flags are both on by default; each setter raises
    /// PropertyChanged only when the value actually changes.
    /// </summary>
    [Serializable]
    public class FamilyFolder : BindableBase, IDeepCopy<FamilyFolder>
    {
        private bool _isChecked = true;
        private bool _includeSubfolders = true;

        [System.ComponentModel.DataAnnotations.Display(Name = "Use Folder")]
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (value.Equals(_isChecked)) return;
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        [System.ComponentModel.DataAnnotations.Display(Name = "Include Subfolders")]
        public bool IncludeSubfolders
        {
            get => _includeSubfolders;
            set
            {
                if (value.Equals(_includeSubfolders)) return;
                _includeSubfolders = value;
                OnPropertyChanged(nameof(IncludeSubfolders));
            }
        }

        private string _folderPath;

        [System.ComponentModel.DataAnnotations.Display(Name = "Folder")]
        public string FolderPath
        {
            get => _folderPath;
            set
            {
                if (string.Equals(value, _folderPath)) return;
                _folderPath = value;
                OnPropertyChanged(nameof(FolderPath));
            }
        }

        public FamilyFolder()
        {
        }

        /// <summary>
        /// Sets the field directly, so no change notification is raised during construction.
        /// </summary>
        public FamilyFolder(string folderPath)
        {
            _folderPath = folderPath;
        }

        /// <summary>
        /// Copies the backing fields through an object initializer, which the class may do on its
        /// own instances, so the copy is built without raising PropertyChanged; strings are
        /// immutable, so sharing the path is enough.
        /// </summary>
        public FamilyFolder DeepCopy()
        {
            return new FamilyFolder(_folderPath)
            {
                _isChecked = this._isChecked,
                _includeSubfolders = this._includeSubfolders
            };
        }
    }
}
