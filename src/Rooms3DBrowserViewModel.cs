/*
 * This view model backs a browser pane with two tabs: rooms and areas on tab 0, and spaces, HVAC
 * zones and MEP zones on tab 1. LoadData reads Rooms3DPlugin.Doc and rebuilds only the active
 * tab's items, linking children to parents. It assigns the result through RoomItems or SpaceItems,
 * whose setters copy it into one long-lived collection wrapped by a sorted CollectionViewSource.
 * FilterNodes then recomputes each item's visibility from the filter text and the display
 * settings, and earlier selections are restored by matching Id and LinkId. Each setting setter
 * saves to application settings and then reloads, refilters or asks for a transparency update.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Autodesk.Revit.DB;
using JetBrains.Annotations;
using WelvaTra.Shared.Revit;
using Architecture = Autodesk.Revit.DB.Architecture;
using Mechanical = Autodesk.Revit.DB.Mechanical;
using Analysis = Autodesk.Revit.DB.Analysis;

namespace WelvaTra.Revit.Rooms3D {
    /// <summary>
    /// Item lists are replaced in place rather than swapped, so the views bound to RoomsSource and
    /// SpacesSource stay attached across reloads.
    /// </summary>
    public class Rooms3DBrowserViewModel : BindableBase {
        /// <summary>
        /// Public delegate field, invoked with the new text only after FilterNodes has applied it,
        /// so handlers see the updated visibility.
        /// </summary>
        public EventHandler<string> FilterStringChanged;

        #region Data

        /// <summary>
        /// Created by the first RoomItems assignment and reused afterwards; later assignments clear
        /// and refill this same instance.
        /// </summary>
        private ObservableCollection<ItemBase> _roomItems;
        private ObservableCollection<ItemBase> _spaceItems;

        #endregion

        #region Properties

        /// <summary>
        /// Set at the end of LoadData inside its finally block, so it becomes true after the first
        /// load even when that load failed.
        /// </summary>
        public bool IsInitialized { get; private set; } = false;

        public ObservableCollection<ItemBase> RoomItems {
            get { return _roomItems; }
            set {
                // Equals compares references here, so assigning the current instance returns
                // early; without this check Clear would empty the very collection about to be
                // copied back.
                if (Equals(value, _roomItems)) return;
                
                if (_roomItems == null)
                    _roomItems = new ObservableCollection<ItemBase>();
                // The contents are replaced instead of the reference, which keeps RoomsSource
                // pointing at a valid source; a null value leaves an empty list.
                _roomItems.Clear();
                if (value != null)
                    _roomItems.AddRange(value);
                OnPropertyChanged();
                
                // The view is built once, on the first assignment, with sorting by LevelName and
                // then Name; these are property paths read from the items at runtime.
                if (RoomsSource == null) {
                    RoomsSource = new CollectionViewSource {Source = _roomItems};
                    RoomsSource.View.SortDescriptions.Add(new SortDescription("LevelName", ListSortDirection.Ascending));
                    RoomsSource.View.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                }
                // Refresh re-applies the sort to the refilled contents before bindings are told
                // that RoomsSource changed.
                RoomsSource.View.Refresh();
                OnPropertyChanged(nameof(RoomsSource));
            }
        }
        
        public CollectionViewSource RoomsSource { get; private set; }
        
        /// <summary>
        /// Same pattern as RoomItems: one reused collection and one sorted view, built on the first
        /// assignment.
        /// </summary>
        public ObservableCollection<ItemBase> SpaceItems {
            get { return _spaceItems; }
            set {
                if (Equals(value, _spaceItems)) return;
                
                if (_spaceItems == null)
                    _spaceItems = new ObservableCollection<ItemBase>();
                _spaceItems.Clear();
                if (value != null)
                    _spaceItems.AddRange(value);
                OnPropertyChanged();

                if (SpacesSource == null) {
                    SpacesSource = new CollectionViewSource {Source = _spaceItems};
                    SpacesSource.View.SortDescriptions.Add(new SortDescription("LevelName", ListSortDirection.Ascending));
                    SpacesSource.View.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                }
                SpacesSource.View.Refresh();
                OnPropertyChanged(nameof(SpacesSource));
            }
        }
        
        public CollectionViewSource SpacesSource { get; private set; }

        [NotNull]
        public List<ItemBase> GetSelectedItems(bool includeHidden, bool includeUnplaced) {
            List<ItemBase> retVal = new List<ItemBase>();
            ObservableCollection<ItemBase> collection = SelectedTabIndex == 0
                ? RoomItems
                : SpaceItems;

            if (collection == null) return retVal;

            retVal = collection
                .Where(t => t.IsSelected && (includeHidden || t.Visible) && (includeUnplaced || t.IsPlaced))
                .ToList();
            return retVal;
        }

        [NotNull]
        public List<Element> GetSelectedElements(bool includeHidden, bool includeUnplaced) {
            List<Element> retVal = new List<Element>();
            ObservableCollection<ItemBase> collection = SelectedTabIndex == 0
                ? RoomItems
                : SpaceItems;

            if (collection == null) return retVal;
            
            retVal = collection
                .Where(t => t.IsSelected && (includeHidden || t.Visible) && (includeUnplaced || t.IsPlaced))
                .Select(t => t.Element)
                .Where(t => t != null && t.IsValidObject)
                .ToList();
            return retVal;
        }
        
        /// <summary>
        /// Each settings field is initialized from the saved application settings when the view
        /// model is created.
        /// </summary>
        private bool _settingsShowUnplacedElements = Properties.Settings.Default.SettingsShowUnplacedElements;
        public bool SettingsShowUnplacedElements {
            get { return _settingsShowUnplacedElements; }
            set {
                if (value == _settingsShowUnplacedElements) return;
                _settingsShowUnplacedElements = value;
                OnPropertyChanged();

                // The change is saved at once, so it survives a restart even if the pane is closed
                // without any further action.
                Properties.Settings.Default.SettingsShowUnplacedElements = value;
                Properties.Settings.Default.Save();
                
                // The unplaced flag affects only visibility, so refiltering is enough and no
                // reload is needed.
                FilterNodes();
            }
        }
        
        private bool _settingsShowAreas = Properties.Settings.Default.SettingsShowAreas;
        public bool SettingsShowAreas {
            get { return _settingsShowAreas; }
            set {
                if (value == _settingsShowAreas) return;
                _settingsShowAreas = value;
                OnPropertyChanged();

                Properties.Settings.Default.SettingsShowAreas = value;
                Properties.Settings.Default.Save();
                
                // The areas flag reaches ComputeVisibility only for items on the room tab.
                FilterNodes();
            }
        }
        
        private bool _settingsShowRooms = Properties.Settings.Default.SettingsShowRooms;
        public bool SettingsShowRooms {
            get { return _settingsShowRooms; }
            set {
                if (value == _settingsShowRooms) return;
                _settingsShowRooms = value;
                OnPropertyChanged();

                Properties.Settings.Default.SettingsShowRooms = value;
                Properties.Settings.Default.Save();
                
                // LoadData rebuilds only the active tab and returns early while a load is running;
                // the following FilterNodes call still applies the new flag to both lists.
                LoadData();
                FilterNodes();
            }
        }
        
        private bool _settingsShowZones = Properties.Settings.Default.SettingsShowZones;
        public bool SettingsShowZones {
            get { return _settingsShowZones; }
            set {
                if (value == _settingsShowZones) return;
                _settingsShowZones = value;
                OnPropertyChanged();

                Properties.Settings.Default.SettingsShowZones = value;
                Properties.Settings.Default.Save();
                
                // The zones flag is passed to ComputeVisibility for items on the space tab, in the
                // position the room tab uses for the areas flag.
                LoadData();
                FilterNodes();
            }
        }
        
        private bool _settingsShowSpaces = Properties.Settings.Default.SettingsShowSpaces;
        public bool SettingsShowSpaces {
            get { return _settingsShowSpaces; }
            set {
                if (value == _settingsShowSpaces) return;
                _settingsShowSpaces = value;
                OnPropertyChanged();

                Properties.Settings.Default.SettingsShowSpaces = value;
                Properties.Settings.Default.Save();
                
                LoadData();
                FilterNodes();
            }
        }
        
        private bool _settingsAutoUpdate = Properties.Settings.Default.SettingsAutoUpdate;
        public bool SettingsAutoUpdate {
            get { return _settingsAutoUpdate; }
            set {
                if (value == _settingsAutoUpdate) return;
                _settingsAutoUpdate = value;
                OnPropertyChanged();

                Properties.Settings.Default.SettingsAutoUpdate = value;
                Properties.Settings.Default.Save();

                // The plugin-level updater flag follows this setting. Turning it on also reloads,
                // so the list catches up with changes made while updates were off.
                Rooms3DPlugin.IsUpdaterEnabled = value;
                if (value)
                    LoadData();
            }
        }
        
        private string _filterString;
        public string FilterString {
            get { return _filterString; }
            set {
                // A change from null to an empty string counts as a change and triggers a filter
                // pass.
                if (string.Equals(value, _filterString)) return;
                _filterString = value;
                OnPropertyChanged();
                FilterNodes();
                
                FilterStringChanged?.Invoke(this, value);
            }
        }
        
        private bool _isFilteringSuspended = false;
        /// <summary>
        /// Both lists are refiltered whatever tab is shown: room-tab items use the areas and rooms
        /// flags, and space-tab items use the zones and spaces flags. Raising change notifications
        /// for the unchanged collection instances makes bindings re-read them.
        /// </summary>
        public void FilterNodes() {
            // While the suspension flag is set nothing is recomputed; LoadData clears the flag
            // before its own filtering pass.
            if (_isFilteringSuspended) return;

            if (_roomItems != null)
                foreach (ItemBase item in _roomItems) {
                    item.ComputeVisibility(_filterString, _settingsShowUnplacedElements, _settingsShowAreas, _settingsShowRooms);
                }
            
            if (_spaceItems != null)
                foreach (ItemBase item in _spaceItems) {
                    item.ComputeVisibility(_filterString, _settingsShowUnplacedElements, _settingsShowZones, _settingsShowSpaces);
                }

            OnPropertyChanged(nameof(RoomItems));
            OnPropertyChanged(nameof(SpaceItems));
        }
        
        private bool _isLoadingData = false;
        /// <summary>
        /// Serves as the reentrancy guard for LoadData and lets the view show a busy state.
        /// </summary>
        public bool IsLoadingData {
            get { return _isLoadingData; }
            set {
                if (value == _isLoadingData) return;
                _isLoadingData = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Holds "Loading..." during a load and "Processing..." while filtering, and is set to null
        /// once loading finishes.
        /// </summary>
        private string _dataLoadMessage = "Loading...";
        public string DataLoadMessage {
            get { return _dataLoadMessage; }
            set {
                if (string.Equals(value, _dataLoadMessage)) return;
                _dataLoadMessage = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Progress as a percentage from 0 to 100; LoadData resets it to 0 at the start and sets it
        /// to 100 at the end.
        /// </summary>
        private double _dataLoadProgress = 0;
        public double DataLoadProgress {
            get { return _dataLoadProgress; }
            set {
                if (value.Equals(_dataLoadProgress)) return;
                _dataLoadProgress = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Cleared at the start of each load and set to the exception message when loading fails.
        /// </summary>
        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                if (string.Equals(value, _errorMessage)) return;
                _errorMessage = value;
                OnPropertyChanged();
            }
        }
        
        private int _selectedTabIndex;
        public int SelectedTabIndex {
            get { return _selectedTabIndex; }
            set {
                // Switching tabs does not clear either list; the other tab's items stay in memory.
                if (value == _selectedTabIndex) return;
                _selectedTabIndex = value;
                OnPropertyChanged();

                // Each tab's list is loaded lazily when that tab is shown and its list is missing,
                // or was emptied when the pane was hidden.
                if (value == 0) {
                    if (RoomItems == null || RoomItems.Count == 0) LoadData();
                }
                else if (value == 1) {
                    if (SpaceItems == null || SpaceItems.Count == 0) LoadData();
                }
            }
        }
        
        /// <summary>
        /// Only the panel's layout state is saved here; the items are not refiltered.
        /// </summary>
        private bool _isFilterOptionsVisible = Properties.Settings.Default.IsFilterOptionsVisible;
        public bool IsFilterOptionsVisible {
            get { return _isFilterOptionsVisible; }
            set {
                if (value == _isFilterOptionsVisible) return;
                _isFilterOptionsVisible = value;
                OnPropertyChanged();

                Properties.Settings.Default.IsFilterOptionsVisible = value;
                Properties.Settings.Default.Save();
            }
        }
        
        private bool _settingsApplyTransparency = Properties.Settings.Default.SettingsApplyTransparency;
        public bool SettingsApplyTransparency {
            get { return _settingsApplyTransparency; }
            set {
                if (value == _settingsApplyTransparency) return;
                _settingsApplyTransparency = value;
                OnPropertyChanged();

                Properties.Settings.Default.SettingsApplyTransparency = value;
                Properties.Settings.Default.Save();
                
                // Changes to transparency are applied through the view handler; no data is
                // reloaded.
                SetViewTransparencyEventHandler.InvokeCommand();
            }
        }
        
        private uint _settingsTransparencyLevel = Properties.Settings.Default.SettingsTransparencyLevel;
        public uint SettingsTransparencyLevel {
            get { return _settingsTransparencyLevel; }
            set {
                // Values above 100 are capped before the comparison, so setting 150 while the
                // stored value is already 100 does nothing.
                value = Math.Max(0, Math.Min(value, 100));
                if (value == _settingsTransparencyLevel) return;
                _settingsTransparencyLevel = value;
                OnPropertyChanged();

                Properties.Settings.Default.SettingsTransparencyLevel = value;
                Properties.Settings.Default.Save();
                
                SetViewTransparencyEventHandler.InvokeCommand();
            }
        }
        
        #endregion

        /// <summary>
        /// Nothing is loaded here; data arrives when LoadData runs, either called directly or
        /// through a tab change or settings change.
        /// </summary>
        public Rooms3DBrowserViewModel() {
        }

        #region Logic

        /// <summary>
        /// Loads only the active tab. It remembers which items were selected, rebuilds the items,
        /// runs the filter and then restores the selection on the new item objects. The finally
        /// block runs even when loading throws, so the busy state and progress are always reset.
        /// </summary>
        public void LoadData() {
            // A call made while a load is running is ignored rather than queued.
            if (IsLoadingData) return;

            OnDataLoadProgressStarted();
            DataLoadMessage = "Loading...";
            ErrorMessage = null;
            IsLoadingData = true;
            
            // Reloading creates new item objects, so the selection is captured as (Id, LinkId)
            // pairs; the pair keeps items with the same Id but a different LinkId apart. Only
            // items that are both selected and visible are captured.
            HashSet<Tuple<int, int>> selIds = null;
            try {
                // The plugin flag is raised for the length of the load and lowered again in
                // finally.
                Rooms3DPlugin.IsAuthenticationSuspended = true;

                if (_selectedTabIndex == 0) {
                    // If the list has not been loaded yet, the null-conditional leaves selIds null
                    // and nothing is restored afterwards.
                    selIds = RoomItems
                        ?.Where(t => t.IsSelected && t.Visible)
                        .Select(t => new Tuple<int, int>(t.Id, t.LinkId))
                        .ToHashSet();
                    LoadDataRooms();
                }
                else if (_selectedTabIndex == 1) {
                    selIds = SpaceItems
                        ?.Where(t => t.IsSelected && t.Visible)
                        .Select(t => new Tuple<int, int>(t.Id, t.LinkId))
                        .ToHashSet();
                    LoadDataSpaces();
                }
            }
            catch (Exception ex) {
                ErrorMessage = ex.Message;
            }
            finally {
                Rooms3DPlugin.IsAuthenticationSuspended = false;
                DataLoadMessage = "Processing...";
                // The new items need their visibility computed before the view shows them, so
                // filtering is resumed here and run once.
                _isFilteringSuspended = false;
                FilterNodes();

                OnDataLoadProgressCompleted();
                DataLoadMessage = null;
                IsLoadingData = false;

                // Restoration runs only when something was selected. For example, if the room (42,
                // 3) was selected before, its new item is marked selected and every other item on
                // that tab is set to unselected.
                if (selIds != null && selIds.Count > 0) {
                    if (_selectedTabIndex == 0 && RoomItems != null) {
                        // The _isSelected field is written directly instead of the IsSelected
                        // property.
                        foreach (ItemBase item in RoomItems)
                            item._isSelected = selIds.Contains(new Tuple<int, int>(item.Id, item.LinkId));
                    }
                    else if (_selectedTabIndex == 1 && SpaceItems != null) {
                        foreach (ItemBase item in SpaceItems)
                            item._isSelected = selIds.Contains(new Tuple<int, int>(item.Id, item.LinkId));
                    }
                    // The browser control is notified only when a selection was restored.
                    PaletteManager.BrowserPalette.BrowserControl.OnAfterDataLoaded();
                }

                IsInitialized = true;
            }
        }

        /// <summary>
        /// With no document the room list becomes empty. Otherwise every area and room becomes an
        /// item, rooms start with no parent, and each room is then attached to the areas whose
        /// boundary box it falls in or crosses on the same level.
        /// </summary>
        public void LoadDataRooms() {
            Document doc = Rooms3DPlugin.Doc;
            if (doc == null) {
                RoomItems = new ObservableCollection<ItemBase>();
                return;
            }
            
            try {
                Dictionary<Area, RevitLinkInstance> areas = Common.GetAreas(doc);
                Dictionary<Architecture.Room, RevitLinkInstance> rooms = Common.GetRooms(doc);

                List<ItemBase> items = new List<ItemBase>();
                items.AddRange(areas.Select(t => new AreaItem(t.Key, t.Value)));
                items.AddRange(rooms.Select(t => new RoomItem(t.Key, t.Value, null)));

                // bind areas and rooms
                foreach (Area area in areas.Keys) {

                    // Areas with no location are skipped, so they get no child rooms. Boundary
                    // segments are read only for located areas; a located area without a closed
                    // boundary has none and keeps its row without child rooms too.
                    if (area.Location == null) continue;
                    // Items are matched to elements by integer element id, using a linear search
                    // of the item list.
                    AreaItem parentArea = items.OfType<AreaItem>().FirstOrDefault(t => t.Id == area.Id.IntegerValue);
                    if (parentArea == null) continue;
                    
                    // Boundaries are measured at the wall centerline, and the segments of every
                    // loop are flattened into tessellated point lists.
                    SpatialElementBoundaryOptions options = new SpatialElementBoundaryOptions {
                        StoreFreeBoundaryFaces = true,
                        SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Center
                    };
                    List<IList<XYZ>> segments = area.GetBoundarySegments(options)
                        .SelectMany(t => t)
                        .Select(t => t.GetCurve().Tessellate())
                        .ToList();
                    if (segments.Count == 0) continue;

                    // The outline starts at the first point and grows to the bounding box of all
                    // boundary points; points (0,0,0), (10,0,0) and (10,5,0) give min (0,0,0) and
                    // max (10,5,0).
                    Outline rect = new Outline(segments[0][0], segments[0][0]);
                    foreach (XYZ p in segments.SelectMany(t => t)) {
                        rect.AddPoint(p);
                    }
                    // The collector searches the host document for room instances on the area's
                    // level whose bounding box is inside or intersects the outline.
                    FilteredElementCollector filteredElements = new FilteredElementCollector(doc);
                    ElementLevelFilter levelFilter = new ElementLevelFilter(area.LevelId);
                    BoundingBoxIsInsideFilter boundingBoxInside = new BoundingBoxIsInsideFilter(rect);
                    BoundingBoxIntersectsFilter boundingBoxIntersects = new BoundingBoxIntersectsFilter(rect);

                    LogicalOrFilter boundingBoxes = new LogicalOrFilter(boundingBoxInside, boundingBoxIntersects);
                    LogicalAndFilter searchFilter = new LogicalAndFilter(levelFilter, boundingBoxes);

                    foreach (Element intersectingRoom in filteredElements.OfCategory(BuiltInCategory.OST_Rooms).WhereElementIsNotElementType().WherePasses(searchFilter).ToElements()) {
                        RoomItem room = items.OfType<RoomItem>().FirstOrDefault(t => t.Id == intersectingRoom.Id.IntegerValue);
                        if (room != null) {
                            // A room matched by more than one area keeps the last area as Parent,
                            // while it stays listed in each matching area's Rooms.
                            room.Parent = parentArea;
                            room.ParentId = parentArea.Id;
                            parentArea.Rooms.Add(room);
                        }
                    }
                }
                
                // The list is ordered by level and then by parent name; the view's own sort by
                // LevelName and Name decides the order shown.
                RoomItems = new ObservableCollection<ItemBase>(
                    items
                        .OrderBy(t => t.LevelName)
                        .ThenBy(t => t.Parent?.Name)
                );
            }
            catch (Exception ex) {
                ErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Same flow as LoadDataRooms for HVAC zones, MEP system zones and spaces. Spaces are
        /// linked only to HVAC zones, through each zone's own space set rather than by geometry;
        /// MEP zone items get no children here.
        /// </summary>
        public void LoadDataSpaces() {
            Document doc = Rooms3DPlugin.Doc;
            if (doc == null) {
                SpaceItems = new ObservableCollection<ItemBase>();
                return;
            }
            
            try {
                Dictionary<Mechanical.Zone, RevitLinkInstance> zones = Common.GetHvacZones(doc);
                Dictionary<Analysis.GenericZone, RevitLinkInstance> mepZones = Common.GetMepSystemZones(doc);
                Dictionary<Mechanical.Space, RevitLinkInstance> spaces = Common.GetSpaces(doc);

                List<ItemBase> items = new List<ItemBase>();
                items.AddRange(zones.Select(t => new HvacZoneItem(t.Key, t.Value)));
                items.AddRange(mepZones.Select(t => new MepZoneItem(t.Key, t.Value)));
                // The null is cast so that the SpaceItem constructor taking an HvacZoneItem parent
                // is the one chosen.
                items.AddRange(spaces.Select(t => new SpaceItem(t.Key, t.Value, (HvacZoneItem)null)));

                // bind spaces and zones
                foreach (Mechanical.Zone zone in zones.Keys) {

                    HvacZoneItem parentZone = items.OfType<HvacZoneItem>().FirstOrDefault(t => t.Id == zone.Id.IntegerValue);
                    if (parentZone == null) continue;

                    // A zone without a space set gets no child spaces.
                    List<Mechanical.Space> zoneSpaces = zone.Spaces?.OfType<Mechanical.Space>().ToList() ?? new List<Mechanical.Space>();

                    // Spaces with no matching item are skipped; a space found in several zones
                    // ends with the last zone as Parent.
                    foreach (Mechanical.Space zoneSpace in zoneSpaces) {
                        SpaceItem space = items.OfType<SpaceItem>().FirstOrDefault(t => t.Id == zoneSpace.Id.IntegerValue);
                        if (space == null) continue;
                        
                        space.Parent = parentZone;
                        space.ParentId = parentZone.Id;
                        parentZone.Spaces.Add(space);
                    }
                }
                
                // On failure SpaceItems keeps its earlier contents and only the error message is
                // set.
                SpaceItems = new ObservableCollection<ItemBase>(
                    items
                        .OrderBy(t => t.LevelName)
                        .ThenBy(t => t.Parent?.Name)
                );
            }
            catch (Exception ex) {
                ErrorMessage = ex.Message;
            }
        }

        #region Progressbar

        private int _prevPercent;
        /// <summary>
        /// Turns an index and a count into a whole percent; idx 3 of 8 gives 37.5, truncated to 37.
        /// A count of zero or less is treated as 1, and a repeated percent or one above 100 is
        /// ignored.
        /// </summary>
        private void OnDataLoadProgressChanged(int recordsCount, int idx) {
            if (recordsCount <= 0) recordsCount = 1;
            int percent = (int)((idx / (double)recordsCount) * 100);
            if (_prevPercent == percent) return;
            if (100 < percent) return;
            _prevPercent = percent;
            DataLoadProgress = percent;
        }
        /// <summary>
        /// Resets both the stored percent and the bound progress so that a new load starts from
        /// zero.
        /// </summary>
        private void OnDataLoadProgressStarted() {
            _prevPercent = 0;
            DataLoadProgress = 0;
        }
        /// <summary>
        /// Sets the bar to full and resets the stored percent for the next load.
        /// </summary>
        private void OnDataLoadProgressCompleted() {
            _prevPercent = 0;
            DataLoadProgress = 100;
        }
        
        #endregion

        #endregion

        #region ContextMenu
        
        /// <summary>
        /// Plain notifying flags for the context menu entries; nothing in this class sets them.
        /// </summary>
        private bool _showZoomContextMenuItem;
        public bool ShowZoomContextMenuItem {
            get { return _showZoomContextMenuItem; }
            set {
                if (value == _showZoomContextMenuItem) return;
                _showZoomContextMenuItem = value;
                OnPropertyChanged();
            }
        }
        
        private bool _showSelectContextMenuItem;
        public bool ShowSelectContextMenuItem {
            get { return _showSelectContextMenuItem; }
            set {
                if (value == _showSelectContextMenuItem) return;
                _showSelectContextMenuItem = value;
                OnPropertyChanged();
            }
        }
        
        private bool _showCropViewContextMenuItem;
        public bool ShowCropViewContextMenuItem {
            get { return _showCropViewContextMenuItem; }
            set {
                if (value == _showCropViewContextMenuItem) return;
                _showCropViewContextMenuItem = value;
                OnPropertyChanged();
            }
        }
        
        #endregion

        #region Commands

        private ICommand _zoomCommand;
        /// <summary>
        /// Each command is created on first access and cached in its field, so bindings get the
        /// same instance on every read.
        /// </summary>
        public ICommand ZoomCommand => _zoomCommand ?? (
            _zoomCommand = new CCommand(t => OnZoom(), true));
        
        /// <summary>
        /// The zoom and select handlers are invoked without arguments, unlike the mass commands
        /// below.
        /// </summary>
        private void OnZoom() {
            ZoomElementsEventHandler.InvokeCommand();
        }
        
        private ICommand _selectCommand;
        public ICommand SelectCommand => _selectCommand ?? (
            _selectCommand = new CCommand(t => OnSelect(), true));
        
        private void OnSelect() {
            SelectElementsEventHandler.InvokeCommand();
        }
        
        private ICommand _generateMassesCommand;
        public ICommand GenerateMassesCommand => _generateMassesCommand ?? (
            _generateMassesCommand = new CCommand(t => OnGenerateMasses(), true));
        
        /// <summary>
        /// Passes only selected items that are visible and placed, plus a true flag, to the mass
        /// generation handler.
        /// </summary>
        private void OnGenerateMasses() {
            GenerateMassesEventHandler.InvokeCommand(
                GetSelectedItems(false, false),
                true);
        }
        
        private ICommand _selectMassesCommand;
        public ICommand SelectMassesCommand => _selectMassesCommand ?? (
            _selectMassesCommand = new CCommand(t => OnSelectMasses(), true));
        
        /// <summary>
        /// Same selection rules as mass generation: hidden and unplaced items are left out.
        /// </summary>
        private void OnSelectMasses() {
            SelectMassesEventHandler.InvokeCommand(
                GetSelectedItems(false, false)
            );
        }
        
        private ICommand _removeMassesCommand;
        public ICommand RemoveMassesCommand => _removeMassesCommand ?? (
            _removeMassesCommand = new CCommand(t => OnRemoveMasses(), true));
        
        /// <summary>
        /// Removal uses the same visible and placed selection as mass generation.
        /// </summary>
        private void OnRemoveMasses() {
            RemoveMassesEventHandler.InvokeCommand(
                GetSelectedItems(false, false)
            );
        }
        
        private ICommand _cropViewCommand;
        public ICommand CropViewCommand => _cropViewCommand ?? (
            _cropViewCommand = new CCommand(t => OnCropView(), true));
        
        private void OnCropView() {
        }

        #endregion
    }
}
