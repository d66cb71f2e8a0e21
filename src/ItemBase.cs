/*
 * Common base for the tree nodes that mirror Revit areas, rooms, spaces and zones in a bindable
 * list. It holds the element, its document and an optional link instance, plus the display data
 * that subclasses copy out when built. It raises change notifications for Visible and IsSelected.
 * The shared visibility rule combines the placed filter with a text search. Subclasses override
 * both visibility entry points to set their own state and pass it on to children, and implement
 * deep copy for their own tree shape.
 */
using System.Windows.Media.Imaging;
using Autodesk.Revit.DB;
using WelvaTra.Shared.Revit;
using Element = Autodesk.Revit.DB.Element;

namespace WelvaTra.Revit.Rooms3D
{
    public abstract class ItemBase : BindableBase, IDeepCopy<ItemBase>
    {
        #region Image

        private static readonly BitmapImage ImageEmpty = new BitmapImage()
        {
            SourceRect = new System.Windows.Int32Rect(0, 0, 16, 16),
        };
        /// <summary>
        /// Each icon is converted once with ToBitmapImage(16) and shared by all instances through
        /// TypeImage.
        /// </summary>
        private static readonly BitmapImage ImageArea = Properties.Resources.RevitArea_38x38.ToBitmapImage(16);
        private static readonly BitmapImage ImageRoom = Properties.Resources.RevitRoom_38x38.ToBitmapImage(16);
        private static readonly BitmapImage ImageSpace = Properties.Resources.RevitSpace_38x38.ToBitmapImage(16);
        private static readonly BitmapImage ImageHvacZone = Properties.Resources.RevitHvacZone_38x38.ToBitmapImage(16);
        private static readonly BitmapImage ImageMepSystemZone = Properties.Resources.RevitMepSystemZone_38x38.ToBitmapImage(16);

        #endregion Image

        #region Public Properties

        public abstract ItemBase Parent { get; set; }

        /// <summary>
        /// Null when the item has no parent.
        /// </summary>
        public string ParentName => Parent?.Name;

        public int Id { get; set; }

        /// <summary>
        /// Id of the link instance that holds the element, or -1 when there is none.
        /// </summary>
        public int LinkId { get; set; }

        public int ParentId { get; set; }

        public Element Element { get; set; }

        /// <summary>
        /// The document where this item was found
        /// </summary>
        public Document Document { get; set; }

        /// <summary>
        /// If not null, document is in a RevitLinkInstance
        /// </summary>
        public RevitLinkInstance LinkInstance { get; set; }

        /// <summary>
        /// The linked-in model document name, if this element belongs to it
        /// </summary>
        public string ModelName { get; set; }


        public abstract ItemType ItemType { get; }
        public BitmapImage TypeImage
        {
            get
            {
                // Any ItemType without a case falls back to the empty image.
                switch (ItemType)
                {
                    case ItemType.Area: return ImageArea;
                    case ItemType.Room: return ImageRoom;
                    case ItemType.HvacZone: return ImageHvacZone;
                    case ItemType.MepSystemZone: return ImageMepSystemZone;
                    case ItemType.Space: return ImageSpace;
                    default: return ImageEmpty;
                }
            }
        }
        public bool IsPlaced { get; set; }
        public int LevelId { get; set; }
        public string LevelName { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }

        private bool _visible;
        public bool Visible
        {
            get => _visible;
            set
            {
                // Skipping unchanged values avoids extra notifications when repeated visibility
                // passes set the same value again.
                if (value == _visible) return;
                _visible = value;
                OnPropertyChanged(nameof(Visible));
            }
        }
        public bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value == _isSelected) return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        #endregion Public Properties


        public virtual void ComputeVisibility(string searchText, bool showUnplaced)
        {
            // With no search text only the placed filter applies: the item is visible if unplaced
            // items are shown or the item is placed.
            if (string.IsNullOrEmpty(searchText))
            {
                Visible = showUnplaced || IsPlaced;
                return;
            }

            // Example: searching "ab" on a placed item named "Lab" is visible when
            // ContainsIgnoreCase finds it in Name. An unplaced item with showUnplaced false stays
            // hidden whatever it matches.
            Visible = (showUnplaced || IsPlaced) && (
                          Name.ContainsIgnoreCase(searchText) ||
                          Number.ContainsIgnoreCase(searchText) ||
                          LevelName.ContainsIgnoreCase(searchText) ||
                          ParentName.ContainsIgnoreCase(searchText)
                      );
        }
        /// <summary>
        /// Parents and children receive both flags alike; each subclass reads the one that applies
        /// to its own role.
        /// </summary>
        public abstract void ComputeVisibility(string searchText, bool showUnplaced, bool showParents, bool showChildren);
        public abstract ItemBase DeepCopy();
    }
}
