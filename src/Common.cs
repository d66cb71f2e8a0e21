/*
 * Collects Revit areas, rooms, HVAC zones, MEP system zones, spaces and walls from a document and
 * its loaded links. It also reads colour fill and area schemes into plain wrapper objects, and
 * turns spatial elements into 3D solids. The element getters pair each element with the link
 * instance it came from, or with null for host elements, and GetLinkedElements supplies the linked
 * pairs. GetGeometryObjects builds the level height table once with GetLevelHeights and passes it
 * to the area, zone and space builders. Those builders extrude boundary loops by the gap to the
 * next level, or by 1 when that gap is zero or unknown.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.DB.Mechanical;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using WelvaTra.Shared.Revit;
using MediaColor = System.Windows.Media.Color;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

namespace WelvaTra.Revit.Rooms3D
{
    /// <summary>
    /// Static helpers shared by the plugin. Every element getter catches all exceptions and returns
    /// what it has gathered so far, so callers always get a dictionary or list back and never an
    /// exception.
    /// </summary>
    public static class Common
    {
        #region Auxilliary classes

        /// <summary>
        /// Flattened, UI-friendly copy of a colour fill scheme or area scheme. GetColorSchemes
        /// fills it by reflection, so any property Revit did not expose stays at its default.
        /// </summary>
        public class ColorFillSchemeWrapper
        {
            /// <summary>
            /// Integer value of the scheme element's id.
            /// </summary>
            public int Id { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// Read by reflection from a "Title" property; null when the element has none.
            /// </summary>
            public string Title { get; set; }
            /// <summary>
            /// Combines the two names for display, for example Name "Department" and Title "Legend"
            /// give "Department [Legend]". A null Title concatenates as empty and gives "Department
            /// []".
            /// </summary>
            public string NameAndTitle { get => this.Name + " [" + this.Title + "]"; }
            /// <summary>
            /// False when the scheme exposes no readable ByRange value, because GetColorSchemes
            /// uses GetValueOrDefault.
            /// </summary>
            public bool ByRange { get; set; }
            public ElementId CategoryId { get; set; }
            /// <summary>
            /// INVALID when the category id is not a defined BuiltInCategory value. Area schemes
            /// are cast without that check.
            /// </summary>
            public BuiltInCategory BuiltInCategory { get; set; }
            /// <summary>
            /// Definition found among the parameters of sample spatial elements; null when no
            /// sample element carries it, while ParameterDefinitionId still holds the raw id.
            /// </summary>
            public InternalDefinition ParameterDefinition { get; set; }
            public ElementId ParameterDefinitionId { get; set; }
            public string ParameterDefinitionName { get; set; }
            /// <summary>
            /// Created once with the wrapper and filled through Add, so it is never null.
            /// </summary>
            public List<ColorFillSchemeEntryWrapper> Entries { get; } = new List<ColorFillSchemeEntryWrapper>();
        }

        /// <summary>
        /// One legend entry of a scheme, holding the same colour in Revit, GDI+ and WPF forms plus
        /// the value it stands for.
        /// </summary>
        public class ColorFillSchemeEntryWrapper
        {
            public Autodesk.Revit.DB.Color Color { get; set; }
            /// <summary>
            /// Opaque copy of Color, or Gray when the entry had no readable colour.
            /// </summary>
            public System.Drawing.Color ColorNative { get; set; }
            public SolidColorBrush FillColor { get; set; }
            /// <summary>
            /// "R, G, B" text such as "255, 0, 0" for any colour built from the Revit colour,
            /// because FromArgb colours are not named. Only the Gray fallback shows a name.
            /// </summary>
            public string ColorName { get; set; }
            public bool InUse { get; set; }
            public bool IsVisible { get; set; }
            /// <summary>
            /// Null when the entry exposes no StorageType property; DisplayValue then falls back to
            /// StringValue.
            /// </summary>
            public StorageType? StorageType { get; set; }
            public string StringValue { get; set; }
            public int? IntegerValue { get; set; }
            public double? DoubleValue { get; set; }
            /// <summary>
            /// Text chosen from the typed values according to StorageType; see the switch in
            /// GetColorSchemes.
            /// </summary>
            public string DisplayValue { get; set; }
        }

        #endregion

        /// <summary>
        /// Host areas map to a null link instance, and linked areas map to the link they were found
        /// through. If the link pass throws, the host part already gathered is returned.
        /// </summary>
        internal static Dictionary<Autodesk.Revit.DB.Area, RevitLinkInstance> GetAreas(Autodesk.Revit.DB.Document doc)
        {
            Dictionary<Autodesk.Revit.DB.Area, RevitLinkInstance> rs = new Dictionary<Autodesk.Revit.DB.Area, RevitLinkInstance>();
            try
            {
                if (doc is null) { return rs; }
                // Reassigns rs, so an exception here leaves the earlier empty dictionary as the
                // result.
                rs = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Areas).WhereElementIsNotElementType().Cast<Autodesk.Revit.DB.Area>().ToDictionarySafe(t => t, t => (RevitLinkInstance)null);
                IEnumerable<KeyValuePair<Autodesk.Revit.DB.Area, RevitLinkInstance>> linked = GetLinkedElements<Autodesk.Revit.DB.Area>(doc, BuiltInCategory.OST_Areas);
                // Enumerating the lazy GetLinkedElements sequence happens inside AddRange, so
                // failures in linked documents surface here and are caught below.
                rs.AddRange(linked);
                return rs;
            }
            catch (Exception)
            {
                return rs;
            }
        }

        /// <summary>
        /// Same pattern as GetAreas, for rooms: host rooms map to null, and linked rooms map to
        /// their link instance.
        /// </summary>
        internal static Dictionary<Autodesk.Revit.DB.Architecture.Room, RevitLinkInstance> GetRooms(Autodesk.Revit.DB.Document doc)
        {
            Dictionary<Autodesk.Revit.DB.Architecture.Room, RevitLinkInstance> rs = new Dictionary<Autodesk.Revit.DB.Architecture.Room, RevitLinkInstance>();
            try
            {
                if (doc is null) { return rs; }
                rs = new FilteredElementCollector(doc).WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_Rooms).Cast<Autodesk.Revit.DB.Architecture.Room>().ToDictionarySafe(t => t, t => (RevitLinkInstance)null);
                IEnumerable<KeyValuePair<Autodesk.Revit.DB.Architecture.Room, RevitLinkInstance>> linked = GetLinkedElements<Autodesk.Revit.DB.Architecture.Room>(doc, BuiltInCategory.OST_Rooms);
                rs.AddRange(linked);
                return rs;
            }
            catch (Exception)
            {
                return rs;
            }
        }

        /// <summary>
        /// Same pattern as GetAreas, for HVAC zones.
        /// </summary>
        internal static Dictionary<Zone, RevitLinkInstance> GetHvacZones(Autodesk.Revit.DB.Document doc)
        {
            Dictionary<Zone, RevitLinkInstance> rs = new Dictionary<Zone, RevitLinkInstance>();
            try
            {
                if (doc is null) { return rs; }
                rs = new FilteredElementCollector(doc).WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_HVAC_Zones).Cast<Zone>().ToDictionarySafe(t => t, t => (RevitLinkInstance)null);
                IEnumerable<KeyValuePair<Zone, RevitLinkInstance>> linked = GetLinkedElements<Zone>(doc, BuiltInCategory.OST_HVAC_Zones);
                rs.AddRange(linked);
                return rs;
            }
            catch (Exception)
            {
                return rs;
            }
        }


        /// <summary>
        /// Same pattern as GetAreas, for MEP system zones read as GenericZone.
        /// </summary>
        internal static Dictionary<GenericZone, RevitLinkInstance> GetMepSystemZones(Autodesk.Revit.DB.Document doc)
        {
            Dictionary<GenericZone, RevitLinkInstance> rs = new Dictionary<GenericZone, RevitLinkInstance>();
            try
            {
                if (doc is null) { return rs; }
                rs = new FilteredElementCollector(doc).WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_MEPSystemZone).Cast<GenericZone>().ToDictionarySafe(t => t, t => (RevitLinkInstance)null);
                IEnumerable<KeyValuePair<GenericZone, RevitLinkInstance>> linked = GetLinkedElements<GenericZone>(doc, BuiltInCategory.OST_MEPSystemZone);
                rs.AddRange(linked);
                return rs;
            }
            catch (Exception)
            {
                return rs;
            }
        }


        /// <summary>
        /// Same pattern as GetAreas, for MEP spaces.
        /// </summary>
        internal static Dictionary<Autodesk.Revit.DB.Mechanical.Space, RevitLinkInstance> GetSpaces(Autodesk.Revit.DB.Document doc)
        {
            Dictionary<Autodesk.Revit.DB.Mechanical.Space, RevitLinkInstance> rs = new Dictionary<Autodesk.Revit.DB.Mechanical.Space, RevitLinkInstance>();
            try
            {
                if (doc is null) { return rs; }
                rs = new FilteredElementCollector(doc).WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_MEPSpaces).Cast<Autodesk.Revit.DB.Mechanical.Space>().ToDictionarySafe(t => t, t => (RevitLinkInstance)null);
                IEnumerable<KeyValuePair<Autodesk.Revit.DB.Mechanical.Space, RevitLinkInstance>> linked = GetLinkedElements<Autodesk.Revit.DB.Mechanical.Space>(doc, BuiltInCategory.OST_MEPSpaces);
                rs.AddRange(linked);
                return rs;
            }
            catch (Exception)
            {
                return rs;
            }
        }

        /// <summary>
        /// Same pattern as GetAreas, for walls.
        /// </summary>
        internal static Dictionary<Autodesk.Revit.DB.Wall, RevitLinkInstance> GetWalls(Autodesk.Revit.DB.Document doc)
        {
            Dictionary<Autodesk.Revit.DB.Wall, RevitLinkInstance> rs = new Dictionary<Autodesk.Revit.DB.Wall, RevitLinkInstance>();
            try
            {
                if (doc is null) { return rs; }
                rs = new FilteredElementCollector(doc).WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_Walls).Cast<Autodesk.Revit.DB.Wall>().ToDictionarySafe(t => t, t => (RevitLinkInstance)null);
                IEnumerable<KeyValuePair<Autodesk.Revit.DB.Wall, RevitLinkInstance>> linked = GetLinkedElements<Autodesk.Revit.DB.Wall>(doc, BuiltInCategory.OST_Walls);
                rs.AddRange(linked);
                return rs;
            }
            catch (Exception)
            {
                return rs;
            }
        }

        /// <summary>
        /// Maps each level id to the vertical gap up to the next level above, in internal units.
        /// For example, levels at elevations 0, 10 and 22 give 10, 12 and 0. The topmost level
        /// always gets 0, which the solid builders replace with 1.
        /// </summary>
        internal static Dictionary<ElementId, double> GetLevelHeights(Autodesk.Revit.DB.Document doc)
        {
            Dictionary<ElementId, double> rs = new Dictionary<ElementId, double>();
            try
            {
                if (doc is null) { return rs; }
                // Sorting by elevation makes "next in the list" mean "next level up", whatever
                // order the collector returns.
                List<Autodesk.Revit.DB.Level> levels = new FilteredElementCollector(doc).WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_Levels).Cast<Autodesk.Revit.DB.Level>().OrderBy(t => t.Elevation).ToList();
                for (int i = 0; i < levels.Count; i++)
                {
                    if (i < levels.Count - 1)
                    {
                        rs.AddSafe(levels[i].Id, levels[i + 1].Elevation - levels[i].Elevation);
                    }
                    else
                    {
                        rs.AddSafe(levels[i].Id, 0);
                    }
                }
                return rs;
            }
            catch (Exception)
            {
                return rs;
            }
        }

        /// <summary>
        /// Iterator that yields each element of the category found in every loaded link, paired
        /// with the link instance. Because it is lazy, the null check and all collector work run
        /// only when the caller enumerates it. If one linked document is placed by several
        /// instances, its elements are yielded once per instance.
        /// </summary>
        internal static IEnumerable<KeyValuePair<T, RevitLinkInstance>> GetLinkedElements<T>(Autodesk.Revit.DB.Document doc, BuiltInCategory builtInCategory)
        {
            if (doc is null)
            {
                yield break;
            }

            IEnumerable<RevitLinkInstance> linkInstances = new FilteredElementCollector(doc).WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_RvtLinks).Cast<RevitLinkInstance>().Where(t => t != null);
            foreach (RevitLinkInstance linkInstance in linkInstances)
            {
                Autodesk.Revit.DB.Document linkDocument = linkInstance.GetLinkDocument();
                // Unloaded links have no document and are skipped.
                if (linkDocument is null) { continue; }
                IEnumerable<T> elements = new FilteredElementCollector(linkDocument).WhereElementIsNotElementType().OfCategory(builtInCategory).Cast<T>();
                foreach (T element in elements)
                {
                    yield return new KeyValuePair<T, RevitLinkInstance>(element, linkInstance);
                }
            }
        }

        /// <summary>
        /// Builds one wrapper per colour fill scheme and area scheme, with entries, by reading
        /// Revit properties and methods through reflection. Unlike the other getters, any exception
        /// discards the partial work and returns an empty list.
        /// </summary>
        internal static List<ColorFillSchemeWrapper> GetColorSchemes(Autodesk.Revit.DB.Document doc)
        {
            List<ColorFillSchemeWrapper> rs = new List<ColorFillSchemeWrapper>();
            try
            {
                if (doc is null) { return new List<ColorFillSchemeWrapper>(); }
                // Includes non-public instance members, so properties and methods that the public
                // API does not show can also be found by name.
                BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
                // One sample element per spatial category, used only to harvest parameter
                // definitions. A category with no elements contributes none.
                Area area = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Areas).FirstElement() as Area;
                Element roomElement = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Rooms).FirstElement();
                Zone zone = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_HVAC_Zones).FirstElement() as Zone;
                Element genericZone = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_MEPSystemZone).FirstElement();
                Autodesk.Revit.DB.Mechanical.Space space = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_MEPSpaces).FirstElement() as Autodesk.Revit.DB.Mechanical.Space;

                List<InternalDefinition> areaParameters = area?.Parameters?.Cast<Parameter>().Select(t => t.Definition as InternalDefinition).Where(t => t != null).ToList() ?? new List<InternalDefinition>();
                List<InternalDefinition> roomParameters = roomElement?.Parameters?.Cast<Parameter>().Select(t => t.Definition as InternalDefinition).Where(t => t != null).ToList() ?? new List<InternalDefinition>();
                List<InternalDefinition> hvacZoneParameters = zone?.Parameters?.Cast<Parameter>().Select(t => t.Definition as InternalDefinition).Where(t => t != null).ToList() ?? new List<InternalDefinition>();
                List<InternalDefinition> mepZoneParameters = genericZone?.Parameters?.Cast<Parameter>().Select(t => t.Definition as InternalDefinition).Where(t => t != null).ToList() ?? new List<InternalDefinition>();
                List<InternalDefinition> spaceParameters = space?.Parameters?.Cast<Parameter>().Select(t => t.Definition as InternalDefinition).Where(t => t != null).ToList() ?? new List<InternalDefinition>();
                // Union drops repeats by default equality. The merged list lets a scheme's
                // parameter id be resolved to a definition whatever category the scheme targets.
                List<InternalDefinition> internalDefinitions = areaParameters.Union(roomParameters).Union(hvacZoneParameters).Union(mepZoneParameters).Union(spaceParameters).ToList();

                // Document display units, used later to format numeric entry values.
                Autodesk.Revit.DB.Units units = doc.GetUnits();

                List<Element> colorFillSchemes = new FilteredElementCollector(doc).WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_ColorFillSchema).ToList();
                List<Element> areaSchemes = new FilteredElementCollector(doc).WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_AreaSchemes).ToList();

                // Element ids are unique across the two categories, so the union only merges the
                // lists. Schemes come first from colour fill, then area schemes.
                foreach (Element element in colorFillSchemes.Union(areaSchemes).ToList())
                {
                    Type type = element.GetType();
                    int id = element.Id.IntegerValue;
                    string name = element.Name;
                    // Each reflective read yields null when the member is missing or of another
                    // type, and these nulls become defaults in the wrapper.
                    string title = type.GetProperty("Title", bindingFlags)?.GetValue(element) as string;
                    bool? byRange = type.GetProperty("ByRange", bindingFlags)?.GetValue(element) as bool?;
                    ElementId categoryId;
                    BuiltInCategory builtInCategory;
                    // Area schemes take their category from the element's own Category. Other
                    // schemes expose a CategoryId member read by reflection.
                    if (element is AreaScheme areaScheme)
                    {
                        categoryId = areaScheme.Category.Id;
                        builtInCategory = (BuiltInCategory)categoryId.IntegerValue;
                    }
                    else
                    {
                        categoryId = type.GetProperty("CategoryId", bindingFlags)?.GetValue(element) as ElementId;
                        // Enum.IsDefined guards the cast, so an id that matches no BuiltInCategory
                        // becomes INVALID.
                        builtInCategory = Enum.IsDefined(typeof(BuiltInCategory), categoryId.IntegerValue) ? (BuiltInCategory)categoryId.IntegerValue : BuiltInCategory.INVALID;
                    }
                    ElementId parameterDefinitionId = type.GetProperty("ParameterDefinition", bindingFlags)?.GetValue(element) as ElementId;
                    // Matches on ElementId equality. This is null when the id is missing or when
                    // no sample element had that parameter.
                    InternalDefinition internalDefinition = internalDefinitions.FirstOrDefault(t => t.Id == parameterDefinitionId);

                    ColorFillSchemeWrapper colorFillSchemeWrapper = new ColorFillSchemeWrapper();
                    colorFillSchemeWrapper.Id = id;
                    colorFillSchemeWrapper.Name = name;
                    colorFillSchemeWrapper.Title = title;
                    colorFillSchemeWrapper.ByRange = byRange.GetValueOrDefault();
                    colorFillSchemeWrapper.CategoryId = categoryId;
                    colorFillSchemeWrapper.BuiltInCategory = builtInCategory;
                    colorFillSchemeWrapper.ParameterDefinition = internalDefinition;
                    colorFillSchemeWrapper.ParameterDefinitionId = parameterDefinitionId;
                    colorFillSchemeWrapper.ParameterDefinitionName = internalDefinition?.Name;

                    // Entries are read as a non-generic IList. When the method is missing or
                    // returns something else, an empty list is used and the scheme gets no
                    // entries.
                    IList colorSchemeEntries = (type.GetMethod("GetEntries", bindingFlags)?.Invoke(element, Array.Empty<object>()) as IList) ?? new List<object>();
                    foreach (object colorSchemeEntry in colorSchemeEntries)
                    {
                        // Revit Color
                        object colorObject = colorSchemeEntry?.GetType()?.GetProperty("Color", bindingFlags)?.GetValue(colorSchemeEntry);
                        Autodesk.Revit.DB.Color revitColor = colorObject as Autodesk.Revit.DB.Color;
                        // Alpha is forced to 255, so the native colour is opaque. A missing Revit
                        // colour shows as Gray.
                        System.Drawing.Color systemColorNative = revitColor is null ? System.Drawing.Color.Gray : System.Drawing.Color.FromArgb(255, revitColor.Red, revitColor.Green, revitColor.Blue);
                        // The WPF brush is built from the same channels, or is a default brush
                        // when there is no colour.
                        SolidColorBrush systemColorFill = revitColor is null ? new SolidColorBrush() : new SolidColorBrush(MediaColor.FromRgb(revitColor.Red, revitColor.Green, revitColor.Blue));
                        // Color Properties
                        bool? inUse = colorSchemeEntry?.GetType()?.GetProperty("InUse", bindingFlags)?.GetValue(colorSchemeEntry) as bool?;
                        bool? isVisible = colorSchemeEntry?.GetType()?.GetProperty("IsVisible", bindingFlags)?.GetValue(colorSchemeEntry) as bool?;
                        StorageType? storageType = colorSchemeEntry?.GetType()?.GetProperty("StorageType", bindingFlags)?.GetValue(colorSchemeEntry) as StorageType?;
                        string stringValue = colorSchemeEntry?.GetType()?.GetMethod("GetStringValue", bindingFlags)?.Invoke(colorSchemeEntry, Array.Empty<object>()) as string;
                        int? integerValue = colorSchemeEntry?.GetType()?.GetMethod("GetIntegerValue", bindingFlags)?.Invoke(colorSchemeEntry, Array.Empty<object>()) as int?;
                        double? doubleValue = colorSchemeEntry?.GetType()?.GetMethod("GetDoubleValue", bindingFlags)?.Invoke(colorSchemeEntry, Array.Empty<object>()) as double?;

                        ColorFillSchemeEntryWrapper colorFillSchemeEntryWrapper = new ColorFillSchemeEntryWrapper();
                        colorFillSchemeEntryWrapper.Color = revitColor;
                        colorFillSchemeEntryWrapper.ColorNative = systemColorNative;
                        // Since FromArgb colours are never named, a red entry gives "255, 0, 0".
                        // Only the Gray fallback prints "Gray".
                        colorFillSchemeEntryWrapper.ColorName = systemColorNative.IsNamedColor ? systemColorNative.Name : $"{systemColorNative.R}, {systemColorNative.G}, {systemColorNative.B}";
                        colorFillSchemeEntryWrapper.FillColor = systemColorFill;
                        colorFillSchemeEntryWrapper.InUse = inUse.GetValueOrDefault();
                        colorFillSchemeEntryWrapper.IsVisible = isVisible.GetValueOrDefault();
                        colorFillSchemeEntryWrapper.StorageType = storageType;
                        colorFillSchemeEntryWrapper.StringValue = stringValue;
                        colorFillSchemeEntryWrapper.IntegerValue = integerValue;
                        colorFillSchemeEntryWrapper.DoubleValue = doubleValue;
                        // Without a storage type, the string form is the only thing to show.
                        if (storageType is null)
                        {
                            colorFillSchemeEntryWrapper.DisplayValue = stringValue;
                        }
                        else
                        {
                            switch (storageType.Value)
                            {
                                case StorageType.None:
                                    colorFillSchemeEntryWrapper.DisplayValue = stringValue;
                                    break;
                                case StorageType.String:
                                    colorFillSchemeEntryWrapper.DisplayValue = stringValue;
                                    break;
                                // Doubles are stored in Revit internal units and need the
                                // parameter's spec to convert. For example, 3.28084 internal feet
                                // in a document showing metres becomes 1.0 and prints "1" with
                                // "N0". In millimetres it prints "1,000" under a culture that
                                // groups with commas.
                                case StorageType.Double:
                                    if (doubleValue != null && internalDefinition != null)
                                    {
                                        // The unit comes from the document's format options for
                                        // the definition's spec, so it follows the project's unit
                                        // settings.
                                        ForgeTypeId unitType = units.GetFormatOptions(internalDefinition.GetSpecTypeId()).GetUnitTypeId();
                                        colorFillSchemeEntryWrapper.DisplayValue = UnitUtils.ConvertFromInternalUnits(doubleValue.Value, unitType).ToString("N0");
                                    }
                                    else
                                    {
                                        colorFillSchemeEntryWrapper.DisplayValue = stringValue;
                                    }
                                    break;
                                case StorageType.Integer:
                                    // Null when the integer read failed, leaving DisplayValue
                                    // null.
                                    colorFillSchemeEntryWrapper.DisplayValue = integerValue?.ToString();
                                    break;
                                case StorageType.ElementId:
                                    colorFillSchemeEntryWrapper.DisplayValue = stringValue;
                                    break;
                                // Any other storage type leaves DisplayValue null.
                                default:
                                    break;
                            }
                        }

                        colorFillSchemeWrapper.Entries.Add(colorFillSchemeEntryWrapper);
                    }

                    rs.Add(colorFillSchemeWrapper);
                }

                return rs;
            }
            catch (Exception)
            {
                return new List<ColorFillSchemeWrapper>();
            }
        }

        /// <summary>
        /// Returns the first writable string parameter with this name on the element; if there is
        /// none, it searches the element's type the same way. Read-only or non-string parameters on
        /// the instance are skipped, not returned. Recursion stops when no type element is found.
        /// </summary>
        internal static Parameter GetParameter(Autodesk.Revit.DB.Document doc, Element element, string parameterName)
        {
            if (doc is null || element is null || string.IsNullOrEmpty(parameterName)) { return null; }
            IList<Parameter> parameters = element.GetParameters(parameterName);
            if (parameters != null)
            {
                Parameter para = parameters.FirstOrDefault(t => !t.IsReadOnly && t.StorageType == StorageType.String);
                if (para != null) { return para; }
            }
            ElementId typeId = element.GetTypeId();
            if (typeId == null) { return null; }
            Parameter result = null;
            Element elementType = doc.GetElement(typeId);
            // Recurses on the type element, whose own type lookup ends the chain when it finds no
            // element.
            if (elementType != null) { result = GetParameter(doc, elementType, parameterName); }
            return result;
        }

        /// <summary>
        /// Unlike the name overload, this returns whatever parameter has the GUID, read-only or not
        /// and of any storage type. It falls back to the element's type.
        /// </summary>
        internal static Parameter GetParameter(Autodesk.Revit.DB.Document doc, Element element, Guid parameterGuid)
        {
            if (doc is null || element is null) { return null; }
            Parameter para = element.get_Parameter(parameterGuid);
            if (para != null) { return para; }
            ElementId typeId = element.GetTypeId();
            if (typeId == null) { return null; }
            Element elementType = doc.GetElement(typeId);
            if (elementType != null) { para = GetParameter(doc, elementType, parameterGuid); }
            return para;
        }

        /// <summary>
        /// Returns the Name only for the five spatial kinds the plugin handles. Any other element,
        /// a deleted element or a null item gives null.
        /// </summary>
        internal static string GetItemName(ItemBase item)
        {
            Element element = item?.Element;
            // IsValidObject is false once the element was deleted or its document closed, and
            // reading it then would throw.
            if (element is null || !element.IsValidObject) { return null; }
            if (element is Area area) { return area.Name; }
            if (element is Zone hvacZone) { return hvacZone.Name; }
            if (element is GenericZone mepZone) { return mepZone.Name; }
            if (element is Autodesk.Revit.DB.Mechanical.Space space) { return space.Name; }
            if (element is Autodesk.Revit.DB.Architecture.Room room) { return room.Name; }
            return null;
        }

        /// <summary>
        /// Treats null as demolished, so callers can drop missing elements and demolished ones with
        /// one test. An element counts as demolished when its demolished phase holds a real id.
        /// </summary>
        internal static bool IsElementDemolished(Element element)
        {
            return element is null || (element.DemolishedPhaseId != null && element.DemolishedPhaseId != ElementId.InvalidElementId);
        }

        /// <summary>
        /// Several parameters can share a display name. This returns the first string one whose
        /// value has non-whitespace text, skipping empty ones, or null when none qualifies.
        /// </summary>
        internal static string GetParameterValueString(Element element, string paramName)
        {
            if (element is null || !element.IsValidObject) { return null; }
            IList<Parameter> parameters = element.GetParameters(paramName);
            if (parameters is null || parameters.Count == 0) { return null; }
            foreach (Parameter parameter in parameters)
            {
                if (parameter.StorageType == StorageType.String && !string.IsNullOrWhiteSpace(parameter.AsString())) { return parameter.AsString(); }
            }
            return null;
        }

        /// <summary>
        /// Looks up one parameter by GUID and returns its text only if it is a string parameter
        /// with non-whitespace content.
        /// </summary>
        internal static string GetParameterValueString(Element element, Guid paramGuid)
        {
            if (element is null || !element.IsValidObject) { return null; }
            Parameter parameter = element.get_Parameter(paramGuid);
            if (parameter != null && parameter.StorageType == StorageType.String && !string.IsNullOrWhiteSpace(parameter.AsString())) { return parameter.AsString(); }
            return null;
        }

        /// <summary>
        /// Returns the first same-named parameter that has a value and integer or double storage.
        /// Integers are widened to double, and doubles stay in Revit internal units. ElementId and
        /// string parameters are ignored.
        /// </summary>
        internal static double? GetParameterValueNumber(Element element, string paramName)
        {
            if (element is null || !element.IsValidObject) { return null; }
            IList<Parameter> parameters = element.GetParameters(paramName);
            if (parameters is null || parameters.Count == 0) { return null; }
            foreach (Parameter parameter in parameters)
            {
                if (parameter.HasValue && (parameter.StorageType == StorageType.Integer || parameter.StorageType == StorageType.Double)) { return parameter.StorageType == StorageType.Integer ? parameter.AsInteger() : parameter.AsDouble(); }
            }
            return null;
        }

        /// <summary>
        /// GUID form of the numeric read, with the same storage and unit rules.
        /// </summary>
        internal static double? GetParameterValueNumber(Element element, Guid paramGuid)
        {
            if (element is null || !element.IsValidObject) { return null; }
            Parameter parameter = element.get_Parameter(paramGuid);
            if (parameter != null && parameter.HasValue && (parameter.StorageType == StorageType.Integer || parameter.StorageType == StorageType.Double)) { return parameter.StorageType == StorageType.Integer ? parameter.AsInteger() : parameter.AsDouble(); }
            return null;
        }

        /// <summary>
        /// Turns each item's element into one or more solids keyed by item. levelHeights is filled
        /// before the empty check, so the out value is always set even when there are no items.
        /// Items whose element is none of the five spatial kinds, or whose solid has no bounding
        /// box, are left out.
        /// </summary>
        internal static Dictionary<ItemBase, GeometryObject> GetGeometryObjects(List<ItemBase> items, out Dictionary<ElementId, double> levelHeights)
        {
            Dictionary<ItemBase, GeometryObject> rs = new Dictionary<ItemBase, GeometryObject>();
            // Heights come from the plugin's current document. Level ids taken from a linked
            // element are looked up in this same table, and an id with no entry gives height 1 in
            // the builders.
            levelHeights = Common.GetLevelHeights(Rooms3DPlugin.Doc);
            if (items is null || items.Count == 0) { return rs; }
            foreach (ItemBase item in items)
            {
                Element element = item.Element;
                if (element != null)
                {
                    if (element is Autodesk.Revit.DB.Area area)
                    {
                        Autodesk.Revit.DB.Solid solid = Common.CreateSolidFromArea(area, levelHeights);
                        // A solid without a bounding box is treated as unusable and not added.
                        if (solid?.GetBoundingBox() != null) { rs.AddSafe(item, solid); }
                    }
                    else if (element is Zone hvacZone)
                    {
                        Autodesk.Revit.DB.Solid solid = Common.CreateSolidFromZone(hvacZone, levelHeights);
                        if (solid?.GetBoundingBox() != null) { rs.AddSafe(item, solid); }
                    }
                    else if (element is GenericZone mepZone)
                    {
                        Autodesk.Revit.DB.Solid solid = Common.CreateSolidFromGenericZone(mepZone, levelHeights);
                        if (solid?.GetBoundingBox() != null) { rs.AddSafe(item, solid); }
                    }
                    else if (element is Autodesk.Revit.DB.Mechanical.Space space)
                    {
                        Autodesk.Revit.DB.Solid solid = Common.CreateSolidFromSpace(space, levelHeights);
                        if (solid?.GetBoundingBox() != null) { rs.AddSafe(item, solid); }
                    }
                    else if (element is Autodesk.Revit.DB.Architecture.Room room)
                    {
                        // Rooms can produce several solids, all passed to AddSafe under the same
                        // item key.
                        IEnumerable<Autodesk.Revit.DB.Solid> solids = Common.CreateSolidsFromRoom(room, levelHeights);
                        foreach (Autodesk.Revit.DB.Solid solid in solids ?? Enumerable.Empty<Autodesk.Revit.DB.Solid>())
                        {
                            if (solid?.GetBoundingBox() != null) { rs.AddSafe(item, solid); }
                        }
                    }
                }
            }
            return rs;
        }

        /// <summary>
        /// Extrudes the area's boundary loops straight up by the level gap. When the level is
        /// missing, the gap is unknown, or the level is topmost, the height is 1 internal unit.
        /// </summary>
        internal static Autodesk.Revit.DB.Solid CreateSolidFromArea(Autodesk.Revit.DB.Area area, Dictionary<ElementId, double> levelHeights)
        {
            if (area is null) { return null; }
            double height = 0;
            // TryGetValue writes 0 when the level is not in the table. A null table skips the call
            // and also leaves 0.
            if (area.Level != null) { levelHeights?.TryGetValue(area.Level.Id, out height); }
            if (height == 0) { height = 1; }
            List<CurveLoop> curveLoops = new List<CurveLoop>();
            // Center places the boundary on wall centre lines, and StoreFreeBoundaryFaces keeps
            // boundaries that have no bounding element.
            SpatialElementBoundaryOptions options = new SpatialElementBoundaryOptions() { StoreFreeBoundaryFaces = true, SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Center };
            IList<IList<BoundarySegment>> boundarySegments = area.GetBoundarySegments(options);
            if (boundarySegments is null) { return null; }
            // Each inner list is one closed boundary, the outer one or a hole, and becomes one
            // curve loop of the extrusion.
            foreach (IList<BoundarySegment> boundarySegment in boundarySegments)
            {
                List<Curve> curves = new List<Curve>();
                foreach (BoundarySegment boundary in boundarySegment)
                {
                    curves.Add(boundary.GetCurve());
                }
                CurveLoop curveLoop = CurveLoop.Create(curves);
                curveLoops.Add(curveLoop);
            }
            // The identity transform leaves the extruded geometry where the boundary curves lie.
            return SolidUtils.CreateTransformed(GeometryCreationUtilities.CreateExtrusionGeometry(curveLoops, XYZ.BasisZ, height), Transform.Identity);
        }

        /// <summary>
        /// Uses the room's own closed shell rather than extruding a boundary, so the room's real
        /// height and shape are kept.
        /// </summary>
        internal static List<Autodesk.Revit.DB.Solid> CreateSolidsFromRoom(Autodesk.Revit.DB.Architecture.Room room, Dictionary<ElementId, double> levelHeights)
        {
            if (room is null) { return null; }

            GeometryElement geo = room.ClosedShell;
            if (geo is null) { return null; }

            // Solids at or below this volume, in cubic internal units, are taken as empty shells
            // and skipped.
            const double minimumVolume = 0.000005D;
            List<Autodesk.Revit.DB.Solid> solids = new List<Autodesk.Revit.DB.Solid>();
            foreach (GeometryObject item in geo)
            {
                // Direct solids are cloned before they are returned.
                if (item is Autodesk.Revit.DB.Solid roomSolid && minimumVolume < roomSolid.Volume) { solids.Add(SolidUtils.Clone(roomSolid)); }
                else if (item is GeometryInstance geometryInstance && geometryInstance.SymbolGeometry is not null)
                {
                    GeometryElement geoElement = geometryInstance.GetInstanceGeometry();
                    if (geoElement is not null) { foreach (Autodesk.Revit.DB.Solid solid in geoElement.OfType<Autodesk.Revit.DB.Solid>()) { solids.Add(solid); } }
                }
            }
            return solids;
        }

        /// <summary>
        /// Builds an extrusion from the HVAC zone's boundary curves, lifted to the level elevation.
        /// Consecutive curves stay in one loop while they touch, and a break starts a new loop.
        /// </summary>
        internal static Autodesk.Revit.DB.Solid CreateSolidFromZone(Zone zone, Dictionary<ElementId, double> levelHeights)
        {
            if (zone?.Boundary is null) { return null; }
            double height = 0;
            double elevation = 0;
            if (zone.LevelId != null)
            {
                levelHeights?.TryGetValue(zone.LevelId, out height);
                // Elevation stays 0 when the level id resolves to no Level, and the final
                // translation then does nothing.
                if (zone.Document.GetElement(zone.LevelId) is Autodesk.Revit.DB.Level level) { elevation = level.Elevation; }
            }
            if (height == 0) { height = 1; }
            // Endpoint tolerance per coordinate, in internal units, for deciding that two curves
            // touch.
            double acceptableGap = 0.000005d;
            CurveLoop curveLoop = new CurveLoop();
            List<CurveLoop> curveLoops = new List<CurveLoop>() { curveLoop };
            List<Curve> curves = zone.Boundary?.Cast<Curve>()?.ToList();
            for (int i = 0; i < curves.Count; i++)
            {
                curveLoop.Append(curves[i]);
                // The last curve has no successor to compare with.
                if (i == curves.Count - 1) { break; }
                XYZ start1 = curves[i].GetEndPoint(0);
                XYZ end1 = curves[i].GetEndPoint(1);
                XYZ start2 = curves[i + 1].GetEndPoint(0);
                XYZ end2 = curves[i + 1].GetEndPoint(1);
                // A new loop starts only when the curves meet neither end-to-start nor
                // start-to-end. For a square c0..c3 followed by c4 elsewhere, the test at i = 3
                // fails both ways and c4 opens a second loop.
                if (Math.Abs(end1.X - start2.X) > acceptableGap || Math.Abs(end1.Y - start2.Y) > acceptableGap || Math.Abs(end1.Z - start2.Z) > acceptableGap)
                {
                    if (Math.Abs(start1.X - end2.X) > acceptableGap || Math.Abs(start1.Y - end2.Y) > acceptableGap || Math.Abs(start1.Z - end2.Z) > acceptableGap)
                    {
                        curveLoop = new CurveLoop();
                        curveLoops.Add(curveLoop);
                    }
                }
            }
            // The extrusion is moved up by the level elevation.
            return SolidUtils.CreateTransformed(GeometryCreationUtilities.CreateExtrusionGeometry(curveLoops, XYZ.BasisZ, height), Transform.CreateTranslation(new XYZ(0, 0, elevation)));
        }

        /// <summary>
        /// Reads the MEP system zone's solids from its geometry and re-extrudes them. Loops of
        /// faces whose Area is negative are subtracted from the extrusion of all other loops.
        /// Height follows the level gap, falling back to 1.
        /// </summary>
        internal static Autodesk.Revit.DB.Solid CreateSolidFromGenericZone(GenericZone zone, Dictionary<ElementId, double> levelHeights)
        {
            if (zone?.GetBoundaries() is null) { return null; }
            double height = 0;
            if (zone.LevelId != null) { levelHeights?.TryGetValue(zone.LevelId, out height); }
            if (height == 0) { height = 1; }

            Options options = new Options() { ComputeReferences = true, IncludeNonVisibleObjects = true };
            // Uses the last active view only when it belongs to the zone's document, since
            // geometry options need a view from the same document.
            if (options.View == null)
            {
                if (Equals(Rooms3DPlugin.LastActiveView?.Document, zone.Document)) { options.View = Rooms3DPlugin.LastActiveView; }
            }
            List<Autodesk.Revit.DB.Solid> solids = zone.get_Geometry(options).OfType<Autodesk.Revit.DB.Solid>().ToList();
            if (solids.Count == 0) { return null; }

            List<CurveLoop> curveLoops = new List<CurveLoop>();
            List<List<CurveLoop>> curveLoopsInternal = new List<List<CurveLoop>>();
            foreach (Autodesk.Revit.DB.Solid solid in solids)
            {
                PlanarFace planarFace = solid.Faces.OfType<PlanarFace>().FirstOrDefault();
                // One solid without any planar face makes the whole zone give null.
                if (planarFace is null) { return null; }
                // The sign of the first planar face's Area decides whether all its edge loops are
                // outer loops or are kept as a group to subtract.
                bool reverseCurve = planarFace.Area < 0;
                List<CurveLoop> curveLoopsSub = new List<CurveLoop>();
                foreach (EdgeArray edgeArray in planarFace.EdgeLoops)
                {
                    CurveLoop curveLoop = CurveLoop.Create(edgeArray.Cast<Edge>().Select(t => t.AsCurve()).ToList());
                    if (!reverseCurve) { curveLoops.Add(curveLoop); }
                    else { curveLoopsSub.Add(curveLoop); }
                }
                if (curveLoopsSub.Count != 0) { curveLoopsInternal.Add(curveLoopsSub); }
            }

            // All outer loops from every solid are extruded together as one body.
            Autodesk.Revit.DB.Solid solidFinal = GeometryCreationUtilities.CreateExtrusionGeometry(curveLoops, XYZ.BasisZ, height);
            if (curveLoopsInternal.Count != 0)
            {
                foreach (List<CurveLoop> curveLoopsSub in curveLoopsInternal)
                {
                    Autodesk.Revit.DB.Solid solid = GeometryCreationUtilities.CreateExtrusionGeometry(curveLoopsSub, XYZ.BasisZ, height);
                    // Each group of loops is extruded to the same height and cut out in turn.
                    solidFinal = BooleanOperationsUtils.ExecuteBooleanOperation(solidFinal, solid, BooleanOperationsType.Difference);
                }
            }

            return SolidUtils.CreateTransformed(solidFinal, Transform.Identity);
        }

        /// <summary>
        /// Extrudes a space's boundary by the level gap, or by 1 when no usable gap exists. The
        /// first boundary list is taken as the outer outline, and every later list is cut out as a
        /// separate hole.
        /// </summary>
        internal static Autodesk.Revit.DB.Solid CreateSolidFromSpace(Autodesk.Revit.DB.Mechanical.Space space, Dictionary<ElementId, double> levelHeights)
        {
            if (space is null) { return null; }
            double height = 0;
            if (space.Level != null) { levelHeights?.TryGetValue(space.Level.Id, out height); }
            if (height == 0) { height = 1; }

            List<CurveLoop> curveLoops = new List<CurveLoop>();
            List<List<CurveLoop>> curveLoopsInternal = new List<List<CurveLoop>>();

            SpatialElementBoundaryOptions options = new SpatialElementBoundaryOptions() { StoreFreeBoundaryFaces = true, SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Center };
            IList<IList<BoundarySegment>> boundarySegments = space.GetBoundarySegments(options);
            if (boundarySegments is null) { return null; }
            // Boundary order decides the role: a space with one column gives two lists, and the
            // second becomes a hole.
            bool isOuterBoundary = true;
            foreach (IList<BoundarySegment> boundarySegment in boundarySegments)
            {
                List<Curve> curves = new List<Curve>();
                foreach (BoundarySegment boundary in boundarySegment)
                {
                    Curve curve = boundary.GetCurve();
                    curves.Add(curve);
                }
                CurveLoop curveLoop = CurveLoop.Create(curves);
                if (isOuterBoundary) { curveLoops.Add(curveLoop); }
                else { curveLoopsInternal.Add(new List<CurveLoop>() { curveLoop }); }
                isOuterBoundary = false;
            }

            // Only the first loop is extruded here, and holes are removed afterwards.
            Autodesk.Revit.DB.Solid solidFinal = GeometryCreationUtilities.CreateExtrusionGeometry(curveLoops, XYZ.BasisZ, height);

            if (curveLoopsInternal.Count != 0)
            {
                foreach (List<CurveLoop> curveLoopsSub in curveLoopsInternal)
                {
                    Autodesk.Revit.DB.Solid solid = GeometryCreationUtilities.CreateExtrusionGeometry(curveLoopsSub, XYZ.BasisZ, height);
                    // Each hole is extruded to the same height and subtracted in the order the
                    // boundaries were returned.
                    solidFinal = BooleanOperationsUtils.ExecuteBooleanOperation(solidFinal, solid, BooleanOperationsType.Difference);
                }
            }

            return SolidUtils.CreateTransformed(solidFinal, Transform.Identity);
        }

        /// <summary>
        /// Opens the settings dialog modally over the Revit window. The browser data reloads only
        /// when the dialog returns true, auto-update is on, and the browser palette is visible.
        /// </summary>
        internal static void ShowSettingsForm(WindowHandle hWndRevit)
        {
            SettingsForm form = new SettingsForm(hWndRevit);
            bool? result = form.ShowDialog();
            if (result == true)
            {
                if (!Rooms3DPlugin.BrowserViewModel.SettingsAutoUpdate) { return; }
                if (!PaletteManager.IsBrowserPaletteVisible) { return; }
                Rooms3DPlugin.BrowserViewModel.LoadData();
            }
        }

        /// <summary>
        /// Opens the about dialog modally over the Revit window; its result is ignored.
        /// </summary>
        internal static void ShowAboutForm(WindowHandle hWndRevit)
        {
            AboutForm form = new AboutForm(hWndRevit);
            form.ShowDialog();
        }
    }
}
