/*
 * Mirrors a Revit room as a leaf item that may sit under an area item. It copies identity, level
 * and naming data from the room and records its parent's id. It applies the shared visibility
 * rule, gated by the rooms flag in the four-argument form.
 */
namespace WelvaTra.Revit.Rooms3D
{
    public class RoomItem : ItemBase
    {
        #region Public Properties

        public override ItemBase Parent { get; set; }
        public override ItemType ItemType { get; } = ItemType.Room;

        #endregion Public Properties

        #region Constructors

        public RoomItem() { }

        public RoomItem(Autodesk.Revit.DB.Architecture.Room item, Autodesk.Revit.DB.RevitLinkInstance linkInstance, AreaItem parent)
        {
            // Basic info
            Id = item.Id.IntegerValue;
            LinkId = linkInstance?.Id?.IntegerValue ?? -1;
            // Without a parent the id is -1 and ParentName stays null.
            ParentId = parent?.Id ?? -1;
            Element = item;
            Document = item.Document;
            LinkInstance = linkInstance;
            ModelName = LinkInstance != null && LinkInstance.IsValidObject ?
                LinkInstance.GetLinkDocument()?.Title
                    : "";

            // A room counts as placed when it has a location; unplaced rooms are shown only when
            // showUnplaced is set.
            IsPlaced = item.Location != null;
            LevelId = item.Level?.Id?.IntegerValue ?? -1;
            LevelName = item.Level?.Name;
            Number = item.Number;
            Name = item.Name;

            Parent = parent;
        }

        #endregion Constructors

        #region Methods

        #region Visibility

        public override void ComputeVisibility(string searchText, bool showUnplaced)
        {
            base.ComputeVisibility(searchText, showUnplaced);
        }

        public override void ComputeVisibility(string searchText, bool showUnplaced, bool showAreas, bool showRooms)
        {
            // Only showRooms matters here; showAreas is read by the parent area instead.
            if (!showRooms)
            {
                Visible = false;
                return;
            }

            base.ComputeVisibility(searchText, showUnplaced);
        }

        #endregion Visibility

        public override ItemBase DeepCopy()
        {
            // A standalone copy has no parent object, though ParentId keeps the source value.
            return DeepCopyCore(null);
        }

        /// <summary>
        /// Called from the area's copy with the new area, so the copied room points into the copied
        /// tree.
        /// </summary>
        public RoomItem DeepCopyCore(AreaItem parent)
        {
            return new RoomItem()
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

                Parent = parent
            };
        }

        #endregion Methods
    }
}
