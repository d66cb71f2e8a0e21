/*
 * Builds and persists per-category highlight colors for 3D rooms, then picks the color for a given
 * element. Reload creates one ItemTypeWrapper for each of Rooms, Areas, HVAC zones, MEP system
 * zones and Spaces. It combines the document's color fill schemes for that category with saved
 * choices, read from model data storage or from serialized user settings. GetColorForElement reads
 * the shared static ItemTypes list and returns either the uniform color or the scheme entry
 * matching the element's parameter value, with transparency from settings. Until Reload has run,
 * ItemTypes is empty, so every element gets the red fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using WelvaTra.Shared.Revit;
using Color = System.Drawing.Color;
using Settings = WelvaTra.Revit.Rooms3D.Properties.Settings;

namespace WelvaTra.Revit.Rooms3D
{
    #region Internals

    internal static class ColorSchemeSettings
    {
        #region Properties

        /// <summary>
        /// Built once at type initialization. Saved uniform colors are mapped back to instances
        /// from this list by their ARGB value.
        /// </summary>
        internal static List<ColorWrapper> UniformColors { get; } = LoadColors();

        internal static List<ItemTypeWrapper> ItemTypes { get; } = new List<ItemTypeWrapper>();

        #endregion

        #region Methods

        internal static void Reload()
        {
            // Without clearing, repeated reloads would append duplicates, and lookups by ItemType
            // with FirstOrDefault would keep returning the stale first entry.
            ItemTypes.Clear();

            // Fetched once and then filtered per category by CategoryId, so each wrapper only
            // offers schemes of its own category.
            var schemeWrappers = Common.GetColorSchemes(Rooms3DPlugin.Doc);

            LoadItemTypeWrapperSettings("Rooms",
                ItemType.Room,
                schemeWrappers
                    .Where(t => t.CategoryId.IntegerValue == (int) BuiltInCategory.OST_Rooms)
                    .ToList(),
                Settings.Default.ColorSettingsRooms);
            LoadItemTypeWrapperSettings("Areas",
                ItemType.Area,
                schemeWrappers
                    .Where(t => t.CategoryId.IntegerValue == (int) BuiltInCategory.OST_Areas)
                    .ToList(),
                Settings.Default.ColorSettingsAreas);
            LoadItemTypeWrapperSettings("HVAC Zones",
                ItemType.HvacZone,
                schemeWrappers
                    .Where(t => t.CategoryId.IntegerValue == (int) BuiltInCategory.OST_HVAC_Zones)
                    .ToList(),
                Settings.Default.ColorSettingsHvacZones);
            LoadItemTypeWrapperSettings("System-Zones",
                ItemType.MepSystemZone,
                schemeWrappers
                    .Where(t => t.CategoryId.IntegerValue == (int) BuiltInCategory.OST_MEPSystemZone)
                    .ToList(),
                Settings.Default.ColorSettingsMepSystemZones);
            LoadItemTypeWrapperSettings("Spaces",
                ItemType.Space,
                schemeWrappers
                    .Where(t => t.CategoryId.IntegerValue == (int) BuiltInCategory.OST_MEPSpaces)
                    .ToList(),
                Settings.Default.ColorSettingsSpaces);
        }

        /// <summary>
        /// When storing in the model, the whole list goes to the event handler command. Otherwise
        /// each category's wrapper is serialized into its own user-settings property. This method
        /// only assigns those properties.
        /// </summary>
        internal static void SaveSettings(bool storeInModel)
        {
            if (storeInModel)
            {
                SaveColorSchemeSettingsEventHandler.InvokeCommand(ItemTypes);
            }
            else
            {
                Settings.Default.ColorSettingsRooms = Util.Serialize(
                    ItemTypes.FirstOrDefault(t => t.ItemType == ItemType.Room));
                Settings.Default.ColorSettingsAreas = Util.Serialize(
                    ItemTypes.FirstOrDefault(t => t.ItemType == ItemType.Area));
                Settings.Default.ColorSettingsHvacZones = Util.Serialize(
                    ItemTypes.FirstOrDefault(t => t.ItemType == ItemType.HvacZone));
                Settings.Default.ColorSettingsMepSystemZones = Util.Serialize(
                    ItemTypes.FirstOrDefault(t => t.ItemType == ItemType.MepSystemZone));
                Settings.Default.ColorSettingsSpaces = Util.Serialize(
                    ItemTypes.FirstOrDefault(t => t.ItemType == ItemType.Space));
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Starts from defaults (scheme mode, red, no scheme), overlays any saved choice, attaches
        /// the category's schemes, resolves the selected scheme and appends the result to
        /// ItemTypes.
        /// </summary>
        private static void LoadItemTypeWrapperSettings(string name,
            ItemType itemType,
            List<Common.ColorFillSchemeWrapper> schemeWrappers,
            string savedSetting)
        {
            // The source is chosen by SettingsStoreInModel alone. When the model store is used,
            // savedSetting is ignored. Either source may yield null, which keeps the defaults.
            var typeWrapperSaved = Settings.Default.SettingsStoreInModel
                ? ColorSchemeDataStorage.GetData(Rooms3DPlugin.Doc, itemType)
                : Util.Deserialize<ItemTypeWrapper>(savedSetting);
            // SelectedSchemeId -1 together with an empty name matches no real scheme unless one
            // has that name.
            var typeWrapper = new ItemTypeWrapper
            {
                Name = name,
                ItemType = itemType,
                IsUniformColor = false,
                UniformColor = new ColorWrapper(Color.Red),
                SelectedSchemeId = -1,
                SelectedSchemeName = ""
            };
            if (typeWrapperSaved != null)
            {
                typeWrapper.SelectedSchemeId = typeWrapperSaved.SelectedSchemeId;
                typeWrapper.SelectedSchemeName = typeWrapperSaved.SelectedSchemeName;
                typeWrapper.IsUniformColor = typeWrapperSaved.IsUniformColor;
                // If the saved ARGB value matches no entry in UniformColors, UniformColor becomes
                // null, and GetColorForElement then falls back to red for this category.
                if (typeWrapperSaved.UniformColor != null)
                    typeWrapper.UniformColor = UniformColors
                        .FirstOrDefault(t => t.ColorInt == typeWrapperSaved.UniformColor.ColorInt);
            }
            else
            {
                // Swaps the default red for the UniformColors entry with the same ARGB, so the
                // default is an instance from that list.
                if (typeWrapper.UniformColor != null)
                    typeWrapper.UniformColor = UniformColors
                        .FirstOrDefault(t => t.ColorInt == typeWrapper.UniformColor.ColorInt);
            }

            typeWrapper.Schemes.AddRange(schemeWrappers);
            // Matching by Id comes first and matching by name second. The name lets a selection
            // survive when the scheme's id differs. Assigning SelectedScheme rewrites
            // SelectedSchemeId and SelectedSchemeName, so no match resets them to -1 and null.
            typeWrapper.SelectedScheme = typeWrapper.Schemes.FirstOrDefault(t => t.Id == typeWrapper.SelectedSchemeId) ?? 
                                         typeWrapper.Schemes.FirstOrDefault(t => t.Name == typeWrapper.SelectedSchemeName);
            ItemTypes.Add(typeWrapper);
        }

        private static List<ColorWrapper> LoadColors()
        {
            // Reads every public property of type Color on System.Drawing.Color, i.e. the named
            // colors such as Red or Transparent, by reflection with a null instance because they
            // are static.
            return typeof(Color).GetProperties()
                .Where(t => t.PropertyType == typeof(Color))
                .Select(t => new ColorWrapper((Color) t.GetValue(null)))
                .ToList();
        }

        #endregion

        internal static ColorWithTransparency GetColorForElement(Element element)
        {
            // Any element outside these five classes maps to Invalid, which has no wrapper, so it
            // receives the red fallback.
            var itemType = element is Room
                ? ItemType.Room
                : element is Area
                    ? ItemType.Area
                    : element is Zone
                        ? ItemType.HvacZone
                        : element is GenericZone
                            ? ItemType.MepSystemZone
                            : element is Space
                                ? ItemType.Space
                                : ItemType.Invalid;

            // Converts a percentage to the 0–255 range by truncation. For example, 50 gives 127.5,
            // stored as 127, and 100 gives 255.
            var transparency = (uint) (Settings.Default.HighlightTransparencyLevel * 255d / 100d);
            // Red with the configured transparency is returned by every early exit below.
            var result = new ColorWithTransparency(255, 0, 0, transparency);

            var typeWrapper = ItemTypes.FirstOrDefault(t => t.ItemType == itemType);
            if (typeWrapper == null) return result;

            if (typeWrapper.IsUniformColor)
            {
                if (typeWrapper.UniformColor == null) return result;
                var uniformColor = typeWrapper.UniformColor.Color;
                result = new ColorWithTransparency(uniformColor.R, uniformColor.G, uniformColor.B, transparency);
            }
            else
            {
                // No selected scheme, or a scheme without a parameter definition, leaves nothing
                // to match against.
                if (typeWrapper.SelectedScheme?.ParameterDefinition == null) return result;
                var parameter = element.get_Parameter(typeWrapper.SelectedScheme.ParameterDefinition);
                if (parameter == null || !parameter.HasValue) return result;
                Common.ColorFillSchemeEntryWrapper entry = null;
                // The match rule depends on the parameter's storage type. Doubles are compared
                // with exact equality, so a value must equal the entry's stored double bit for
                // bit. ElementId and None values are matched by their display string from
                // AsValueString against the entry's StringValue.
                switch (parameter.StorageType)
                {
                    case StorageType.String:
                        var paramStrValue = parameter.AsString();
                        entry = typeWrapper.SelectedScheme.Entries
                            .FirstOrDefault(t => t.StringValue == paramStrValue);
                        break;
                    case StorageType.Integer:
                        var paramIntValue = parameter.AsInteger();
                        entry = typeWrapper.SelectedScheme.Entries
                            .FirstOrDefault(t => t.IntegerValue == paramIntValue);

                        break;
                    case StorageType.Double:
                        var paramDoubleValue = parameter.AsDouble();
                        entry = typeWrapper.SelectedScheme.Entries
                            .FirstOrDefault(t => t.DoubleValue == paramDoubleValue);
                        break;
                    case StorageType.ElementId:
                    case StorageType.None:
                        var paramValueString = parameter.AsValueString();
                        entry = typeWrapper.SelectedScheme.Entries
                            .FirstOrDefault(t => t.StringValue == paramValueString);
                        break;
                }

                // A value absent from the scheme's entries keeps the red fallback.
                if (entry == null) return result;
                var color = entry.Color;
                result = new ColorWithTransparency(color.Red, color.Green, color.Blue, transparency);
            }

            return result;
        }
    }

    #endregion

    #region Models

    /// <summary>
    /// Only IsUniformColor, UniformColor, SelectedSchemeId and SelectedSchemeName are written by
    /// XmlSerializer. Name, ItemType and the scheme objects are rebuilt by
    /// LoadItemTypeWrapperSettings on every reload.
    /// </summary>
    [Serializable]
    public class ItemTypeWrapper : BindableBase
    {
        private bool _isUniformColor;
        private ColorWrapper _uniformColor;

        [XmlIgnore]
        public string Name { get; set; }
        
        [XmlIgnore]
        public ItemType ItemType { get; set; }

        public bool IsUniformColor
        {
            get => _isUniformColor;
            set
            {
                // Also raises change notifications for UniformColor and SelectedScheme, so
                // bindings whose state depends on the mode re-evaluate.
                if (value == _isUniformColor) return;
                _isUniformColor = value;
                OnPropertyChanged(nameof(IsUniformColor));
                OnPropertyChanged(nameof(UniformColor));
                OnPropertyChanged(nameof(SelectedScheme));
            }
        }

        public ColorWrapper UniformColor
        {
            get => _uniformColor;
            set
            {
                // This is a reference comparison, because ColorWrapper does not override equality.
                // Two wrappers of the same color still count as a change.
                if (value == _uniformColor) return;
                _uniformColor = value;
                OnPropertyChanged(nameof(UniformColor));
            }
        }

        public int SelectedSchemeId { get; set; }
        public string SelectedSchemeName { get; set; }

        [XmlIgnore]
        private Common.ColorFillSchemeWrapper _selectedScheme;

        [XmlIgnore]
        public Common.ColorFillSchemeWrapper SelectedScheme
        {
            get => _selectedScheme;
            set
            {
                if (value == _selectedScheme) return;
                _selectedScheme = value;
                // Keeps the serializable id and name in step with the live scheme object. Null
                // yields -1 and a null name.
                SelectedSchemeId = value?.Id ?? -1;
                SelectedSchemeName = value?.Name;
                OnPropertyChanged(nameof(SelectedScheme));
            }
        }

        [XmlIgnore]
        public System.Collections.ObjectModel.ObservableCollection<Common.ColorFillSchemeWrapper> Schemes { get; }
            = new System.Collections.ObjectModel.ObservableCollection<Common.ColorFillSchemeWrapper>();
    }

    /// <summary>
    /// Persisted only through ColorInt. The name and brush are display data rebuilt in code.
    /// </summary>
    [Serializable]
    public class ColorWrapper
    {
        private Color _color;

        /// <summary>
        /// Needed by XmlSerializer. Instances created this way get ColorName once ColorInt is set,
        /// but FillColor stays null, which is one reason the loader swaps them for UniformColors
        /// entries.
        /// </summary>
        public ColorWrapper() { }

        public ColorWrapper(Color color)
        {
            Color = color;
            // Named colors show their name, e.g. "Red". Other colors fall back to Color.ToString.
            ColorName = color.IsNamedColor ? color.Name : color.ToString();
            FillColor =
                new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(color.R, color.G, color.B));
        }

        /// <summary>
        /// Red serializes as 0xFFFF0000, i.e. -65536. Color.FromArgb produces a color that is not a
        /// named color, so after deserialization ColorName holds the ToString form, not "Red".
        /// </summary>
        public int ColorInt
        {
            get => _color.ToArgb();
            set => Color = Color.FromArgb(value);
        }

        [XmlIgnore]
        public Color Color
        {
            get => _color;
            set
            {
                _color = value;
                ColorName = value.IsNamedColor ? value.Name : value.ToString();
            }
        }

        [XmlIgnore]
        public string ColorName { get; set; }

        [XmlIgnore]
        public System.Windows.Media.SolidColorBrush FillColor { get; set; }
    }

    #endregion
}
