/*
 * Mirrors a Revit area as a tree node that holds room items, and copies identity, link, level and
 * naming data from the element when it is built. Visibility works top-down: the area sets its own
 * state through the shared base rule, then passes the same search and filter inputs to each room.
 * A deep copy rebuilds the tree so that copied rooms point to the copied area, not the original.
 */
using System.Collections.ObjectModel;
using System.Linq;
using WelvaTra.Shared.Revit;

namespace WelvaTra.Revit.Rooms3D
{
    public class AreaItem : ItemBase
    {
        #region Public Properties

        public override ItemBase Parent { get; set; }
        public override ItemType ItemType { get; } = ItemType.Area;

        /// <summary>
        /// Starts empty; neither constructor adds rooms to it.
        /// </summary>
        public ObservableCollection<RoomItem> Rooms { get; } = new ObservableCollection<RoomItem>();

        #endregion Public Properties

        #region Constructors

        public AreaItem() { }

        public AreaItem(Autodesk.Revit.DB.Area item, Autodesk.Revit.DB.RevitLinkInstance linkInstance)
        {
            // Basic info
            Id = item.Id.IntegerValue;
            // A null link instance, or one without an id, gives -1.
            LinkId = linkInstance?.Id?.IntegerValue ?? -1;
            ParentId = -1;
            Element = item;
            Document = item.Document;
            LinkInstance = linkInstance;
            // Holds the linked document's title when the instance is valid, and empty otherwise; a
            // valid link whose GetLinkDocument returns null yields null.
            ModelName = LinkInstance != null && LinkInstance.IsValidObject ?
                LinkInstance.GetLinkDocument()?.Title
                    : "";

            // An area counts as placed when it has a location, and this feeds the showUnplaced
            // filter.
            IsPlaced = item.Location != null;
            LevelId = item.Level?.Id?.IntegerValue ?? -1;
            LevelName = item.Level?.Name;
            Number = item.Number;
            Name = item.Name;

            Parent = null;
        }

        #endregion Constructors

        #region Methods

        #region Visibility

        public override void ComputeVisibility(string searchText, bool showUnplaced)
        {
            base.ComputeVisibility(searchText, showUnplaced);

            foreach (var item in Rooms)
            {
                item.ComputeVisibility(searchText, showUnplaced);
            }
        }

        public override void ComputeVisibility(string searchText, bool showUnplaced, bool showAreas, bool showRooms)
        {
            // Hiding the area returns early, so its rooms keep whatever visibility they had
            // before.
            if (!showAreas)
            {
                Visible = false;
                return;
            }

            base.ComputeVisibility(searchText, showUnplaced);

            foreach (var item in Rooms)
            {
                item.ComputeVisibility(searchText, showUnplaced, showAreas, showRooms);
            }
        }

        #endregion Visibility

        public override ItemBase DeepCopy()
        {
            return DeepCopyCore();
        }

        public AreaItem DeepCopyCore()
        {
            var copy = new AreaItem()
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

            // Rooms are copied with the new area as their parent, so the copied tree links back to
            // the copy. Visible and IsSelected are not copied and start false.
            copy.Rooms.AddRange(Rooms.Select(t => t.DeepCopyCore(copy)));
            return copy;
        }

        #endregion Methods
    }
}
