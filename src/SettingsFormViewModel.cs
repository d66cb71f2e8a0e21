/*
 * Backs the settings dialog. Its fields start from the saved user settings when the object is
 * built, and the constructor also reloads the colour scheme settings and maps the saved mass
 * parameter name to a combo index. Initialize must run next to build the ribbon tab choices and
 * remember the starting tab. SaveSettings then writes the colour scheme, the edited values and the
 * mass parameter back, and moves the ribbon panel if the tab changed. The two transparency levels
 * are the exception, since their setters save at once.
 */
using Autodesk.Windows;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using WelvaTra.Shared.Revit;

namespace WelvaTra.Revit.Rooms3D
{
    /// <summary>
    /// Id is matched against the saved RibbonTab setting; Name is what the combo shows, through
    /// ToString.
    /// </summary>
    public class RibbonTabComboItem
    {
        public string Id { get; }
        public string Name { get; }

        public RibbonTabComboItem(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class SettingsFormViewModel : BindableBase
    {
        /// <summary>
        /// Tab id selected when Initialize ran. SaveSettings compares against it to decide whether
        /// to move the panel, and passes it as the source tab.
        /// </summary>
        private string _originalRibbonId;
        private bool _isInitialized = false;
        private RibbonTabComboItem _selectedRibbonTabComboItem;
        private bool _settingsUseTemporaryView = Properties.Settings.Default.SettingsUseTemporaryView;
        private bool _settingsStoreInModel = Properties.Settings.Default.SettingsStoreInModel;
        private string _massParameterName = Properties.Settings.Default.MassParameterName;
        /// <summary>
        /// 0 means no parameter, 1 and 2 the two built-in choices, and -1 a custom name held in
        /// MassParameterName.
        /// </summary>
        private int _massParameterIndex;
        private ObservableCollection<ItemTypeWrapper> _itemTypes;
        private ItemTypeWrapper _selectedItemType;
        private ObservableCollection<ColorWrapper> _uniformColors;
        private uint _highlightTransparencyLevel = Properties.Settings.Default.HighlightTransparencyLevel;
        private uint _massTransparencyLevel = Properties.Settings.Default.MassTransparencyLevel;

        public bool IsInitialized
        {
            get => _isInitialized;
            set
            {
                if (value == _isInitialized) return;
                _isInitialized = value;
                OnPropertyChanged(nameof(IsInitialized));
            }
        }

        [JetBrains.Annotations.NotNull]
        public ObservableCollection<RibbonTabComboItem> RibbonTabComboItems { get; } = new();

        public RibbonTabComboItem SelectedRibbonTabComboItem
        {
            get => _selectedRibbonTabComboItem;
            set
            {
                if (Equals(value, _selectedRibbonTabComboItem)) return;
                _selectedRibbonTabComboItem = value;
                OnPropertyChanged(nameof(SelectedRibbonTabComboItem));
            }
        }

        public bool SettingsUseTemporaryView
        {
            get => _settingsUseTemporaryView;
            set
            {
                if (value == _settingsUseTemporaryView) return;
                _settingsUseTemporaryView = value;
                OnPropertyChanged(nameof(SettingsUseTemporaryView));
            }
        }

        public bool SettingsStoreInModel
        {
            get => _settingsStoreInModel;
            set
            {
                if (value == _settingsStoreInModel) return;
                _settingsStoreInModel = value;
                OnPropertyChanged(nameof(SettingsStoreInModel));
            }
        }

        public string MassParameterName
        {
            get => _massParameterName;
            set 
            {
                if (Equals(value, _massParameterName)) return;
                _massParameterName = value;
                OnPropertyChanged(nameof(MassParameterName));
            }
        }

        public int MassParameterIndex
        {
            get => _massParameterIndex;
            set
            {
                if (value == _massParameterIndex) return;
                _massParameterIndex = value;
                OnPropertyChanged(nameof(MassParameterIndex));
            }
        }

        public ObservableCollection<ItemTypeWrapper> ItemTypes
        {
            get => _itemTypes;
            set
            {
                if (Equals(value, _itemTypes)) return;
                _itemTypes = value;
                OnPropertyChanged(nameof(ItemTypes));
            }
        }

        public ItemTypeWrapper SelectedItemType
        {
            get => _selectedItemType;
            set
            {
                if (Equals(value, _selectedItemType)) return;
                _selectedItemType = value;
                OnPropertyChanged(nameof(SelectedItemType));
            }
        }

        public ObservableCollection<ColorWrapper> UniformColors
        {
            get => _uniformColors;
            set
            {
                if (Equals(value, _uniformColors)) return;
                _uniformColors = value;
                OnPropertyChanged(nameof(UniformColors));
            }
        }

        public uint HighlightTransparencyLevel
        {
            get => _highlightTransparencyLevel;
            set
            {
                // Clamps into 0..100, so 150 becomes 100; the lower bound never changes an
                // unsigned value. The value is saved here at once, without waiting for
                // SaveSettings.
                value = Math.Max(0, Math.Min(value, 100));
                if (value == _highlightTransparencyLevel) return;
                _highlightTransparencyLevel = value;
                OnPropertyChanged(nameof(HighlightTransparencyLevel));
                Properties.Settings.Default.HighlightTransparencyLevel = value;
                Properties.Settings.Default.Save();
            }
        }

        public uint MassTransparencyLevel
        {
            get => _massTransparencyLevel;
            set
            {
                // Same clamp and immediate save as HighlightTransparencyLevel.
                value = Math.Max(0, Math.Min(value, 100));
                if (value == _massTransparencyLevel) return;
                _massTransparencyLevel = value;
                OnPropertyChanged(nameof(MassTransparencyLevel));
                Properties.Settings.Default.MassTransparencyLevel = value;
                Properties.Settings.Default.Save();
            }
        }

        public bool IsColorSchemeEnabled => true;

        public string ColorSchemePanelText => "Colour Schemas";
        
        public SettingsFormViewModel()
        {
            ColorSchemeSettings.Reload();
            // ItemTypes and UniformColors are new collections over the reloaded items; the first
            // item type is preselected, or null when there are none.
            this.ItemTypes = new ObservableCollection<ItemTypeWrapper>(ColorSchemeSettings.ItemTypes);
            this.UniformColors = new ObservableCollection<ColorWrapper>(ColorSchemeSettings.UniformColors);
            this.SelectedItemType = this.ItemTypes.FirstOrDefault();

            // For example, a saved ALL_MODEL_MARK gives index 2 and shows Mark, while any other
            // non-empty text gives -1 and is shown unchanged. SaveSettings applies the reverse
            // mapping.
            if (string.IsNullOrEmpty(_massParameterName))
            {
                _massParameterIndex = 0;
            }
            else if (_massParameterName == "ALL_MODEL_INSTANCE_COMMENTS")
            {
                _massParameterIndex = 1;
                MassParameterName = "Comment";
            }
            else if (_massParameterName == "ALL_MODEL_MARK")
            {
                _massParameterIndex = 2;
                MassParameterName = "Mark";
            }
            else
            {
                _massParameterIndex = -1;
            }
        }

        public void Initialize()
        {
            // The Add-Ins tab is looked up by id in the live ribbon; if it is absent, only the
            // first two choices are offered.
            var ribbonTab = ComponentManager.Ribbon.Tabs.FirstOrDefault(t => t.Id == "Add-Ins");

            RibbonTabComboItems.Add(new RibbonTabComboItem(Properties.Resources.Ribbon_TabName, Properties.Resources.Ribbon_TabName));
            RibbonTabComboItems.Add(new RibbonTabComboItem("WelvaTra", "WelvaTra"));

            if (ribbonTab != null)
            {
                RibbonTabComboItems.Add(new RibbonTabComboItem(ribbonTab.Id, ribbonTab.Title));
            }

            OnPropertyChanged(nameof(RibbonTabComboItems));

            // The saved tab id selects its item; an unknown or empty setting falls back to the
            // first item, which is the plugin's own tab name.
            var comboItem = RibbonTabComboItems.FirstOrDefault(t => t.Id == Properties.Settings.Default.RibbonTab);

            this.SelectedRibbonTabComboItem = comboItem ?? RibbonTabComboItems[0];
            // Remembered so SaveSettings can tell whether the panel has to move.
            _originalRibbonId = _selectedRibbonTabComboItem?.Id ?? Properties.Resources.Ribbon_TabName;

            // Set last, so bindings that wait on IsInitialized see a filled list and a selection.
            this.IsInitialized = true;
        }

        public void SaveSettings()
        {
            //save new color scheme
            ColorSchemeSettings.SaveSettings(this.SettingsStoreInModel);

            // With no selection, the plugin's own tab name is stored.
            Properties.Settings.Default.RibbonTab = _selectedRibbonTabComboItem?.Id ?? Properties.Resources.Ribbon_TabName;
            Properties.Settings.Default.SettingsUseTemporaryView = SettingsUseTemporaryView;
            Properties.Settings.Default.SettingsStoreInModel = SettingsStoreInModel;

            // Reverses the constructor's mapping: index 0 clears the setting, 1 and 2 store the
            // built-in names, and any other index stores the typed name.
            if (_massParameterIndex == 0)
            {
                Properties.Settings.Default.MassParameterName = null;
            }
            else if (_massParameterIndex == 1)
            {
                Properties.Settings.Default.MassParameterName = "ALL_MODEL_INSTANCE_COMMENTS";
            }
            else if (_massParameterIndex == 2)
            {
                Properties.Settings.Default.MassParameterName = "ALL_MODEL_MARK";
            }
            else
            {
                Properties.Settings.Default.MassParameterName = MassParameterName;
            }

            // Saved before the panel move, so the new values are persisted even if the move
            // throws.
            Properties.Settings.Default.Save();

            // Compared case-insensitively, so only a real tab change moves the panel from the
            // original tab to the newly saved one.
            if (!Properties.Settings.Default.RibbonTab.EqualsIgnoreCase(_originalRibbonId))
            {
                RibbonManager.MoveRibbonPanel(Rooms3DPlugin.UiControlledApp, _originalRibbonId, Properties.Settings.Default.RibbonTab, Properties.Resources.Ribbon_PanelName);
            }
        }
    }
}
