using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace GarsaLin.GridInventorySystem
{
    /// <summary>
    /// Holds at most one item. An item is only accepted when every slot tag is among the item's
    /// tags, and a replaced or removed item goes back to an inventory or is reported as unhandled.
    /// </summary>
    public class GridInventoryEquipmentSlot : MonoBehaviour
    {
        /// <summary>
        /// You can modify this delegate to trigger event when an item is inserted in equipment slot.
        /// </summary>
        /// <param name="item">Inserted item.</param>
        /// <param name="slot">Equipment Slot.</param>
        public delegate void EquipmentInsertDelegate(GridInventoryItem item, GridInventoryEquipmentSlot slot);

        /// <summary>
        /// You can use this on delegate when an item is inserted in equipment slot.
        /// </summary>
        public static event EquipmentInsertDelegate OnItemInsertedInEquipmentSlot;

        /// <summary>
        /// You can modify this delegate to trigger event when an item is removed from equipment slot.
        /// </summary>
        /// <param name="item">Removed item.</param>
        /// <param name="slot">Equipment Slot.</param>
        public delegate void EquipmentRemoveDelegate(GridInventoryItem item, GridInventoryEquipmentSlot slot);
        /// <summary>
        /// You can use this on delegate when an item is removed from equipment slot.
        /// </summary>
        public static event EquipmentRemoveDelegate OnItemRemovedFromEquipmentSlot;

        /// <summary>
        /// You can modify this delegate to trigger event when an item is removed from equipment and no empty spot found in inventory to put the item back.
        /// </summary>
        /// <param name="item">Unhandled item.</param>
        public delegate void UnhandledItemDelegate(GridInventoryItem item);
        /// <summary>
        /// You can use this delegate when an item is removed from equipment and no empty spot found in inventory to put the item back.
        /// </summary>
        public static event UnhandledItemDelegate OnUnhandledItem;

        [SerializeField] private Image _highlightImage;
        [SerializeField] private RectTransform _itemCenter;
        [SerializeField] private string[] _tags;

        /// <summary>
        /// Margin of equipment slot.
        /// </summary>
        [SerializeField] private Vector4 _margin = new Vector4(2.0f, 2.0f, 2.0f, 2.0f);

        /// <summary>
        /// Highlight color when hovered item can be equipped.
        /// </summary>
        [SerializeField] private Color _goodPlaceColor = Color.green;

        /// <summary>
        /// Highlight color when hovered item can't be equipped.
        /// </summary>
        [SerializeField] private Color _cantPlaceColor = Color.red;

        /// <summary>
        /// This event will trigger when an item is inserted in equipment slot.
        /// </summary>
        [SerializeField] private UnityEvent<GridInventoryItem, GridInventoryEquipmentSlot> _onItemInsertedInEquipmentSlot;

        /// <summary>
        /// This event will trigger when an item is removed from equipment slot.
        /// </summary>
        [SerializeField] private UnityEvent<GridInventoryItem, GridInventoryEquipmentSlot> _onItemRemovedFromEquipmentSlot;

        /// <summary>
        /// This event will trigger when an item is removed from equipment and no empty spot found in inventory to put the item back.
        /// </summary>
        [SerializeField] private UnityEvent<GridInventoryItem> _onUnhandledItem;

        private GridInventoryItem _item;
        private RectTransform _transform;
        private bool _initialized;
        private bool _locked;

        /// <summary>
        /// Equipment slot's margin.
        /// </summary>
        public Vector4 margin
        {
            get { return _margin; }
        }

        /// <summary>
        /// Tags an item must have to be put in this equipment slot.
        /// </summary>
        public string[] tags
        {
            get { return _tags; }
        }

        /// <summary>
        /// Highlight color for when dragged item can be put in.
        /// </summary>
        public Color goodPlaceColor
        {
            get { return _goodPlaceColor; }
        }

        /// <summary>
        /// Highlight color for when dragged item can't be put in.
        /// </summary>
        public Color cantPlaceColor
        {
            get { return _cantPlaceColor; }
        }

        /// <summary>
        /// Item that is currently in this equipment slot.
        /// </summary>
        public GridInventoryItem item
        {
            get { return _item; }
        }

        /// <summary>
        /// The rect transform of this equipment slot.
        /// </summary>
        public RectTransform rectTransform
        {
            get { return _transform; }
        }

        /// <summary>
        /// Is it locked or not?
        /// </summary>
        public bool locked
        {
            get { return _locked; }
            set { _locked = value; }
        }

        private void Awake()
        {
            Initialize();
        }

        /// <summary>
        /// Awake runs this, and Insert runs it again so that a slot can accept an item before its
        /// own Awake has run. The flag keeps the work to a single pass.
        /// </summary>
        private void Initialize()
        {
            if(_initialized == true)
            {
                return;
            }
            // The highlight sits above the item, so it must not catch raycasts meant for the item
            // beneath it.
            _highlightImage.raycastTarget = false;
            _SetColor(Color.clear);
            _highlightImage.gameObject.SetActive(true);
            _initialized = true;
            //get transform
            _transform = GetComponent<RectTransform>();
        }

        /// <summary>
        /// Can an item be put in this equipment slot?
        /// </summary>
        public bool CanItemBeInserted(GridInventoryItem item)
        {
            // An item is refused when the slot has no tags. A slot with an empty tag list
            // therefore accepts nothing.
            if(item != null && _tags != null && item.tags != null && _tags.Length > 0 && item.tags.Length > 0)
            {
                int matchedTags = 0;
                for (int j = 0; j < _tags.Length; j++)
                {
                    for (int i = 0; i < item.tags.Length; i++)
                    {
                        // Tags are compared without regard to case. "Helmet" matches "helmet".
                        if (_tags[j].ToLower() == item.tags[i].ToLower())
                        {
                            matchedTags++;
                            // The break counts each slot tag at most once, even when the item
                            // carries that tag twice. This keeps the count from passing
                            // _tags.Length.
                            break;
                        }
                    }
                }
                // Every slot tag must be matched, while the item may carry extra tags. For
                // example, slot {Armor, Head} accepts an item tagged {head, armor, rare} but
                // refuses one tagged {head}.
                if (matchedTags == _tags.Length)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Insert an item into this equipment slot.
        /// </summary>
        public bool Insert(GridInventoryItem item)
        {
            if (CanItemBeInserted(item))
            {
                // The slot's own transform must be set before sizeDelta is read below.
                Initialize();
                // The inventory is captured before the item is removed from it, so that a
                // displaced item can be returned to that same inventory.
                GridInventory currentInventory = item.inventory;
                // This must happen before the old item is put back. Otherwise the space the new
                // item held is not free for the old item to use.
                GridInventory.Remove(item, false);
                if (_item != null)
                {
                    RemoveAndPutInInventory(currentInventory);
                }
                _item = item;
                // This is the usable area inside the margins. The margin is ordered x = left, y =
                // right, z = top, w = bottom. For example, a 64x128 slot with margins of 2 gives
                // 60x124.
                Vector2 maxSize = _transform.sizeDelta;
                maxSize.x -= _margin.x + _margin.y;
                maxSize.y -= _margin.z + _margin.w;
                GridInventoryItem.Rotation rotation = GridInventoryItem.Rotation.Normal;
                // For a wide or square item, the long side of the space is put on x. The item is
                // rotated only when the slot is taller than it is wide. For example, 60x124
                // becomes 124x60 with Rotated.
                if(_item.baseWidth >= _item.baseHeight)
                {
                    if (_transform.sizeDelta.x < _transform.sizeDelta.y)
                    {
                        rotation = GridInventoryItem.Rotation.Rotated;
                    }
                    float tX = Mathf.Max(maxSize.x, maxSize.y);
                    float tY = Mathf.Min(maxSize.x, maxSize.y);
                    maxSize = new Vector2(tX, tY);
                }
                else
                {
                    // For a tall item, the long side of the space is put on y. The item is rotated
                    // only when the slot is wider than it is tall.
                    float tX = Mathf.Min(maxSize.x, maxSize.y);
                    float tY = Mathf.Max(maxSize.x, maxSize.y);
                    maxSize = new Vector2(tX, tY);
                    if (_transform.sizeDelta.x > _transform.sizeDelta.y)
                    {
                        rotation = GridInventoryItem.Rotation.Rotated;
                    }
                }
                _item._SetPureSize(maxSize);
                // The position is in world units, so the local size is scaled by lossyScale.
                // Moving the point half the size left and half up gives the top-left corner, which
                // centres the item on _itemCenter.
                Vector2 itemPosition = _itemCenter.position;
                maxSize.x *= _itemCenter.lossyScale.x;
                maxSize.y *= _itemCenter.lossyScale.y;
                itemPosition.x -= (maxSize.x * 0.5f);
                itemPosition.y += (maxSize.y * 0.5f);
                _item.rectTransform.SetParent(rectTransform);
                // The highlight is kept as the last sibling so it draws over the newly parented
                // item.
                _highlightImage.transform.SetAsLastSibling();
                // Parenting can keep a leftover scale from the drag, so the scale is reset before
                // the world position is applied.
                _item.rectTransform.localScale = Vector3.one;
                _item.rectTransform.position = itemPosition;
                _item.Rotate(rotation);
                _item.Move(Vector2.zero, true);
                // The item's own highlight is cleared because the slot's highlight takes its
                // place.
                _item._SetColor(Color.clear);
                if(_onItemInsertedInEquipmentSlot != null)
                {
                    _onItemInsertedInEquipmentSlot.Invoke(_item, this);
                }
                if (OnItemInsertedInEquipmentSlot != null)
                {
                    OnItemInsertedInEquipmentSlot(_item, this);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Remove the inserted item from equipment slot.
        /// </summary>
        public void Remove()
        {
            // Nothing happens on an empty slot. Otherwise the item is always treated as unhandled
            // and is never returned to an inventory.
            if (_item != null)
            {
                RemoveEvent();
                HandleItemWithNoPlaceToGo(_item);
                _item = null;
            }
        }

        /// <summary>
        /// Remove the inserted item from equipment slot and place it into provided inventory.
        /// </summary>
        public void RemoveAndPutInInventory(GridInventory inventory)
        {
            // A position is tried first unrotated and then rotated. When neither fits, or when
            // there is no inventory, the item is reported as unhandled.
            if (_item != null)
            {
                if (inventory != null)
                {
                    GridInventoryItem.Rotation rotation = GridInventoryItem.Rotation.Normal;
                    Vector2Int itemSize = _item.GetSize(rotation);
                    Vector2Int coordinate = GridInventory.GetFreeCoordinate(inventory, itemSize.x, itemSize.y);
                    if (coordinate.x < 0 || coordinate.y < 0)
                    {
                        rotation = GridInventoryItem.Rotation.Rotated;
                        itemSize = _item.GetSize(rotation);
                        coordinate = GridInventory.GetFreeCoordinate(inventory, itemSize.x, itemSize.y);
                    }
                    if (coordinate.x >= 0 && coordinate.y >= 0)
                    {
                        // The free coordinate was just found, so it is not checked a second time.
                        RemoveAndPutInInventory(inventory, coordinate.x, coordinate.y, rotation, true);
                    }
                    else
                    {
                        RemoveEvent();
                        HandleItemWithNoPlaceToGo(_item);
                        _item = null;
                    }
                }
                else
                {
                    RemoveEvent();
                    HandleItemWithNoPlaceToGo(_item);
                    _item = null;
                }
            }
        }

        /// <summary>
        /// Remove the inserted item from equipment slot and place it into provided inventory.
        /// </summary>
        /// <param name="inventory">Inventory to put item into.</param>
        /// <param name="x">X coordinate in the inventory.</param>
        /// <param name="y">Y coordinate in the inventory.</param>
        /// <param name="rotation">Item will be rotated if this value is set to rotated.</param>
        public void RemoveAndPutInInventory(GridInventory inventory, int x, int y, GridInventoryItem.Rotation rotation)
        {
            if (_item != null)
            {
                if (inventory != null)
                {
                    Vector2Int itemSize = _item.GetSize(rotation);
                    // When the given spot does not fit, the item falls back to the first free
                    // spot. The requested rotation is then ignored.
                    if (GridInventory.CanItemBePlacedInCoordinates(inventory, new Vector2Int(x, y), itemSize.x, itemSize.y))
                    {
                        RemoveAndPutInInventory(inventory, x, y, rotation, true);
                    }
                    else
                    {
                        RemoveAndPutInInventory(inventory);
                    }
                }
                else
                {
                    RemoveEvent();
                    HandleItemWithNoPlaceToGo(_item);
                    _item = null;
                }
            }
        }

        /// <summary>
        /// Remove the inserted item from equipment slot and place it into provided inventory.
        /// </summary>
        /// <param name="inventory">Inventory to put item into.</param>
        /// <param name="x">X coordinate in the inventory.</param>
        /// <param name="y">Y coordinate in the inventory.</param>
        /// <param name="rotation">Item will be rotated if this value is set to rotated.</param>
        /// <param name="coordinateChecked">Did you checked the provided coordinate for available empty place?</param>
        private void RemoveAndPutInInventory(GridInventory inventory, int x, int y, GridInventoryItem.Rotation rotation, bool coordinateChecked)
        {
            // The removal events fire before the item is placed, while _item still refers to it.
            // The slot always ends empty, even when the coordinate check fails. In that case the
            // item stays where it is and is not reported as unhandled.
            if (_item == null)
            {
                return;
            }
            RemoveEvent();
            Vector2Int itemSize = _item.GetSize(rotation);
            if (coordinateChecked || GridInventory.CanItemBePlacedInCoordinates(inventory, new Vector2Int(x, y), itemSize.x, itemSize.y))
            {
                bool placed = GridInventory.Add(inventory, _item, x, y, false, rotation);
                if (!placed)
                {
                    HandleItemWithNoPlaceToGo(_item);
                }
            }
            _item = null;
        }

        private void RemoveEvent()
        {
            if(_onItemRemovedFromEquipmentSlot != null)
            {
                _onItemRemovedFromEquipmentSlot.Invoke(_item, this);
            }
            if (OnItemRemovedFromEquipmentSlot != null)
            {
                OnItemRemovedFromEquipmentSlot(_item, this);
            }
        }

        /// <summary>
        /// Is the provided item over this equipment slot's rect transform?
        /// </summary>
        public bool IsItemIsOver(GridInventoryItem item)
        {
            // Both rects are changed to their bottom-left corners in a space divided by
            // lossyScale. The sizes are sizeDelta, so the test only holds for rects that are not
            // stretched by anchors.
            Vector2 selfSize = rectTransform.sizeDelta;
            Vector2 selfPos = rectTransform.position;
            selfPos.x /= rectTransform.lossyScale.x;
            selfPos.y /= rectTransform.lossyScale.y;
            selfPos = selfPos - new Vector2(selfSize.x * rectTransform.pivot.x, selfSize.y * rectTransform.pivot.y);

            Vector2 otherSize = item.rectTransform.sizeDelta;
            Vector2 otherPos = item.rectTransform.position;
            otherPos.x /= item.rectTransform.lossyScale.x;
            otherPos.y /= item.rectTransform.lossyScale.y;
            otherPos = otherPos - new Vector2(otherSize.x * item.rectTransform.pivot.x, otherSize.y * item.rectTransform.pivot.y);
            if (new Rect(selfPos.x, selfPos.y, selfSize.x, selfSize.y).Overlaps(new Rect(otherPos.x, otherPos.y, otherSize.x, otherSize.y)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This function is only used by GridInventory. Do not call this function.
        /// </summary>
        public void _SetColor(Color color)
        {
            if (_highlightImage != null)
            {
                _highlightImage.color = color;
            }
        }

        /// <summary>
        /// Handle item with no place to go.
        /// </summary>
        /// <param name="item">Item with no place to go.</param>
        public void HandleItemWithNoPlaceToGo(GridInventoryItem item)
        {
            // The item is taken off the canvas and hidden. The listeners decide what becomes of
            // it.
            item.gameObject.SetActive(false);
            item.transform.SetParent(null);
            if(OnUnhandledItem != null)
            {
                OnUnhandledItem.Invoke(item);
            }
            if(_onUnhandledItem != null)
            {
                _onUnhandledItem.Invoke(item);
            }
        }

        /// <summary>
        /// This function is only used by Inspector script. Do not call this function.
        /// </summary>
        public void _Generate()
        {
            // This destroys every child, at any depth (deepest first, so none is gone before it is
            // reached), and rebuilds Background, Center and Highlight. The order sets draw order, so
            // the highlight ends up above the background.
            Transform[] t = GetComponentsInChildren<Transform>();
            for(int i = t.Length - 1; i >= 0; i--)
            {
                if(t[i] != this.transform)
                {
                    DestroyImmediate(t[i].gameObject);
                }
            }
            Image background = new GameObject("Background", typeof(RectTransform)).AddComponent<Image>();
            background.transform.SetParent(this.transform);
            background.transform.localScale = Vector3.one;
            background.color = new Color(0.6f, 0.6f, 0.6f, 1.0f);
            if (background.GetComponent<CanvasRenderer>() == null)
            {
                background.gameObject.AddComponent<CanvasRenderer>();
            }
            background.GetComponent<RectTransform>().anchorMin = Vector2.zero;
            background.GetComponent<RectTransform>().anchorMax = Vector2.one;
            background.GetComponent<RectTransform>().offsetMin = Vector2.zero;
            background.GetComponent<RectTransform>().offsetMax = Vector2.zero;
            // A zero-size anchor at the middle of the slot. Insert centres items on this point.
            GameObject center = new GameObject("Center", typeof(RectTransform));
            center.transform.SetParent(this.transform);
            center.transform.localScale = Vector3.one;
            center.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 0.5f);
            center.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 0.5f);
            center.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
            center.GetComponent<RectTransform>().offsetMin = Vector2.zero;
            center.GetComponent<RectTransform>().offsetMax = Vector2.zero;
            _itemCenter = center.GetComponent<RectTransform>();
            Image highlight = new GameObject("Highlight", typeof(RectTransform)).AddComponent<Image>();
            highlight.transform.SetParent(this.transform);
            highlight.transform.localScale = Vector3.one;
            highlight.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
            if (highlight.GetComponent<CanvasRenderer>() == null)
            {
                highlight.gameObject.AddComponent<CanvasRenderer>();
            }
            highlight.GetComponent<RectTransform>().anchorMin = Vector2.zero;
            highlight.GetComponent<RectTransform>().anchorMax = Vector2.one;
            highlight.GetComponent<RectTransform>().offsetMin = Vector2.zero;
            highlight.GetComponent<RectTransform>().offsetMax = Vector2.zero;
            _highlightImage = highlight;
        }
    }
}
