/*
 * Mirrors a generic analytical zone as a tree node that holds space items. The constructor reads
 * identity, link and level id from the zone, judges placement by whether it has a location, and
 * leaves level name and number empty. The zone sets its own visibility, then passes the same
 * inputs to each space. A deep copy rebuilds the spaces so that they point to the copied zone.
 */
using System.Collections.ObjectModel;
using System.Linq;
using WelvaTra.Shared.Revit;
using Autodesk.Revit.DB.Analysis;
using WelvaTra.Shared;

namespace WelvaTra.Revit.Rooms3D
{
    public class MepZoneItem : ItemBase
    {
        #region Public Properties

        public override ItemBase Parent { get; set; }
        public override ItemType ItemType { get; } = ItemType.MepSystemZone;

        /// <summary>
        /// Starts empty; neither constructor adds spaces to it. SpaceItem has a constructor that
        /// takes this class as its parent.
        /// </summary>
        public ObservableCollection<SpaceItem> Spaces { get; } = new ObservableCollection<SpaceItem>();

        #endregion Public Properties

        #region Constructors

        public MepZoneItem() { }

        public MepZoneItem(GenericZone item, Autodesk.Revit.DB.RevitLinkInstance linkInstance)
        {
            // Basic info
            Id = item.Id.IntegerValue;
            LinkId = linkInstance?.Id?.IntegerValue ?? -1;
            ParentId = -1;
            Element = item;
            Document = item.Document;
            LinkInstance = linkInstance;
            ModelName = LinkInstance != null && LinkInstance.IsValidObject ?
                LinkInstance.GetLinkDocument()?.Title
                    : "";

            // Subtype-specific properties
            IsPlaced = item.Location != null;
            // A null level id gives -1. Placement above is judged from the location, not from the
            // level id as it is for HVAC zones.
            LevelId = item.LevelId?.IntegerValue ?? -1;
            // Empty level name and number leave a search text nothing to match in those two
            // fields.
            LevelName = "";
            Number = "";
            Name = item.Name;

            Parent = null;
        }

        #endregion Constructors

        #region Methods

        #region Visibility

        public override void ComputeVisibility(string searchText, bool showUnplaced)
        {
            base.ComputeVisibility(searchText, showUnplaced);

            foreach (var item in Spaces)
            {
                item.ComputeVisibility(searchText, showUnplaced);
            }
        }

        public override void ComputeVisibility(string searchText, bool showUnplaced, bool showZones, bool showSpaces)
        {
            if (!showZones)
            {
                // Hiding zones returns before the loop, so spaces keep the visibility from an
                // earlier pass.
                Visible = false;
                return;
            }

            base.ComputeVisibility(searchText, showUnplaced);

            foreach (var item in Spaces)
            {
                item.ComputeVisibility(searchText, showUnplaced, showZones, showSpaces);
            }
        }

        #endregion Visibility

        public override ItemBase DeepCopy()
        {
            return DeepCopyCore();
        }

        public MepZoneItem DeepCopyCore()
        {
            var copy = new MepZoneItem()
            {
                Id = Id,
                LinkId = LinkId,
                ParentId = ParentId,

                Element = Element,
                Document = Document,
                LinkInstance = LinkInstance,
                ModelName = ModelName,
                IsPlaced = IsPlaced,
                LevelId = LevelId,
                LevelName = LevelName,
                Number = Number,
                Name = Name,

                Parent = null
            };

            // Copies share the Element, Document and LinkInstance references with the source; only
            // the item objects are new, and Visible and IsSelected start false.
            copy.Spaces.AddRange(Spaces.Select(t => t.DeepCopyCore(copy)));
            return copy;
        }

        #endregion Methods
    }
}
