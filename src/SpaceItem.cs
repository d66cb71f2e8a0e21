/*
 * Mirrors an MEP space as a leaf item whose parent may be an HVAC zone item or a generic zone
 * item. Both constructors read the same identity, link, level and naming data and differ only in
 * the parent type they accept. Visibility applies the shared rule, gated by the spaces flag in the
 * four-argument form. Copies take any ItemBase as parent, so both zone kinds can rebuild their
 * children.
 */
namespace WelvaTra.Revit.Rooms3D
{
    public class SpaceItem : ItemBase
    {
        #region Public Properties

        public override ItemBase Parent { get; set; }
        public override ItemType ItemType { get; } = ItemType.Space;

        #endregion Public Properties

        #region Constructors

        public SpaceItem() { }

        public SpaceItem(Autodesk.Revit.DB.Mechanical.Space item, Autodesk.Revit.DB.RevitLinkInstance linkInstance, HvacZoneItem parent)
        {
            // Basic info
            Id = item.Id.IntegerValue;
            LinkId = linkInstance?.Id?.IntegerValue ?? -1;
            // The parent's id, or -1 when there is no parent.
            ParentId = parent?.Id ?? -1;
            Element = item;
            Document = item.Document;
            LinkInstance = linkInstance;
            ModelName = LinkInstance != null && LinkInstance.IsValidObject ?
                LinkInstance.GetLinkDocument()?.Title
                    : "";

            // A space counts as placed when it has a location.
            IsPlaced = item.Location != null;
            LevelId = item.Level?.Id?.IntegerValue ?? -1;
            LevelName = item.Level?.Name;
            Number = item.Number;
            Name = item.Name;

            Parent = parent;
        }

        public SpaceItem(Autodesk.Revit.DB.Mechanical.Space item, Autodesk.Revit.DB.RevitLinkInstance linkInstance, MepZoneItem parent)
        {
            // Basic info
            Id = item.Id.IntegerValue;
            LinkId = linkInstance?.Id?.IntegerValue ?? -1;
            // Same steps as the HVAC zone overload; only the static type of the parent differs.
            ParentId = parent?.Id ?? -1;
            Element = item;
            Document = item.Document;
            LinkInstance = linkInstance;
            ModelName = LinkInstance != null && LinkInstance.IsValidObject ?
                LinkInstance.GetLinkDocument()?.Title
                    : "";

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

        public override void ComputeVisibility(string searchText, bool showUnplaced, bool showZones, bool showSpaces)
        {
            // Only showSpaces is read; showZones is handled by the parent zone.
            if (!showSpaces)
            {
                Visible = false;
                return;
            }

            base.ComputeVisibility(searchText, showUnplaced);
        }

        #endregion Visibility

        public override ItemBase DeepCopy()
        {
            // A standalone copy has no Parent while ParentId keeps the source value, so ParentName
            // becomes null.
            return DeepCopyCore(null);
        }

        /// <summary>
        /// Typed as ItemBase so that both zone classes can pass their own copy as parent; Visible
        /// and IsSelected are not carried over.
        /// </summary>
        public SpaceItem DeepCopyCore(ItemBase parent)
        {
            return new SpaceItem()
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
