/*
 * Runs a grid-based item inventory on a Unity UI RectTransform. Generate sizes a "Layout" child
 * that holds cell images and grid lines and a "Container" child that holds item views; a Grid
 * object tracks occupied cells, and _items maps each item's top-left cell to the item. Each frame
 * Update resolves hover, clicks that open an options panel, and drag starts; HandleDrag then finds
 * a target among inventories and equipment slots cached at drag start and, on release, places,
 * stacks, swaps, inserts or applies the item to a body part. Static Add, Remove and Split keep
 * grid, dictionary, weight, events and any bound storage in step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using GarsaLin.GridInventorySystem;
using static GlobalParameters;

namespace GarsaLin.GridInventorySystem
{
    /// The main class that defines inventory
    [RequireComponent(typeof(RectTransform))]
    public class GridInventory : MonoBehaviour
    {
        /* INITIALIZE AND GENERATE base PROPERTIES */
        [SerializeField] private string _id = ""; // Unique id of inventory
        /// <summary>
        /// Grid width in cells. Initialize derives the row count as ceil(_slots / _columns), so 6
        /// columns and 60 slots give 10 rows, and Bind overwrites this with the storage's value.
        /// </summary>
        [SerializeField] private int _columns = 6; // Number of columns
        /// <summary>
        /// Number of usable cells counted row by row from the top-left. Any cell past this count is
        /// still created by CreateCells but coloured clear, so 6 columns and 62 slots give 11 rows
        /// whose last row has only 2 usable cells.
        /// </summary>
        [SerializeField] private int _slots = 60; // Total number of slots
        /// <summary>
        /// Side length of one cell in layout units. It converts a coordinate to an anchored
        /// position (x * size, -y * size) and converts a grid position back to a coordinate by
        /// dividing by it.
        /// </summary>
        [SerializeField] private float _cellSize = 40.0f; // How large does cells in pixels?
        [SerializeField] private float _linesThickness = 2.0f; // How thick are grid lines?
        [SerializeField] private Color _linesColor = Color.white; // What is the color of lines?
        [SerializeField] private Color _cellsDefaultColor = Color.clear; // Default color of cells
        /// <summary>
        /// Checked in Update before a drag may start from this inventory. Inventories that refuse
        /// taking still show hover and options.
        /// </summary>
        [SerializeField] private bool _allowTake = true; // Can user drag items out of this inventory
        /// <summary>
        /// Checked on every cached inventory in HandleDrag; an inventory with this false is never
        /// chosen as a drop target, so it can only be filled by code calling Add.
        /// </summary>
        [SerializeField] private bool _allowAdd = true; // Can user drag item into this inventory?
        /// <summary>
        /// Read-only view of the serialized colour that HandleDrag writes into the target
        /// inventory's cells under a valid footprint.
        /// </summary>
        public Color goodPlaceColor { get { return _goodPlaceColor; } } // Color of cells when user can place item there
        [SerializeField] private Color _goodPlaceColor = Color.green; // Color of cells when user can place item there
        public Color cantPlaceColor { get { return _cantPlaceColor; } } // Color of cells when user is dragging an item and can't place item there
        [SerializeField] private Color _cantPlaceColor = Color.red; // Color of cells when user is dragging an item and can't place item there 
        /// <summary>
        /// A swap needs this flag on both the source and the target inventory, and across
        /// inventories it also needs _allowCrossInventorySwap on both.
        /// </summary>
        [SerializeField] private bool _allowSwap = true; // This inventory allows swapping?
        public Color swapColor { get { return _swapColor; } } // Color of the item that user is dragging when user can swap items
        [SerializeField] private Color _swapColor = Color.blue; // Color of the item that user is dragging when user can swap items
        /// <summary>
        /// A stack needs this flag on both the source and the target inventory, and across
        /// inventories it also needs _allowCrossInventoryStack on both.
        /// </summary>
        [SerializeField] private bool _allowStack = true; // This inventory allows stacking?
        public Color stackColor { get { return _stackColor; } } // Color of the item that user is dragging when user can stack it on another item
        [SerializeField] private Color _stackColor = Color.yellow; // Color of the item that user is dragging when user can stack it on another item
        /* HOVER PROPERTIES*/
        [SerializeField] private GridInventoryDynamicBox.AlignTarget _hoverBoxTarget = GridInventoryDynamicBox.AlignTarget.TopLeft; // Where to target on box to align it?
        /// <summary>
        /// Passed as separate x and y offsets to the hover box update calls in Update, in both the
        /// item-based and pointer-based modes.
        /// </summary>
        [SerializeField] private Vector2 _hoverBoxOffset; // Aligning offset
        /* CLASS CORE REFERENCES */
        private GridInventoryTools.Grid _grid; // A grid class that indicates which cell is occupied with an item or not
        /// <summary>
        /// Keyed by the top-left cell of each item's footprint. Dictionary.Add throws on a
        /// duplicate key, so a placement check must succeed before _Add inserts, and lookups by
        /// cell scan this dictionary linearly.
        /// </summary>
        private Dictionary<Vector2Int, GridInventoryItem> _items = new Dictionary<Vector2Int, GridInventoryItem>(); // This dictionary is all items that are in this inventory
        /// <summary>
        /// Holds cells and lines only; Initialize reuses a child named "Layout" or creates one as
        /// the first sibling, so it is drawn beneath the item container.
        /// </summary>
        private RectTransform _layout; // This layout is used for creating cells and lines
        /// <summary>
        /// Parent of every item view in this inventory; created as the last sibling so items draw
        /// above the cells and lines.
        /// </summary>
        private RectTransform _container; // This container displays items
        private Canvas _canvas; // Inventory parent canvas
        /// <summary>
        /// One Image per grid coordinate, rebuilt by CreateCells. HandleDrag tints entries here and
        /// records their previous colours in _dragChangedCells for later restoring.
        /// </summary>
        private Dictionary<Vector2Int, Image> _cells = new Dictionary<Vector2Int, Image>(); // All cells
        /* DRAGGING CORE REFERENCED */
        private static bool _dragging; // Is user dragging an item right now?
        /// <summary>
        /// Static source of the current drag; only that inventory's Update rotates the item and
        /// calls HandleDrag, so other inventories stay passive during the drag.
        /// </summary>
        private static GridInventory _dragInventory; // Drag source inventory
        /// <summary>
        /// Instance field of the source inventory; HandleDrag reads it on every frame of the drag
        /// and on the final release frame.
        /// </summary>
        private GridInventoryItem _draggedItem; // Item that user is dragging
        /// <summary>
        /// Pointer position when the drag began; HandleDrag moves the item toward
        /// _baseDragItemPosition plus the pointer's offset from this point.
        /// </summary>
        private Vector2 _baseDragMousePosition = Vector2.zero; // This variable is for caching base mouse position when user start dragging items
        /// <summary>
        /// World position of the item just after it is reparented to the canvas, used as the anchor
        /// the drag offset is added to.
        /// </summary>
        private Vector2 _baseDragItemPosition = Vector2.zero; // Cahing base item position in drag start
        /// <summary>
        /// Set by HandleDrag only while the hovered item can accept a stack; it is cleared whenever
        /// the hovered cell, inventory or rotation changes or the item cannot stack.
        /// </summary>
        private GridInventoryItem _stackItem; // If user is dragging an item and it's hoveringer over another item and released the mouse, if stacking is allowed, the item will be stacked on this variable
        /// <summary>
        /// Compared with the new hovered cell each frame, so the placement search and cell tinting
        /// run only when the cell, inventory or rotation changes, or on release.
        /// </summary>
        private Vector2Int _lastCoordinates = Vector2Int.zero; // cahcing last hovering coordinates (to work faster)
        /// <summary>
        /// Held while the options panel is open and cleared by ItemOptionResult, by ItemClicked
        /// when no options apply, or when the click misses the item.
        /// </summary>
        private GridInventoryItem _clickedItem; // Clicked item for options
        /// <summary>
        /// Item that receives the amount when the amount selector confirms; set by StackItems and
        /// read in StackAmountSelectResult.
        /// </summary>
        private GridInventoryItem _stackBaseItem; // Selected base item to stack items
        /// <summary>
        /// Item the amount is taken from; StackItems hides it while the selector is open and
        /// StackAmountSelectResult shows it again.
        /// </summary>
        private GridInventoryItem _stackTargetItem; // Selected item to stack on base item
        /// <summary>
        /// Chosen only after stacking fails and the swap flags and CanItemsBeSwapped pass; on
        /// release its place is exchanged with the dragged item.
        /// </summary>
        private GridInventoryItem _swapItem; // This variable is very similar to _stackItem / if swapping allowed , dragged item will be swapped with this item when release mouse happens
        /// <summary>
        /// Top-left of the dragged item in its source inventory, from GetItemCoordinates, or
        /// (-1,-1) when not found; used to ignore the item's own old footprint when it is dropped
        /// back on the same inventory.
        /// </summary>
        private Vector2Int _originalCoordinates = Vector2Int.zero;
        private Vector2Int _originalClickedCoordinates = Vector2Int.zero; // when we drag an item, it stores the coordinates that user clicked on to take the item
        /// <summary>
        /// Width and height at drag start, before any rotation during the drag, so the
        /// self-exclusion rectangle matches the cells the item still occupies.
        /// </summary>
        private Vector2Int _originalSize = Vector2Int.zero; // When we drag an item, it caches it original width and height to easy calculations
        private Vector2 _dragItemBaseOffset = Vector2.zero;
        /// <summary>
        /// Filled once per drag by FindObjectsByType excluding inactive objects; an inventory
        /// enabled during a drag is not a target until the next drag begins.
        /// </summary>
        private GridInventory[] _inventories; // When we start dragging an item, all existed inventories will cache
        /// <summary>
        /// Hovered inventory from the previous frame; a change forces HandleDrag to recompute
        /// placement and re-tint cells.
        /// </summary>
        private GridInventory _lastInventory; // The last hovered inventory when user is dragging an item
        /// <summary>
        /// Maps each tinted cell Image to the colour it had before tinting. ClearDragChangedCells
        /// restores and empties it before every new tint, which also keeps Dictionary.Add from
        /// meeting a duplicate cell.
        /// </summary>
        private Dictionary<Image, Color> _dragChangedCells = new Dictionary<Image, Color>();
        /* HOVER CORE REFERENCES */
        private GridInventoryItem _hoverItem; // Current hovering item
        /* EQUIPMENT CORE REFERENCES */
        private GridInventoryEquipmentSlot[] _equipmentSlots; // All equipment slots will cach here when user start dragging an item
        /// <summary>
        /// Slot hovered on the previous frame; when the hovered slot changes its tint is reset to
        /// clear.
        /// </summary>
        private GridInventoryEquipmentSlot _lastEquipmentSlot;
        /* PLACE CORE REFERENCES */
        private GridInventoryItem.Rotation _originalRotation; // When user is dragging an item and rotates it, we need original rotation. we cache it here
        /// <summary>
        /// Recomputed only when HandleDrag's change test passes; it stays false when no target
        /// inventory is hovered.
        /// </summary>
        private bool _canPlace; // Does user can place item where he is hovering?
        /// <summary>
        /// Not serialized and initialised to Method1. Method1 tests the hovered cell as the item's
        /// top-left; Method2 also tries the eight neighbouring cells.
        /// </summary>
        private PlaceCheckMethod _placeCheckMethod = PlaceCheckMethod.Method1; // This enum indicates how to check item placing ability.
        /* WEIGHT AND ITEM COUNT CORE REFRENCES */
        private float _weight; // Total weight of all items inside inventory
        /* CLICK */
        private float _clickLockTimer = 0.0f; // This helps to no click on items 
        /// <summary>
        /// Set when the options panel opens and cleared in ItemOptionResult; while true, clicks are
        /// ignored even when the timer has run out.
        /// </summary>
        private bool _clickLock; // This helps to no click on items
        /* CORE BINDED REFERENCES */
        private GridInventoryStorage _bindedStorage = null; // This variable is useful when we need to save inventory state to a storage
        /* EVENTS AND DELEGATES */
        public delegate void AddDelegate(GridInventory inventory, GridInventoryItem item, Vector2Int coordinate);
        /// <summary>
        /// Static events fire for changes in every inventory; handlers tell inventories apart by
        /// the first argument. Each has a per-instance UnityEvent counterpart invoked right after
        /// it.
        /// </summary>
        public static event AddDelegate OnItemAddedToInventory;

        /// <summary>
        /// The bool is true when Remove will destroy the item's GameObject right after the handlers
        /// run.
        /// </summary>
        public delegate void RemoveDelegate(GridInventory inventory, GridInventoryItem item, Vector2Int coordinate, bool destroy);
        public static event RemoveDelegate OnItemRemovedFromInventory;

        /// <summary>
        /// Receives the source item, the new item placed in the same inventory, and the amount
        /// moved into the new item.
        /// </summary>
        public delegate void SplitDelegate(GridInventory inventory, GridInventoryItem originalItem, GridInventoryItem newItem, int amount);
        public static event SplitDelegate OnItemSplit;

        /// <summary>
        /// The option id is the integer key from the map built in ItemClicked.
        /// </summary>
        public delegate void OptionDelegate(GridInventory inventory, GridInventoryItem item, int option);
        public static event OptionDelegate OnItemOptionClicked;

        /// <summary>
        /// Raised with false for the previous hover item before true for the new one, at most once
        /// each per frame.
        /// </summary>
        public delegate void HoverDelegate(GridInventory inventory, GridInventoryItem item, bool isHovered);
        public static event HoverDelegate OnItemHoverStatusChanged;

        /* PUBLIC VARIABLES */
        public string id { get { return _id; } } // Unique id of inventory
        /// <summary>
        /// Dimensions come from the Grid array, so they need Generate or Unbind to have created
        /// _grid first.
        /// </summary>
        public int gridWidth { get { return _grid.array.GetLength(0); } }
        public int gridHeight { get { return _grid.array.GetLength(1); } }
        public int baseColumns { get { return _columns; } }
        public int baseSlots { get { return _slots; } }
        public Canvas canvas { get { return _canvas; } } // Invnetory parent canvas
        /// <summary>
        /// Returns the same dictionary instance that _Add and _Remove change, so readers see live
        /// state. An entry edited through it would not update the grid or weight.
        /// </summary>
        public Dictionary<Vector2Int, GridInventoryItem> items { get { return _items; } } // A dictionary of items that are inside this inventory ( only shows items and can't be used to change items )
        public float weight { get { return _weight; } } // Total weight of all items inside inventory
        /* UNITY EVENTS */
        private void Awake()
        {
            // _generatedOnce is set inside Generate, so a Generate or Bind that ran before Awake
            // stops a second rebuild that would re-add children.
            if (!_generatedOnce)
            {
                Generate(true);
            }
            // A serialized hover box is kept; only an empty reference triggers the scene search or
            // Resources load.
            if (_hoverBox == null)
            {
                LoadHoverBox();
            }
        }
        /* GENERATING FUNCTIONS */
        public void Generate() { Generate(false); }
        /// <summary>
        /// Set at the start of Generate in every mode, including edit-mode generation that Unity
        /// serializes.
        /// </summary>
        private bool _generatedOnce = false;
        /// <summary>
        /// Rebuilds the inventory in a fixed order: snapshot items, clear them, size layout and
        /// container, destroy old cells and lines, create the grid, then cells, then lines. The
        /// item re-adding branch depends on mode: edit mode, the first play-mode Awake, or a later
        /// regenerate.
        /// </summary>
        private void Generate(bool awake)
        {
            _generatedOnce = true;
            // The copy is needed because CreateGrid replaces the occupancy grid and _items is
            // cleared; the later branch re-adds items from this snapshot.
            var savedItems = new Dictionary<Vector2Int, GridInventoryItem>();
            foreach (var i in _items) { savedItems.Add(i.Key, i.Value); }
            _items.Clear();
            Initialize();
            ClearLayout();
            CreateGrid();
            CreateCells(); 
            DrawLines();
            // Edit mode keeps only the first item found among the children, placed at (0,0), and
            // destroys the rest immediately, since deferred Destroy is not used outside play mode.
            if (Application.isEditor && !Application.isPlaying) // editor mode
            {
                var preGeneratedItems = GetComponentsInChildren<GridInventoryItem>();
                if (preGeneratedItems != null)
                {
                    for (int i = 0; i < preGeneratedItems.Length; i++)
                    {
                        if (i == 0)
                        {
                            preGeneratedItems[i]._Initialize();
                            // Detaches the item from any inventory it still records; Remove
                            // returns false and does nothing when it has none.
                            Remove(preGeneratedItems[i]);
                            // Passing true for coordinatesHasBeenChecked skips the free-cell test
                            // and places the item at (0,0) unconditionally.
                            _Add(preGeneratedItems[i], 0, 0, GridInventoryItem.Rotation.Normal, true, false);
                        }
                        else
                        {
                            DestroyImmediate(preGeneratedItems[i].gameObject);
                        }
                    }
                }
            }
            else if (awake) // play mode - awake frame
            {
                // On the first play-mode Awake every child item is placed first-fit by Add; an
                // item that fits nowhere is deactivated and passed to HandleItemWithNoPlace.
                var preGeneratedItems = GetComponentsInChildren<GridInventoryItem>();
                if (preGeneratedItems != null)
                {
                    for (int i = 0; i < preGeneratedItems.Length; i++)
                    {
                        // Add returns false both when no space is found and when the item already
                        // belongs to this inventory.
                        bool added = Add(this, preGeneratedItems[i], true);
                        preGeneratedItems[i].gameObject.SetActive(added);
                        if (!added)
                        {
                            HandleItemWithNoPlace(preGeneratedItems[i]);
                        }
                    }
                }
            }
            else // play mode - not awake frame
            {
                // Each saved item is unlinked first so Add's "already in this inventory" test
                // passes, then re-placed at its old top-left with its originalRotation. If the new
                // grid is smaller, that Add fails and the item is deactivated.
                foreach (var i in savedItems)
                {
                    i.Value._SetInventory(null, i.Value.originalRotation);
                    bool added = Add(this, i.Value, i.Key.x, i.Key.y, true, i.Value.originalRotation);
                    i.Value.gameObject.SetActive(added);
                    if (!added)
                    {
                        HandleItemWithNoPlace(i.Value);
                    }
                }

                // Includes inactive children, so items left in the container but not re-added from
                // the snapshot get one more first-fit attempt. ContainsValue is a linear scan per
                // item.
                var preGeneratedItems = _container.GetComponentsInChildren<GridInventoryItem>(true);
                if (preGeneratedItems != null)
                {
                    for (int i = 0; i < preGeneratedItems.Length; i++)
                    {
                        if(!_items.ContainsValue(preGeneratedItems[i]))
                        {
                            bool added = Add(this, preGeneratedItems[i], true);
                            preGeneratedItems[i].gameObject.SetActive(added);
                            if (!added)
                            {
                                HandleItemWithNoPlace(preGeneratedItems[i]);
                            }
                        }
                    }
                }
            }
        }
        /* UPDATE FUNCTION */
        #region MySetting
        private void Update()
        {
            // Hover detection is skipped while options, the amount selector or any drag is active,
            // which leaves hoveringItem null and closes an open hover box.
            GridInventoryItem hoveringItem = null;
            if (!GridInventoryItemOptions.isOpen && !GridInventoryAmountSelector.isOpen && !_dragging) // try find item where pointer is hovering
            {
                Vector2Int pointerCoordinates = ScreenPositionToGridCoordinates(GridInventoryInput.singleton.primaryPointerPosition);
                // The cell must lie inside the grid; negative values come from a pointer left of
                // or above the layout's top-left.
                if (_grid != null && pointerCoordinates.x >= 0 && pointerCoordinates.x < _grid.width && pointerCoordinates.y >= 0 && pointerCoordinates.y < _grid.height)
                {
                    hoveringItem = GetItemOnCoordinates(this, pointerCoordinates);
                    if (hoveringItem != null)
                    {
                        // The UI raycast must hit the item or one of its children, so an item
                        // covered by another UI element is not treated as hovered.
                        if (!IsScreenPositionOverUI(GridInventoryInput.singleton.primaryPointerPosition, hoveringItem.gameObject, true))
                        {
                            hoveringItem = null;
                        }
                    }
                }
            }
            // Runs only on a change, so the close event for the old item always precedes the open
            // event for the new one in the same frame.
            if (_hoverItem != hoveringItem) // da we have new hovering item?
            {
                // hover item changed
                if (_hoverItem != null) // hover box close and send event
                {
                    if (_allowItemHoverBox)
                    {
                        if (_hoverBox == null) { LoadHoverBox(); }
                        _hoverBox.Close();
                    }
                    if (OnItemHoverStatusChanged != null)
                    {
                        OnItemHoverStatusChanged(this, _hoverItem, false);
                    }
                }
                if (hoveringItem != null) // hover box open and send event
                {
                    if (_allowItemHoverBox)
                    {
                        if (_hoverBox == null) { LoadHoverBox(); }
                        _hoverBox.SetText(hoveringItem);
                        _hoverBox.Open();
                    }
                    if (OnItemHoverStatusChanged != null)
                    {
                        OnItemHoverStatusChanged(this, hoveringItem, true);
                    }
                }
                _hoverItem = hoveringItem; // change current hover item
            }
            if (_allowItemHoverBox && hoveringItem != null) // keep hover box fallowing pointer
            {
                if (_hoverBox != null)
                {
                    // Item mode anchors the box at the item's right edge: the item position is
                    // divided by the container scale, then width times cell size is added, so a
                    // 2-cell item with cell size 40 shifts it 80 units.
                    if (_hoverBoxBase == HoverBoxBase.Item) // hover box animation is pointer base or item base
                    {
                        Vector2 location = ScreenToViewport(hoveringItem.rectTransform.position);
                        location.x += hoveringItem.GetSize().x * _cellSize;
                        _hoverBox.UpdateWithViewportPosition(location, _hoverBoxTarget, _hoverBoxOffset.x, _hoverBoxOffset.y);
                    }
                    else
                    {
                        _hoverBox.UpdateWithScreenPosition(GridInventoryInput.singleton.primaryPointerPosition, _hoverBoxTarget, _hoverBoxOffset.x, _hoverBoxOffset.y);
                    }
                }
            }
            bool optionsManuallyOpened = false;
            // While the timer is positive the click branch is skipped for this frame entirely.
            if (_clickLockTimer > 0) // click lock timer
            {
                _clickLockTimer -= Time.deltaTime;
            }
            else
            {
                if (!_clickLock)
                {
                    // A click is handled only when the input singleton does not also report a
                    // down-move this frame, so a drag start is not mistaken for a click.
                    if (!GridInventoryInput.singleton.primaryPointerDownMove && GridInventoryInput.singleton.primaryPointerClicked)
                    {
                        if (!GridInventoryItemOptions.isOpen && !GridInventoryAmountSelector.isOpen && !_dragging) // on primary pointer clicked
                        {
                            if (_allowItemOptions) // are options allowed on this inventory?
                            {
                                if (_optionsPanel == null) // try find a gameobject with GridInventoryItemOptions class on scene
                                {
                                    // Falls back to the scene singleton only when no panel was
                                    // assigned; if that is also missing, clicks do nothing.
                                    _optionsPanel = GridInventoryItemOptions.singleton;
                                }
                                if (_optionsPanel != null) // if GridInventoryItemOptions class found then try find the item on clicked position
                                {
                                    Vector2Int coordinates = ScreenPositionToGridCoordinates(GridInventoryInput.singleton.primaryPointerPosition);
                                    if (coordinates.x >= 0 && coordinates.x < _grid.width && coordinates.y >= 0 && coordinates.y < _grid.height)
                                    {
                                        _clickedItem = GetItemOnCoordinates(this, coordinates);
                                        if (_clickedItem != null)
                                        {
                                            // Either the inventory's own options or the item's
                                            // options are enough; ItemClicked later merges them
                                            // and may still find none.
                                            if ((_options != null && _options.Length > 0) || (_clickedItem.options != null && _clickedItem.options.Length > 0)) // it means we found an item wich has options
                                            {
                                                if (IsScreenPositionOverUI(GridInventoryInput.singleton.primaryPointerPosition, _clickedItem.gameObject, true)) // make sure click position is on item (not in background maybe)
                                                {
                                                    // Blocks the drag-start branch below in the same
                                                    // frame, so a click that opens options cannot also
                                                    // pick the item up.
                                                    optionsManuallyOpened = true;
                                                    ItemClicked();
                                                }
                                                else
                                                {
                                                    _clickedItem = null;
                                                }
                                            }
                                            else
                                            {
                                                _clickedItem = null;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Primary pointer down - we have to create dragged item
            if (!optionsManuallyOpened && GridInventoryInput.singleton.primaryPointerDownMove && !GridInventoryItemOptions.isOpen && !GridInventoryAmountSelector.isOpen && !_dragging && _grid != null && _allowTake)
            {
                // Uses the position reported with the down-move rather than the current pointer,
                // so the item under that position is the one picked up.
                Vector2Int pointerCoordinates = ScreenPositionToGridCoordinates(GridInventoryInput.singleton.primaryPointerDownMovePosition);
                _draggedItem = GetItemOnCoordinates(this, pointerCoordinates);
                if (pointerCoordinates.x >= 0 && pointerCoordinates.x < _grid.width && pointerCoordinates.y >= 0 && pointerCoordinates.y < _grid.height)
                {
                    // The grid occupancy test runs before the dictionary scan, so empty cells skip
                    // the lookup.
                    if (_grid.IsCoordinatesHasItem(pointerCoordinates.x, pointerCoordinates.y))
                    {
                        _draggedItem = GetItemOnCoordinates(this, pointerCoordinates);
                        if (_draggedItem != null)
                        {
                            // The item must allow moving and be the topmost UI under the press
                            // position; otherwise _draggedItem is cleared and no drag starts.
                            if (_draggedItem.canBeMoved && IsScreenPositionOverUI(GridInventoryInput.singleton.primaryPointerDownMovePosition, _draggedItem.gameObject, true))
                            {
                                // item has to be dragged
                                _draggedItem._SetDragStatus(true); // drag item (changes its parent)
                                // The anchored y of an item in the container is negative downward,
                                // so it is negated to match the positive-down grid position used
                                // for the offset.
                                Vector2 parentPosition = _draggedItem.rectTransform.anchoredPosition;
                                parentPosition.y *= -1;
                                _originalRotation = _draggedItem.rotation;
                                // Read before reparenting, while the item still belongs to this
                                // inventory's dictionary.
                                _originalCoordinates = GetItemCoordinates(_draggedItem); // Cache original coordinates
                                _originalSize = new Vector2Int(_draggedItem.width, _draggedItem.height ); // Cache original size
                                _baseDragMousePosition = GridInventoryInput.singleton.primaryPointerDownMovePosition;
                                _originalClickedCoordinates = ScreenPositionToGridCoordinates(_baseDragMousePosition); // Cache original clicked coordinates
                                _dragItemBaseOffset = ScreenPositionToGridPosition(_baseDragMousePosition) - parentPosition; // calculate base offset between item position and clicked position
                                // Reparented under the canvas so the item is no longer inside this
                                // container while it follows the pointer across inventories.
                                _draggedItem.rectTransform.SetParent(_canvas.transform); // change drag item parent
                                _baseDragItemPosition = _draggedItem.transform.position; // Cache base position of item
                                // Both caches exclude inactive objects and are not refreshed
                                // during the drag.
                                _inventories = FindObjectsByType<GridInventory>(FindObjectsInactive.Exclude, FindObjectsSortMode.None); // find all inventories on scene
                                _equipmentSlots = FindObjectsByType<GridInventoryEquipmentSlot>(FindObjectsInactive.Exclude, FindObjectsSortMode.None); // find equipment slots 
                                _draggedItem._SetColor(_draggedItem.draggingColor); // change dragged item color to you defined from item settings
                                _stackItem = null; // reset stack base item value
                                _swapItem = null; // reset swap base item value
                                _dragging = true; // start dragging process
                                _dragInventory = this; // cache drag source inventory
                                // Starts false so nothing can be placed until HandleDrag's first
                                // recomputation finds a valid cell.
                                _canPlace = false; // by default dragged item cant place on any postion
                            }
                            else
                            {
                                _draggedItem = null;
                            }
                        }
                    }
                }
            }
            // A secondary press rotates only the source inventory's dragged item, and the flag
            // forces HandleDrag to recompute placement for the new footprint.
            bool draggedRotated = _dragging && _dragInventory == this && GridInventoryInput.singleton.secondaryPointerDown && _draggedItem != null; // test roatate operation
            if (draggedRotated)
            {
                _draggedItem.Rotate();
            }
            // On release HandleDrag runs once with end set, then the static drag state is cleared,
            // so the handling block below is skipped this frame.
            if (_dragging && _dragInventory == this && GridInventoryInput.singleton.primaryPointerUp) // end of drag operation
            {
                if (_draggedItem != null)
                {
                    HandleDrag(true, draggedRotated);
                }
                _dragInventory = null;
                _dragging = false;
            }
            if (_dragging && _draggedItem != null && _dragInventory == this) // handle drag
            {
                HandleDrag(false, draggedRotated);
            }
        }
        #endregion
        /* INTERNAL FUNCTIONS */
        private void HandleDrag(bool end, bool rotated)
        {
            // handle equipment
            Vector2 delta = (Vector2)Input.mousePosition - _baseDragMousePosition;
            // Lerp with 15 * deltaTime closes about a quarter of the remaining gap per frame at 60
            // fps (15 / 60 = 0.25).
            _draggedItem.transform.position = Vector2.Lerp(_draggedItem.transform.position, _baseDragItemPosition + delta, 15.0f * Time.deltaTime); // Make dragging item smooth
            GridInventory targetInventory = null;
            GridInventoryEquipmentSlot targetEquipmentSlot = null;
            Vector2Int pointerCoordinates = Vector2Int.zero;
            // The first unlocked slot in cache order that reports the item over it wins; when a
            // slot is found, inventories are not searched.
            if (_equipmentSlots != null)
            {
                for (int i = 0; i < _equipmentSlots.Length; i++)
                {
                    if (!_equipmentSlots[i].locked)
                    {
                        if (_equipmentSlots[i].IsItemIsOver(_draggedItem))
                        {
                            targetEquipmentSlot = _equipmentSlots[i];
                            break;
                        }
                    }
                }
            }
            // End handle equipment
            if (_inventories != null)
            {
                if (targetEquipmentSlot == null)
                {
                    for (int i = 0; i < _inventories.Length; i++) // find hovering inventory
                    {
                        if (_inventories[i]._allowAdd) // does cached inventroy allow dragging items into that ?
                        {
                            // Uses the dragged item's own position, not the pointer, rounded to
                            // the nearest cell: a grid position of (55, 70) with cell size 40
                            // gives (1.375, 1.75), which becomes (1, 2).
                            pointerCoordinates = _inventories[i].ScreenPositionToGridCoordinates(_draggedItem.rectTransform.position, false); // calculate hovering position on target grid 
                            // The first inventory in cache order whose bounds contain the cell
                            // wins, even when several inventories overlap on screen.
                            if (pointerCoordinates.x >= 0 && pointerCoordinates.y >= 0 && pointerCoordinates.x < _inventories[i]._grid.width && pointerCoordinates.y < _inventories[i]._grid.height) // make sure position is correct
                            {
                                targetInventory = _inventories[i]; // hey ! we found it. 
                                break;
                            }
                        }
                    }
                }
            }
            // Do variables reset to default state on hovering not changed 
            bool isItemToItemOperation = false;
            // Placement is recomputed on release, rotation, no target, a changed inventory or a
            // changed cell; otherwise last frame's stack, swap, canPlace and tints stay in effect.
            if (end || rotated || targetInventory == null || _lastInventory != targetInventory || pointerCoordinates != _lastCoordinates)
            {
                // cahnged so reset
                _stackItem = null;
                _swapItem = null;
                _canPlace = false;
                // Previous tints are restored before new ones are applied, so only the current
                // footprint stays coloured.
                ClearDragChangedCells();
                // end reset
                if (targetInventory != null) // if we found a hovering inventory we start doing some computations
                {
                    if (_placeCheckMethod == PlaceCheckMethod.Method1) // This is first method of item hovering placement. based on top-left corner of item (more like craftix)
                    {
                        // Within the same inventory the item's old cells still count as occupied
                        // in the grid, so the overload that ignores its original rectangle is
                        // used.
                        if (_draggedItem.inventory != null && targetInventory == _draggedItem.inventory) // Is target inventory equal to original inventory ?
                        {
                            // Example: a 2x1 item at (0,0) moved to (1,0); cell (1,0) is still
                            // occupied by itself but lies inside the original rectangle, so it is
                            // skipped and placement succeeds.
                            _canPlace = targetInventory.CanItemBePlacedInCoordinates(pointerCoordinates, _draggedItem.width, _draggedItem.height, _originalCoordinates, _originalSize.x, _originalSize.y); // Need extra check if target inventory is same as drag source
                        }
                        else // Target inventory is not equal to original inventory so no need to extra check
                        {
                            _canPlace = CanItemBePlacedInCoordinates(targetInventory, pointerCoordinates, _draggedItem.width, _draggedItem.height);
                        }
                        if (!_canPlace) // this code can find target items to stack or swap
                        {
                            // can't place.
                            // search for stack or swap
                            _stackItem = GetItemOnCoordinates(targetInventory, pointerCoordinates);
                            // The item under the hovered cell becomes a stack candidate; failing
                            // any condition below turns it into a swap candidate or clears it.
                            if (_stackItem != null)
                            {
                                // Stacking needs both inventories to allow stacks, both to allow
                                // cross-inventory stacks when the items live in different
                                // inventories, equal rotation, and CanItemsBeStacked.
                                if (!_allowStack || !targetInventory._allowStack || ((!_allowCrossInventoryStack || !targetInventory._allowCrossInventoryStack) && _stackItem.inventory != _draggedItem.inventory) || _stackItem.rotation != _draggedItem.rotation || !CanItemsBeStacked(_stackItem, _draggedItem))
                                {
                                    // not stackable
                                    if (_allowSwap && targetInventory._allowSwap)
                                    {
                                        // && binds tighter than ||, so a swap passes when both
                                        // inventories allow cross-inventory swaps or when both
                                        // items already share an inventory.
                                        if (_allowCrossInventorySwap && targetInventory._allowCrossInventorySwap || _stackItem.inventory == _draggedItem.inventory)
                                        {
                                            if (CanItemsBeSwapped(_stackItem, _draggedItem))
                                            {
                                                _swapItem = _stackItem;
                                            }
                                        }
                                    }
                                    // Cleared after the swap decision so a non-stackable item
                                    // never remains as a stack target.
                                    _stackItem = null;
                                }
                            }
                        }
                    }
                    else // This is second method of item hovering check. This method cache all corners of item and calculate the place. (more like escape from tarkov)
                    {
                        // Method2 tries the hovered cell and then its eight neighbours in this
                        // order as top-left; the first that fits replaces pointerCoordinates, so
                        // the drop may shift by one cell.
                        List<Vector2Int> itemCorners = new List<Vector2Int>();
                        itemCorners.Add(pointerCoordinates);
                        itemCorners.Add(pointerCoordinates + new Vector2Int(0, -1));
                        itemCorners.Add(pointerCoordinates + new Vector2Int(-1, -1));
                        itemCorners.Add(pointerCoordinates + new Vector2Int(-1, 0));
                        itemCorners.Add(pointerCoordinates + new Vector2Int(-1, 1));
                        itemCorners.Add(pointerCoordinates + new Vector2Int(1, -1));
                        itemCorners.Add(pointerCoordinates + new Vector2Int(1, 0));
                        itemCorners.Add(pointerCoordinates + new Vector2Int(1, 1));
                        itemCorners.Add(pointerCoordinates + new Vector2Int(0, 1));
                        for (int i = 0; i < itemCorners.Count; i++) // loop on cached corners.
                        {
                            // Neighbours outside the target grid are skipped, e.g. (-1,0) when
                            // hovering column 0.
                            if (itemCorners[i].x >= 0 && itemCorners[i].y >= 0 && itemCorners[i].x < targetInventory._grid.width && itemCorners[i].y < targetInventory._grid.height) // First of all make sure position is valid
                            {
                                if (_draggedItem.inventory != null && targetInventory == _draggedItem.inventory) // Is target inventory equal to original inventory ?
                                {
                                    _canPlace = targetInventory.CanItemBePlacedInCoordinates(itemCorners[i], _draggedItem.width, _draggedItem.height, _originalCoordinates, _originalSize.x, _originalSize.y); // Need extra check
                                }
                                else // Target inventory is not equal to original inventory so no need to extra check
                                {
                                    _canPlace = CanItemBePlacedInCoordinates(targetInventory, itemCorners[i], _draggedItem.width, _draggedItem.height);
                                }
                                if (_canPlace)
                                {
                                    // yes ! we found a place. fine. make it permanent.
                                    pointerCoordinates = itemCorners[i];
                                    break;
                                }
                                else // try find stackable or swapable item to make it permanent
                                {
                                    // The stack or swap candidate is taken from the originally
                                    // hovered cell on every iteration, not from the neighbour
                                    // being tried.
                                    _stackItem = GetItemOnCoordinates(targetInventory, pointerCoordinates);
                                    if (_stackItem != null)
                                    {
                                        if (_allowStack && targetInventory._allowStack && ((_allowCrossInventoryStack && targetInventory._allowCrossInventoryStack || _stackItem.inventory == _draggedItem.inventory) && _stackItem.rotation == _draggedItem.rotation && CanItemsBeStacked(_stackItem, _draggedItem)))
                                        {
                                            // A stackable item ends the search with _stackItem
                                            // kept and _canPlace false, so the stack branch below
                                            // handles it.
                                            break;
                                        }
                                        else
                                        {
                                            if (_allowSwap && targetInventory._allowSwap)
                                            {
                                                if (_allowCrossInventorySwap && targetInventory._allowCrossInventorySwap || _stackItem.inventory == _draggedItem.inventory)
                                                {
                                                    if (CanItemsBeSwapped(_stackItem, _draggedItem))
                                                    {
                                                        _swapItem = _stackItem;
                                                    }
                                                }
                                            }
                                            _stackItem = null;
                                            if (_swapItem != null)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // A found place either completes on release or tints the cells; stack and swap
                    // candidates are empty in this case.
                    if (_canPlace) // we have a place
                    {
                        if (end) // drag mouse released
                        {
                            isItemToItemOperation = true; 
                            _draggedItem._SetColor(_draggedItem.defaultColor); // reset item color
                            // The footprint was already validated, so _Add is told to skip the
                            // check; it removes the item from its source inventory before adding
                            // it.
                            targetInventory._Add(_draggedItem, pointerCoordinates.x, pointerCoordinates.y, _draggedItem.rotation, true);
                        }
                        else // change needed cells color to indicate item placement
                        {
                            // Tints every target cell inside the footprint; coordinates missing
                            // from _cells are skipped.
                            for (int x = pointerCoordinates.x; x < pointerCoordinates.x + _draggedItem.width; x++)
                            {
                                for (int y = pointerCoordinates.y; y < pointerCoordinates.y + _draggedItem.height; y++)
                                {
                                    if (targetInventory._cells.ContainsKey(new Vector2Int(x, y)))
                                    {
                                        Image cellImage = targetInventory._cells[new Vector2Int(x, y)];
                                        _dragChangedCells.Add(cellImage, cellImage.color);
                                        cellImage.color = _goodPlaceColor; // change color
                                    }
                                }
                            }
                            // The dragged item is made transparent so the green cells beneath show
                            // where it will land.
                            _draggedItem._SetColor(Color.clear); // set dragged item color transparent
                        }
                    }
                }
                else
                {
                    // refresh indicator -world
                    Vector2 touchPos = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
                    // With no target inventory the pointer is projected through the main camera
                    // and a 0.1-radius circle hit maps the collider's name through BodyPartsNodes
                    // to the selected part, defaulting to Belly.
                    float radius = 0.1f;
                    Collider2D hit = Physics2D.OverlapCircle(touchPos, radius);
                    if(hit != null)
                    {
                        if(GlobalParameters.BodyPartsNodes.ContainsKey(hit.gameObject.name))
                        {
                            UIManager.Instance.SelectedPart = GlobalParameters.BodyPartsNodes[hit.gameObject.name];
                        }
                        else
                        {
                            UIManager.Instance.SelectedPart = GlobalParameters.BodyParts.Belly;
                        }
                    }
                    else
                    {
                        UIManager.Instance.SelectedPart = GlobalParameters.BodyParts.Belly;
                    }
                }
            }
            // A stack candidate tints the item with the stack colour while dragging and runs
            // StackItems on release; StackItems may open the amount selector and finish later.
            if (targetInventory != null && _stackItem != null && _stackItem != _draggedItem && _draggedItem != null) // this fancy code changes item color that can be staked and also handling stack operation when player release mouse button
            {
                if (end) // change color
                {
                    _draggedItem._SetColor(Color.clear);
                    StackItems(_stackItem, _draggedItem); // stack items
                }
                else
                {
                    _draggedItem._SetColor(_stackColor);
                }
            }
            else if (targetInventory != null && _swapItem != null && _draggedItem != null)
            {
                if (end) // change color
                {
                    // Inventories and coordinates are captured first because the removals below
                    // detach both items from their inventories.
                    GridInventory inventory1 = _swapItem.inventory;
                    GridInventory inventory2 = _draggedItem.inventory;
                    if (inventory1 != null && inventory2 != null)
                    {
                        isItemToItemOperation = true;      
                        Vector2Int baseCoordinates = _swapItem.GetCoordinates(); // cache item getcoordinates because we reset inventory to got coordinates
                        Vector2Int othreCoordinates = _draggedItem.GetCoordinates();
                        // Each item is removed with destroy false, so both GameObjects survive to
                        // be re-added.
                        _swapItem.Remove(false);
                        _draggedItem.Remove(false);
                        _draggedItem._SetColor(Color.clear); // reset color to default
                        _swapItem._SetColor(Color.clear);   // reset color to default
                        Remove(_swapItem, false); // remove it from all inventory references
                        Remove(_draggedItem, false); // remove it from all inventory references
                        // Each item goes to the other's top-left in its originalRotation;
                        // CanItemsBeSwapped required equal sizes in that rotation, so the freed
                        // footprints match. Add still checks free cells.
                        Add(inventory1, _draggedItem, baseCoordinates.x, baseCoordinates.y, false, _draggedItem.originalRotation); // swap items -opposite-
                        Add(inventory2, _swapItem, othreCoordinates.x, othreCoordinates.y, false, _swapItem.originalRotation); // swap items
                    }
                }
                else
                {
                    _draggedItem._SetColor(_swapColor);
                }
            }
            else if (targetInventory == null || !_canPlace) // reset color to default
            {
                // With no valid place, the item turns the can't-place colour if its rectangle
                // overlaps any cached inventory's container, and its dragging colour otherwise.
                bool gridOverlaps = false;
                if(!_canPlace && _inventories != null)
                {
                    for (int i = 0; i < _inventories.Length; i++) // find  inventory
                    {
                        if(_inventories[i].IsAnyPartOfItemIsInsideGrid(_draggedItem))
                        {
                            gridOverlaps = true;
                        }
                    }
                }
                if(gridOverlaps)
                {
                    _draggedItem._SetColor(_cantPlaceColor);
                }
                else
                {
                    _draggedItem._SetColor(_draggedItem.draggingColor);
                }
            }
            // A slot is tinted only when first entered, choosing the good or can't colour from
            // CanItemBeInserted.
            if (targetEquipmentSlot != null)
            {
                if (_lastEquipmentSlot != targetEquipmentSlot)
                {
                    if (targetEquipmentSlot.CanItemBeInserted(_draggedItem))
                    {
                        targetEquipmentSlot._SetColor(targetEquipmentSlot.goodPlaceColor);
                    }
                    else
                    {
                        targetEquipmentSlot._SetColor(targetEquipmentSlot.cantPlaceColor);
                    }
                }
            }
            // Stored after this frame's work so the next call can test whether the hover changed.
            _lastInventory = targetInventory;
            _lastCoordinates = pointerCoordinates;
            // Leaving a slot resets its tint to clear before the new slot is remembered.
            if (_lastEquipmentSlot != null)
            {
                if (_lastEquipmentSlot != targetEquipmentSlot)
                {
                    _lastEquipmentSlot._SetColor(Color.clear);
                }
            }
            _lastEquipmentSlot = targetEquipmentSlot;
            // Release handling: clears the drag status, tries an equipment insert, then tries
            // body-part use and returns the item, and always restores cell tints.
            if (end)
            {
                _draggedItem._SetDragStatus(false); // drag ended
                bool equipmentCompleted = false; // equipment
                if (targetEquipmentSlot != null)
                {
                    targetEquipmentSlot._SetColor(Color.clear);
                    // Insert reports success; on failure the item falls through to the
                    // return-to-inventory path.
                    if (targetEquipmentSlot.Insert(_draggedItem))
                    {
                        equipmentCompleted = true;
                    }
                }
                // isItemToItemOperation is set only by a placement or a completed swap, so a
                // stacked, dropped-outside or failed-equip item reaches this block.
                if (!isItemToItemOperation && !equipmentCompleted) // Try to use it on a body part
                {
                    // refresh indicator -world
                    Vector2 touchPos = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
                    float radius = 0.1f;
                    Collider2D hit = Physics2D.OverlapCircle(touchPos, radius);
                    if(hit != null)
                    {
                        if(GlobalParameters.BodyPartsNodes.ContainsKey(hit.gameObject.name))
                        {
                            BodyParts selectedPart = GlobalParameters.BodyPartsNodes[hit.gameObject.name];
                            // A steroid needs IsAvaToUse to accept its InWay route for the part
                            // and the player's gold to be at least its price; otherwise "Failed"
                            // is shown.
                            if(_draggedItem.CurGridItemData is SteroidItemProperties)
                            {
                                SteroidItemProperties curSteroid = _draggedItem.CurGridItemData as SteroidItemProperties;
                                if(curSteroid != null && GlobalParameters.IsAvaToUse(selectedPart, curSteroid.InWay) && ControlPlayerManager.Instance.CurGold >= curSteroid.Price)
                                {
                                    GameManager.Instance.Player.UseItem(_draggedItem.CurGridItemData, selectedPart, hit.transform);
                                    
                                    // On success the item is applied, removed from its inventory
                                    // with destroy set, and GameManager.Buy is called with a 1x1
                                    // size.
                                    Remove(_draggedItem, true);
                                    GameManager.Instance.Buy(this, _draggedItem, new Vector2Int(1,1));
                                }
                                else
                                {
                                    GameManager.Instance.Player.AddFloatText("Failed", Color.red);
                                }
                            }
                            else if(_draggedItem.CurGridItemData is FoodItemProperties)
                            {
                                FoodItemProperties curFood = _draggedItem.CurGridItemData as FoodItemProperties;
                                // Food uses the Oral route for the part check; the gold test and
                                // success steps match the steroid branch.
                                if(curFood != null && GlobalParameters.IsAvaToUse(selectedPart, InType.Oral) && ControlPlayerManager.Instance.CurGold >= curFood.Price)
                                {
                                    GameManager.Instance.Player.UseItem(_draggedItem.CurGridItemData, selectedPart, hit.transform);
                                    
                                    Remove(_draggedItem, true);
                                    GameManager.Instance.Buy(this, _draggedItem, new Vector2Int(1,1));
                                }
                                else
                                {
                                    GameManager.Instance.Player.AddFloatText("Failed", Color.red);
                                }
                            }
                        }
                    }
                    // The item goes back under this container with its rotation at drag start, and
                    // Move is called with no target.
                    _draggedItem.rectTransform.SetParent(_container); // return item to inventory's container
                    _draggedItem.Rotate(_originalRotation);
                    _draggedItem.Move();
                    // The body-part indicator is reset to Belly whenever this fallback path runs.
                    UIManager.Instance.SelectedPart = GlobalParameters.BodyParts.Belly;
                }
                ClearDragChangedCells(); // reset changed cells colors (red or green)
            }
        }
        /// <summary>
        /// Builds an id-to-style map of options: inventory-level options first, then the item's
        /// custom options added or replacing them; for a duplicate id the first entry wins.
        /// </summary>
        private void ItemClicked()
        {
            Dictionary<int, GridInventoryItemOptions.Style> allowedOptions = new Dictionary<int, GridInventoryItemOptions.Style>(); // make list of allowed options 
            if (_allowItemOptions)
            {
                if (_options != null)
                {
                    for (int i = 0; i < _options.Length; i++)
                    {
                        if (!allowedOptions.ContainsKey((int)_options[i].id))
                        {
                            allowedOptions.Add((int)_options[i].id, _options[i].style);
                        }
                    }
                }
            }
            // Item options count only when customOptions is set, even if its options array is
            // non-empty.
            if (_clickedItem.customOptions)
            {
                if (_clickedItem.optionsBehavior == GridInventoryItem.OptionsBehavior.Replace)
                {
                    // Replace drops the inventory options so only the item's own remain.
                    allowedOptions.Clear();
                }
                if (_clickedItem.options != null)
                {
                    for (int i = 0; i < _clickedItem.options.Length; i++)
                    {
                        if (!allowedOptions.ContainsKey((int)_clickedItem.options[i].id))
                        {
                            allowedOptions.Add((int)_clickedItem.options[i].id, _clickedItem.options[i].style);
                        }
                    }
                }
            }
            if (allowedOptions.Count > 0) // if we have some allowed options then
            {
                // Locks clicks until ItemOptionResult runs, whichever result the panel returns.
                _clickLock = true;
                _optionsPanel.Open(_clickedItem, allowedOptions, ItemOptionResult); // open options panel
            }
            else
            {
                _clickedItem = null; // no valid option. so forget the item
            }
        }

        // Event handler that gets called when user selects an option on options panel
        private void ItemOptionResult(GridInventoryItem item, GridInventoryItemOptions.Result result, int selectedOption)
        {
            // Events fire only for Selected; any other result just releases the lock and forgets
            // the item.
            if (result == GridInventoryItemOptions.Result.Selected) // call events
            {
                if (OnItemOptionClicked != null)
                {
                    OnItemOptionClicked(this, item, selectedOption);
                }
                if (_onItemOptionClicked != null)
                {
                    _onItemOptionClicked.Invoke(this, item, selectedOption);
                }
            }
            // The short timer keeps the same pointer action that closed the panel from being
            // handled as a new click.
            _clickLockTimer = 0.2f;
            _clickLock = false;
            _clickedItem = null; // forget selected item
        }



        /// <summary>
        /// The reason is the int passed to the selector in StackItems; only the Stack case is
        /// handled and other reasons do nothing.
        /// </summary>
        private void StackAmountSelectResult(GridInventoryAmountSelector.Result result, int amount, int reason)
        {
            switch ((SelectorReason)reason)
            {
                case SelectorReason.Stack:
                    if (_stackTargetItem != null)
                    {
                        // The hidden source item is shown again before the result is checked, so a
                        // cancel leaves it unchanged and visible.
                        _stackTargetItem.gameObject.SetActive(true);
                    }
                    if (result == GridInventoryAmountSelector.Result.Confirmed && _stackTargetItem != null && _stackBaseItem != null)
                    {
                        if (amount > 0)
                        {
                            // Example: source 8, base 15 of 20 gives capacity 5; a request of 7 is
                            // cut to 5, leaving 3, so the base gains 5 and the source drops to 3.
                            int availableAmount = _stackTargetItem.amount;
                            int capacity = _stackBaseItem.maxStack - _stackBaseItem.amount;
                            if (_stackBaseItem.infiniteStack)
                            {
                                // An infinite stack accepts exactly the requested amount, so only
                                // the source's amount limits it.
                                capacity = amount;
                            }
                            if (capacity > 0 && availableAmount > 0)
                            {
                                if (amount > capacity)
                                {
                                    amount = capacity;
                                }
                                if (amount > availableAmount)
                                {
                                    amount = availableAmount;
                                }
                                int remaining = 0;
                                if (availableAmount > amount)
                                {
                                    remaining = availableAmount - amount;
                                }
                                // When everything moves, e.g. 8 requested of 8 with capacity 10,
                                // the source is removed and destroyed and the base gains all 8.
                                if (remaining <= 0)
                                {
                                    _stackTargetItem.Remove(true);
                                    _stackBaseItem.AddAmount(availableAmount);
                                }
                                else
                                {
                                    _stackBaseItem.AddAmount(amount);
                                    _stackTargetItem.ReduceAmount(amount, true);
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Moves amounts from itemToStack into baseItem. When both amount and capacity exceed 1 the
        /// amount selector decides; otherwise the merge happens at once.
        /// </summary>
        private void StackItems(GridInventoryItem baseItem, GridInventoryItem itemToStack)
        {
            int amount = itemToStack.amount;
            int capacity = baseItem.maxStack - baseItem.amount;
            if (baseItem.infiniteStack)
            {
                capacity = amount;
            }
            // Nothing happens when the base is full or the source is empty.
            if (capacity > 0 && amount > 0)
            {
                int remaining = 0;
                if (amount > capacity)
                {
                    remaining = amount - capacity;
                }
                // Example: amount 8, capacity 5 opens the selector for 1 to 5. With amount 1 and
                // capacity 4 the source is destroyed and the base gains 1; with amount 5 and
                // capacity 1 the base gains 1 and the source keeps 4.
                if (amount > 1 && capacity > 1)
                {
                    _stackTargetItem = itemToStack;
                    _stackBaseItem = baseItem;
                    // The source is hidden while the selector is open; StackAmountSelectResult
                    // shows it again.
                    _stackTargetItem.gameObject.SetActive(false);
                    int maxAmount = capacity;
                    if (maxAmount > amount)
                    {
                        maxAmount = amount;
                    }
                    GridInventoryAmountSelector.singleton.Open("How many to stack?", 1, 1, maxAmount, StackAmountSelectResult, (int)SelectorReason.Stack);
                }
                else
                {
                    if (remaining <= 0)
                    {
                        itemToStack.Remove(true);
                        baseItem.AddAmount(amount);
                    }
                    else
                    {
                        baseItem.AddAmount(capacity);
                        itemToStack.ReduceAmount(capacity, true);
                    }
                }
            }
        }

        /// <summary>
        /// Restores every tinted cell to the colour it had before the drag touched it, then empties
        /// the record.
        /// </summary>
        private void ClearDragChangedCells()
        {
            if (_dragChangedCells.Count > 0)
            {
                foreach (KeyValuePair<Image, Color> cell in _dragChangedCells)
                {
                    cell.Key.color = cell.Value;
                }
                _dragChangedCells.Clear();
            }
        }
        #region Darw Inventory
        /// <summary>
        /// Sizes the layout and container from columns, slots and cell size: 6 columns, 60 slots
        /// and 40 units give 240 x 400, while 62 slots give ceil(10.33) = 11 rows and 440.
        /// </summary>
        private void Initialize()
        {
            Vector2 layoutSize = new Vector2(_columns * _cellSize, Mathf.CeilToInt((float)_slots / (float)_columns) * _cellSize);
            Vector2 anchor = Vector2.zero;
            // Anchor and pivot share the same top point (left, right or centre), so the grid
            // always extends downward from the top edge.
            if (_anchor == Anchor.Left)
            {
                anchor = new Vector2(0, 1.0f);
            }
            else if (_anchor == Anchor.Right)
            {
                anchor = new Vector2(1.0f, 1.0f);
            }
            else
            {
                anchor = new Vector2(0.5f, 1.0f);
            }
            // Setting canvas
            if (!_canvas) { _canvas = GetComponentInParent<Canvas>(true); }
            // With no parent canvas the first canvas found is used and this object is reparented
            // under it; without any canvas an error is logged.
            if (!_canvas)
            {
                _canvas = FindFirstObjectByType<Canvas>();
                if (_canvas)
                {
                    transform.SetParent(_canvas.transform);
                }
            }
            if (!_canvas)
            {
                Debug.LogError("There is no canvas in your scene.");
            }
            // Setting layout
            if (_layout == null)
            {
                // An existing child named "Layout" is reused, so regenerating does not stack
                // duplicate layouts.
                Transform layoutTransform = transform.Find("Layout");
                if (layoutTransform != null) { _layout = layoutTransform.GetComponent<RectTransform>(); }
            }
            if (_layout == null)
            {
                _layout = (new GameObject("Layout", typeof(RectTransform))).GetComponent<RectTransform>();
                _layout.SetParent(transform);
                _layout.SetAsFirstSibling();
            }
            // Scale, size, anchors and position are reset on every call, including for a reused
            // child.
            _layout.localScale = Vector3.one;
            _layout.sizeDelta = layoutSize;
            _layout.anchorMin = anchor;
            _layout.anchorMax = anchor;
            _layout.pivot = anchor;
            _layout.anchoredPosition = Vector2.zero;
            // Setting container
            if (_container == null)
            {
                Transform containerTransform = transform.Find("Container");
                if (containerTransform != null) { _container = containerTransform.GetComponent<RectTransform>(); }
            }
            if (_container == null)
            {
                _container = (new GameObject("Container", typeof(RectTransform))).GetComponent<RectTransform>();
                _container.SetParent(transform);
                _container.SetAsLastSibling();
            }
            _container.localScale = Vector3.one;
            _container.sizeDelta = layoutSize;
            _container.anchorMin = anchor;
            _container.anchorMax = anchor;
            _container.pivot = anchor;
            _container.anchoredPosition = Vector2.zero;
        }

        /* INVENTORY GEOMETRY */
        private void CreateCells()
        {
            // Cells are made row by row and counted; with 6 columns and 8 slots, counts 9 to 12 in
            // the second row are blank.
            _cells.Clear();
            int width = _grid.array.GetLength(0);
            int height = _grid.array.GetLength(1);
            int counter = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    counter++;
                    CreateCell(new Vector2Int(x, y), (counter > _slots));
                }
            }
        }

        private void CreateCell(Vector2Int coordinates, bool blank)
        {
            // The y is negated because anchored y grows upward while grid rows grow downward: cell
            // (2,3) at size 40 sits at (80, -120).
            Vector2 location = GetCellLocalAnchorPosition(coordinates.x, coordinates.y);
            location.y = -location.y;
            Image cell = ((new GameObject("Cell", typeof(RectTransform))).AddComponent<Image>());
            cell.transform.SetParent(_layout);
            cell.transform.localScale = Vector3.one;
            // Cells do not block raycasts, so IsScreenPositionOverUI reaches item views instead of
            // the cell under them.
            cell.raycastTarget = false;
            cell.color = blank ? Color.clear : _cellsDefaultColor;
            cell.rectTransform.anchorMax = new Vector2(0.0f, 1.0f);
            cell.rectTransform.anchorMin = new Vector2(0.0f, 1.0f);
            cell.rectTransform.pivot = new Vector2(0.0f, 1.0f);
            cell.rectTransform.sizeDelta = new Vector2(_cellSize, _cellSize);
            cell.rectTransform.anchoredPosition = location;
            _cells.Add(coordinates, cell);
        }

        private void CreateGrid()
        {
            // A new Grid means every cell starts free; items must be re-added to occupy it again.
            _grid = new GridInventoryTools.Grid(_columns, _slots);
        }

        /// <summary>
        /// Draws a line on every cell boundary; unless blank slots are drawn, lines around unused
        /// cells of the last row are shortened.
        /// </summary>
        private void DrawLines()
        {
            int blanks = (_grid.width * _grid.height) - _grid.slots;
            // Usable cells in the last row: 6 columns and 8 slots make a 6x2 grid with 4 blanks,
            // so width is 2.
            int width = _grid.width - blanks;
            // Vertical lines
            int lines = _grid.array.GetLength(0);
            for (int x = 0; x <= lines; x++)
            {
                // Vertical lines to the right of the last usable column stop one row short: in the
                // 6x2 example lines at x 3 to 6 span one row.
                float length = _grid.height * _cellSize;
                if (!_drawBlankSlots && blanks > 0 && x > width)
                {
                    length = (_grid.height - 1) * _cellSize;
                }
                CreateLine(LineType.Vertical, length, GetCellLocalAnchorPosition(x, 0));
            }
            // Horizontal lines
            lines = _grid.array.GetLength(1);
            for (int y = 0; y <= lines; y++)
            {
                float length = _grid.width * _cellSize;
                if (!_drawBlankSlots && blanks > 0)
                {
                    // The bottom line is cut to the usable width, as is the line above it when
                    // fewer slots than columns exist; in the 6x2 example the bottom line spans 2
                    // cells.
                    if (y == lines || (y == lines - 1 && _grid.slots < _grid.width))
                    {
                        length = width * _cellSize;
                    }
                }
                CreateLine(LineType.Horizontal, length, GetCellLocalAnchorPosition(0, y));
            }
        }

        /// <summary>
        /// Multiplies a coordinate by cell size with y still positive; callers negate y for
        /// anchored positions.
        /// </summary>
        public Vector2 GetCellLocalAnchorPosition(int x, int y)
        {
            return (new Vector2(x, y)) * _cellSize;
        }

        /// <summary>
        /// Skips zero or negative lengths. Horizontal lines are centred vertically on their
        /// boundary and vertical lines hang from it, both using the thickness setting.
        /// </summary>
        private void CreateLine(LineType type, float length, Vector2 position)
        {
            if (length <= 0)
            {
                return;
            }
            Image line = ((new GameObject("Line", typeof(RectTransform))).AddComponent<Image>());
            line.transform.SetParent(_layout);
            line.transform.localScale = Vector3.one;
            line.raycastTarget = false;
            line.color = _linesColor;
            line.rectTransform.anchorMax = new Vector2(0.0f, 1.0f);
            line.rectTransform.anchorMin = new Vector2(0.0f, 1.0f);
            if (type == LineType.Horizontal)
            {
                line.rectTransform.pivot = new Vector2(0.0f, 0.5f);
                line.rectTransform.sizeDelta = new Vector2(length, _linesThickness);
                // Negated so horizontal lines go down from the top anchor like the cells.
                position.y = -position.y;
            }
            else
            {
                line.rectTransform.pivot = new Vector2(0.5f, 1.0f);
                line.rectTransform.sizeDelta = new Vector2(_linesThickness, length);
            }
            line.rectTransform.anchoredPosition = position;
        }

        /// <summary>
        /// Walks children from last to first; play mode uses deferred Destroy while edit mode needs
        /// DestroyImmediate.
        /// </summary>
        private void ClearLayout()
        {
            if (_layout == null) { return; }
            for (int i = _layout.childCount - 1; i >= 0; i--)
            {
                if (!Application.isEditor || Application.isPlaying)
                {
                    Destroy(_layout.GetChild(i).gameObject);
                }
                else
                {
                    DestroyImmediate(_layout.GetChild(i).gameObject);
                }
            }
        }
        /// <summary>
        /// Destroys every item view under the container, so the dictionary must be cleared as well,
        /// as Bind and Unbind do.
        /// </summary>
        private void ClearContainer()
        {
            if (_container == null) { return; }
            for (int i = _container.childCount - 1; i >= 0; i--)
            {
                if (!Application.isEditor || Application.isPlaying)
                {
                    Destroy(_container.GetChild(i).gameObject);
                }
                else
                {
                    DestroyImmediate(_container.GetChild(i).gameObject);
                }
            }
        }
        #endregion
        #region Mouse Position
        /// <summary>
        /// Turns a screen position into layout units measured from the layout's top-left, with x
        /// rightward and y downward.
        /// </summary>
        private Vector2 ScreenPositionToGridPosition(Vector2 position)
        {
            
            Vector2 layoutPosition = _layout.position;
            position -= layoutPosition;
            position.x /= _layout.lossyScale.x;
            position.y /= _layout.lossyScale.y;
            if (_anchor != Anchor.Left)
            {
                if (_anchor == Anchor.Right)
                {
                    // With the pivot at the top centre or top right, half or the full layout width
                    // is added to measure from the left edge.
                    position.x += _layout.sizeDelta.x;
                }
                else
                {
                    position.x += _layout.sizeDelta.x * 0.5f;
                }
            }
            // Example with left anchor, layout at (100, 500), scale 1 and pointer (190, 430):
            // subtracting gives (90, -70) and flipping gives (90, 70), which floors to cell (2, 1)
            // at size 40.
            position.y *= -1;
            return position;
        }

        private Vector2Int ScreenPositionToGridCoordinates(Vector2 position, bool floor = true)
        {
            position = ScreenPositionToGridPosition(position);
            return GridPositionToGridCoordinates(position, floor);
        }

        private Vector2Int GridPositionToGridCoordinates(Vector2 position, bool floor = true)
        {
            Vector2Int coordinates = Vector2Int.zero;
            // Flooring picks the cell containing the point; rounding picks the nearest cell
            // corner, e.g. 1.6 gives 1 floored but 2 rounded.
            coordinates.x = floor ? Mathf.FloorToInt(position.x / _cellSize) : Mathf.RoundToInt(position.x / _cellSize);
            coordinates.y = floor ? Mathf.FloorToInt(position.y / _cellSize) : Mathf.RoundToInt(position.y / _cellSize);
            return coordinates;
        }

        /// <summary>
        /// Like the static check, but cells inside the self rectangle are skipped without asking
        /// the grid, so an item's old footprint does not block its own move.
        /// </summary>
        private bool CanItemBePlacedInCoordinates(Vector2Int coordinates, int width, int height, Vector2Int selfCoordinates, int selfWidth, int selfHeight)
        {
            for (int x = coordinates.x; x < coordinates.x + width; x++)
            {
                for (int y = coordinates.y; y < coordinates.y + height; y++)
                {
                    if (x < selfCoordinates.x || x >= selfCoordinates.x + selfWidth || y < selfCoordinates.y || y >= selfCoordinates.y + selfHeight)
                    {
                        if (!_grid.IsCoordinatesFree(x, y))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Builds the item's rectangle in this grid's positive-down layout units and tests it
        /// against the container's size, so any partial overlap counts.
        /// </summary>
        private bool IsAnyPartOfItemIsInsideGrid(GridInventoryItem item)
        {
            Vector2 itemPosition = ScreenPositionToGridPosition(item.rectTransform.position);
            Rect BoxA = new Rect(0, 0, _container.sizeDelta.x, _container.sizeDelta.y);
            Rect BoxB = new Rect(itemPosition.x, itemPosition.y, item.rectTransform.sizeDelta.x, item.rectTransform.sizeDelta.y);
            if(BoxB.Overlaps(BoxA))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Raycasts all UI at the position; a result with index 0 matches when it is the object
        /// itself or, with acceptObjectParent, a descendant of it.
        /// </summary>
        private bool IsScreenPositionOverUI(Vector2 position, GameObject ui, bool acceptObjectParent = false)
        {
            PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
            pointerEventData.position = position;
            List<RaycastResult> list = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerEventData, list);
            if (list.Count > 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].index == 0)
                    {
                        if (list[i].gameObject == ui)
                        {
                            return true;
                        }
                        else if (acceptObjectParent)
                        {
                            Transform parent = list[i].gameObject.transform.parent;
                            while (parent != null)
                            {
                                if (parent.gameObject == ui)
                                {
                                    return true;
                                }
                                parent = parent.parent;
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Divides by the container's world scale, giving units comparable to cell size for the
        /// hover box.
        /// </summary>
        private Vector2 ScreenToViewport(Vector2 position)
        {
            position.x /= _container.lossyScale.x;
            position.y /= _container.lossyScale.y;
            return position;
        }
        #endregion
        #region Hover Box
        /// <summary>
        /// Prefers an active hover box already in the scene; otherwise it instantiates the first
        /// one from Resources under the first active canvas, and stays null if neither exists.
        /// </summary>
        private void LoadHoverBox()
        {
            _hoverBox = FindFirstObjectByType<GridInventoryHoverBox>(FindObjectsInactive.Exclude);
            if (_hoverBox == null)
            {
                Canvas canvas = FindFirstObjectByType<Canvas>(FindObjectsInactive.Exclude);
                if (canvas != null)
                {
                    GridInventoryHoverBox[] array = Resources.LoadAll<GridInventoryHoverBox>("");
                    if (array != null && array.Length > 0)
                    {
                        _hoverBox = Instantiate(array[0], canvas.transform);
                    }
                }
            }
        }
        #endregion
        /* HELPERS */
        public static bool CanItemsBeStacked(GridInventoryItem baseItem, GridInventoryItem itemToStack)
        {
            // Requires the same id and room on the base, or an infinite base; the incoming amount
            // is not compared with the capacity here.
            if (baseItem.id == itemToStack.id)
            {
                if (baseItem.amount < baseItem.maxStack || baseItem.infiniteStack)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Null or identical items are refused; the sizes are compared in each item's
        /// originalRotation.
        /// </summary>
        public static bool CanItemsBeSwapped(GridInventoryItem baseItem, GridInventoryItem itemToSwap)
        {
            if (baseItem != null && itemToSwap != null)
            {
                if (baseItem != itemToSwap)
                {
                    if(baseItem.GetSize(baseItem.originalRotation) == itemToSwap.GetSize(itemToSwap.originalRotation))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Finds the item's key by scanning its inventory's dictionary, returning (-1,-1) when it
        /// has no inventory or is not listed.
        /// </summary>
        public static Vector2Int GetItemCoordinates(GridInventoryItem item)
        {
            if (item != null)
            {
                if (item.inventory != null)
                {
                    foreach (KeyValuePair<Vector2Int, GridInventoryItem> i in item.inventory.items)
                    {
                        if (i.Value == item)
                        {
                            return i.Key;
                        }
                    }
                }
            }
            return new Vector2Int(-1, -1);
        }
        /* REMOVING */
        public static bool Remove(GridInventoryItem item)
        {
            return Remove(item, false);
        }
        /// <summary>
        /// Frees the grid cells, unlinks the item, moves it under the canvas, fires the static then
        /// the instance event and storage update, and destroys only at the end.
        /// </summary>
        public static bool Remove(GridInventoryItem item, bool destroy)
        {
            if (item != null)
            {
                if (item.inventory != null)
                {
                    foreach (KeyValuePair<Vector2Int, GridInventoryItem> obj in item.inventory.items)
                    {
                        if (obj.Value == item)
                        {
                            Vector2Int coordinate = obj.Key;
                            GridInventory parent = item.inventory;
                            // The footprint freed is the item's size in its originalRotation.
                            var pSize = item.GetSize(item.originalRotation);
                            parent._Remove(obj.Key, pSize.x, pSize.y);
                            item._SetInventory(null, item.originalRotation);
                            item.transform.SetParent(parent.canvas.transform);
                            if (OnItemRemovedFromInventory != null)
                            {
                                OnItemRemovedFromInventory(parent, item, coordinate, destroy);
                            }
                            parent._RemoveEvent(item, coordinate, destroy);
                            if (destroy)
                            {
                                Destroy(item.gameObject);
                            }
                            // Returns straight after changing the dictionary, so the foreach never
                            // continues over a changed collection.
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Low-level removal without events or unlinking; weight is recomputed after the dictionary
        /// changes.
        /// </summary>
        public void _Remove(Vector2Int coordinate, int x, int y)
        {
            _grid.FreeCells(coordinate, x, y);
            _items.Remove(coordinate);
            _UpdateWeight();
        }
        /// <summary>
        /// Invokes the inspector event and removes the key from any bound storage.
        /// </summary>
        public void _RemoveEvent(GridInventoryItem item, Vector2Int coordinate, bool destroyed)
        {
            if (_onItemRemovedFromInventory != null)
            {
                _onItemRemovedFromInventory.Invoke(this, item, coordinate, destroyed);
            }
            if (_bindedStorage != null)
            {
                _bindedStorage.Remove(coordinate);
            }
        }
        /* ADDING */
        public static bool Add(GridInventory inventory, GridInventoryItem item, int x, int y, bool jumpPosition, GridInventoryItem.Rotation rotation)
        {
            // Returns false for a null item or one already in this inventory; otherwise _Add
            // validates the cells.
            if (item != null)
            {
                if(item.inventory != inventory)
                {
                    return inventory._Add(item, x, y, rotation, false, jumpPosition);
                }
            }
            return false;
        }
        /// <summary>
        /// Places first-fit with position jumping off.
        /// </summary>
        public static bool Add(GridInventory inventory, GridInventoryItem item)
        {
            return Add(inventory, item, false);
        }
        /// <summary>
        /// Scans cells row by row, trying Normal and then, for non-square items, Rotated at each
        /// cell; the first fit wins, so a 2x1 item in a full first row can land rotated.
        /// </summary>
        public static bool Add(GridInventory inventory, GridInventoryItem item, bool jumpPosition)
        {
            if (item != null)
            {
                if(item.inventory != inventory)
                {
                    for (int y = 0; y < inventory.gridHeight; y++)
                    {
                        for (int x = 0; x < inventory.gridWidth; x++)
                        {
                            Vector2Int s = item.GetSize(GridInventoryItem.Rotation.Normal);
                            if (CanItemBePlacedInCoordinates(inventory, new Vector2Int(x, y), s.x, s.y))
                            {
                                return inventory._Add(item, x, y, GridInventoryItem.Rotation.Normal, true, jumpPosition);
                            }
                            else
                            {
                                if (item.width != item.height)
                                {
                                    s = item.GetSize(GridInventoryItem.Rotation.Rotated);
                                    if (CanItemBePlacedInCoordinates(inventory, new Vector2Int(x, y), s.x, s.y))
                                    {
                                        return inventory._Add(item, x, y, GridInventoryItem.Rotation.Rotated, true, jumpPosition);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Validates unless told otherwise, detaches the item from any previous inventory,
        /// reparents and sizes it, then updates grid, dictionary, weight, events and storage in
        /// that order.
        /// </summary>
        public bool _Add(GridInventoryItem item, int x, int y, GridInventoryItem.Rotation rotation, bool coordinatesHasBeenChecked, bool jumpPosition = false)
        {
            // Items created from prefabs may not be initialised yet, so their references are set
            // up before use.
            if (item.rectTransform == null) { item._Initialize(); }
            Vector2Int size = item.GetSize(rotation);
            if (!coordinatesHasBeenChecked && !CanItemBePlacedInCoordinates(this, new Vector2Int(x, y), size.x, size.y))
            {
                return false;
            }
            // Removal fires the remove events for the old inventory, which may be this one, before
            // the add events.
            if (item.inventory != null)
            {
                Remove(item);
            }
            item.rectTransform.SetParent(_container);
            item.rectTransform.localScale = Vector3.one;
            item.Rotate(rotation);
            item._SetSize(_cellSize);
            item._SetDragStatus(false);
            // Anchored position from the cell, e.g. (2,1) at size 40 becomes (80, -40);
            // jumpPosition is passed through to Move.
            item.Move(new Vector2(x, -y) * _cellSize, jumpPosition);
            _grid.OccupyCells(new Vector2Int(x, y), size.x, size.y);
            item._SetInventory(this, rotation);
            _items.Add(new Vector2Int(x, y), item);
            _UpdateWeight();
            item.SetAmount(item.amount);
            if (OnItemAddedToInventory != null)
            {
                OnItemAddedToInventory(this, item, new Vector2Int(x, y));
            }
            if (_onItemAddedToInventory != null)
            {
                _onItemAddedToInventory.Invoke(this, item, new Vector2Int(x, y));
            }
            if (_bindedStorage != null)
            {
                _bindedStorage.Add(item, x, y, rotation);
            }
            return true;
        }
        private void HandleItemWithNoPlace(GridInventoryItem item)
        {
        }
        /// <summary>
        /// Returns the item whose current width and height cover the cell, in dictionary order, or
        /// null.
        /// </summary>
        public static GridInventoryItem GetItemOnCoordinates(GridInventory inventory, Vector2Int coordinates)
        {
            foreach (KeyValuePair<Vector2Int, GridInventoryItem> obj in inventory.items)
            {
                if (obj.Value != null)
                {
                    if (coordinates.x >= obj.Key.x && coordinates.x < obj.Key.x + obj.Value.width)
                    {
                        if (coordinates.y >= obj.Key.y && coordinates.y < obj.Key.y + obj.Value.height)
                        {
                            return obj.Value;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Every cell of the rectangle must be free in the grid; a zero width or height returns
        /// true.
        /// </summary>
        public static bool CanItemBePlacedInCoordinates(GridInventory inventory, Vector2Int coordinates, int width, int height)
        {
            for (int x = coordinates.x; x < coordinates.x + width; x++)
            {
                for (int y = coordinates.y; y < coordinates.y + height; y++)
                {
                    if (!inventory._IsCoordinatesFree(x, y))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        public bool _IsCoordinatesFree(int x, int y)
        {
            return _grid.IsCoordinatesFree(x, y);
        }
        /// <summary>
        /// Row-major first fit without trying rotation; (-1,-1) means no space.
        /// </summary>
        public static Vector2Int GetFreeCoordinate(GridInventory inventory, int width, int height)
        {
            for (int y = 0; y < inventory.gridHeight; y++)
            {
                for (int x = 0; x < inventory.gridWidth; x++)
                {
                    if (CanItemBePlacedInCoordinates(inventory, new Vector2Int(x, y), width, height))
                    {
                        return new Vector2Int(x, y);
                    }
                }
            }
            return new Vector2Int(-1, -1);
        }
        /* SPLIT */
        public static GridInventoryItem SplitItem(GridInventoryItem item, int amount, int x, int y, GridInventoryItem.Rotation rotation)
        {
            // Needs an inventory and strictly more than the requested amount, so splitting 5 of 5
            // returns null.
            if (item != null)
            {
                if (item.inventory != null)
                {
                    if (item.amount > amount)
                    {
                        // The footprint of the rotation asked, as _Add will occupy it.
                        Vector2Int size = item.GetSize(rotation);
                        int width = size.x;
                        int height = size.y;
                        Vector2Int availableCoordinates = new Vector2Int(x, y);
                        // (-1,-1) asks for a free spot; if none fits, the swapped width and height
                        // are tried with the opposite rotation.
                        if (availableCoordinates.x == -1 && availableCoordinates.y == -1)
                        {
                            availableCoordinates = GetFreeCoordinate(item.inventory, width, height);
                            if (availableCoordinates.x == -1 && availableCoordinates.y == -1)
                            {
                                rotation = (rotation == GridInventoryItem.Rotation.Normal ? GridInventoryItem.Rotation.Rotated : GridInventoryItem.Rotation.Normal);
                                width = item.height;
                                height = item.width;
                                availableCoordinates = GetFreeCoordinate(item.inventory, width, height);
                            }
                        }
                        // Also validates caller-given coordinates, so an occupied target makes the
                        // split return null with the source unchanged.
                        if (CanItemBePlacedInCoordinates(item.inventory, availableCoordinates, width, height))
                        {
                            // The clone copies the source; the source is then reduced and the
                            // clone given the split amount.
                            GridInventoryItem splittedItem = Instantiate(item);
                            item.ReduceAmount(amount, true);
                            splittedItem.SetAmount(amount);
                            splittedItem.rectTransform.position = item.rectTransform.position;
                            // The source's storage entry is found by scanning for its key and gets
                            // its new amount.
                            if (item.inventory._bindedStorage != null)
                            {
                                foreach (KeyValuePair<Vector2Int, GridInventoryItem> i in item.inventory.items)
                                {
                                    if (i.Value == item)
                                    {
                                        item.inventory._bindedStorage.SetAmount(i.Key, item.amount);
                                        break;
                                    }
                                }
                            }
                            // The clone is added unchecked because the cells were just validated;
                            // _Add also records it in bound storage.
                            item.inventory._Add(splittedItem, availableCoordinates.x, availableCoordinates.y, rotation, true, false);
                            if (OnItemSplit != null)
                            {
                                OnItemSplit(item.inventory, item, splittedItem, amount);
                            }
                            item.inventory._SplitEvent(item, splittedItem, amount);
                            return splittedItem;
                        }
                    }
                }
            }
            return null;
        }
        public void _SplitEvent(GridInventoryItem item1, GridInventoryItem item2, int amount)
        {
            if (_onItemSplit != null)
            {
                _onItemSplit.Invoke(this, item1, item2, amount);
            }
        }
        /// <summary>
        /// Lets the split find its own spot, starting from the item's current rotation.
        /// </summary>
        public static GridInventoryItem SplitItem(GridInventoryItem item, int amount)
        {
            return SplitItem(item, amount, -1, -1, item.rotation);
        }
        /* Storage Save & Load */
        public static void Bind(GridInventory inventory, GridInventoryStorage storage)
        {
            if (inventory != null)
            {
                inventory.Bind(storage);
            }
        }
        public static void Unbind(GridInventory inventory)
        {
            if (inventory != null)
            {
                inventory.Unbind();
            }
        }
        /// <summary>
        /// Binding the same storage again does nothing. A new storage resets the grid to its size
        /// and loads items from library prefabs; unknown ids are removed from the storage.
        /// </summary>
        public void Bind(GridInventoryStorage storage)
        {
            if (storage != null)
            {
                if (storage != _bindedStorage)
                {
                    Unbind();
                    // Clearing _items before Generate leaves its snapshot empty, so only storage
                    // items are placed.
                    _items.Clear();
                    ClearContainer();
                    _columns = storage.columns;
                    _slots = storage.slots;
                    Generate(false);
                    foreach (KeyValuePair<GridInventoryTools.ItemData, Vector2Int> obj in storage.items)
                    {
                        GridInventoryItem itemPrefab = GridInventoryLibrary.GetItemPrefab(obj.Key.id);
                        if (itemPrefab != null)
                        {
                            GridInventoryItem item = Instantiate(itemPrefab, _canvas.transform);
                            item.SetAmount(obj.Key.amount);
                            // An item that fails to fit is destroyed.
                            if (!Add(this, item, obj.Key.x, obj.Key.y, true, obj.Key.rotated ? GridInventoryItem.Rotation.Rotated : GridInventoryItem.Rotation.Normal))
                            {
                                Destroy(item.gameObject);
                            }
                        }
                        else
                        {
                            storage.Remove(obj.Key);
                        }
                    }
                    // Set only after loading, so the Adds above do not write back into the
                    // storage.
                    _bindedStorage = storage;
                    _bindedStorage._SetBoundInventory(this);
                }
            }
        }
        /// <summary>
        /// Clears items and container and makes a fresh empty grid; the cells and lines from the
        /// last Generate stay.
        /// </summary>
        public void Unbind()
        {
            if (_bindedStorage != null)
            {
                _bindedStorage._SetBoundInventory(null);
                _bindedStorage = null;
                _items.Clear();
                ClearContainer();
                CreateGrid();
                _UpdateWeight();
            }
        }
        // Weight
        public void _UpdateWeight()
        {
            // Skips null entries, e.g. items destroyed while still keyed.
            float weight = 0f;
            foreach (KeyValuePair<Vector2Int, GridInventoryItem> obj in _items)
            {
                if (obj.Value != null)
                {
                    weight += obj.Value.totalWeight;
                }
            }
            _weight = weight;
        }
        /// <summary>
        /// Returns at once in play mode or a build; in edit mode only layout and container sizing
        /// runs again.
        /// </summary>
        public void _Clear()
        {
            if (!Application.isEditor || Application.isPlaying)
            {
                return;
            }
            Initialize();
        }
        #region MySetting
        /* TYPES */
        public enum PlaceCheckMethod { Method1, Method2 }
        /// <summary>
        /// Selects the size and pivot setup in CreateLine.
        /// </summary>
        private enum LineType { Horizontal, Vertical }
        /// <summary>
        /// Decides the layout's anchor and how ScreenPositionToGridPosition shifts x to measure
        /// from the left edge.
        /// </summary>
        public enum Anchor { Right, Center, Left }
        /// <summary>
        /// Passed to the amount selector as an int and cast back in StackAmountSelectResult; only
        /// Stack is handled.
        /// </summary>
        public enum SelectorReason { Split, Stack }
        /// <summary>
        /// Item mode anchors the hover box at the hovered item's right edge; Pointer mode follows
        /// the pointer.
        /// </summary>
        public enum HoverBoxBase { Item, Pointer }
        /// <summary>
        /// Per-inventory counterpart of OnItemAddedToInventory, invoked right after the static
        /// event.
        /// </summary>
        [SerializeField] private UnityEvent<GridInventory, GridInventoryItem, Vector2Int> _onItemAddedToInventory;
        [SerializeField] private UnityEvent<GridInventory, GridInventoryItem, Vector2Int, bool> _onItemRemovedFromInventory;
        [SerializeField] private UnityEvent<GridInventory, GridInventoryItem, GridInventoryItem, int> _onItemSplit;
        [SerializeField] private UnityEvent<GridInventory, GridInventoryItem, int> _onItemOptionClicked;
        [SerializeField] private Anchor _anchor;
        /// <summary>
        /// When false, DrawLines shortens lines around the blank cells of the last row.
        /// </summary>
        [SerializeField] private bool _drawBlankSlots = false;
        public bool allowTake { get { return _allowTake; } }
        public bool allowAdd { get { return _allowAdd; } }
        /// <summary>
        /// Both inventories need this for a swap between them.
        /// </summary>
        [SerializeField] private bool _allowCrossInventorySwap = false;
        /// <summary>
        /// Both inventories need this for a stack between them.
        /// </summary>
        [SerializeField] private bool _allowCrossInventoryStack = false;
        [SerializeField] private bool _allowItemOptions = false;
        /// <summary>
        /// When empty, the first click looks up the options singleton and keeps it.
        /// </summary>
        [SerializeField] private GridInventoryItemOptions _optionsPanel;
        [SerializeField] private GridInventoryItemOptions.Option[] _options;
        [SerializeField] private bool _allowItemHoverBox = false;
        /// <summary>
        /// May be assigned in the inspector; otherwise LoadHoverBox fills it on Awake or on first
        /// hover.
        /// </summary>
        [SerializeField] private GridInventoryHoverBox _hoverBox;
        [SerializeField] private HoverBoxBase _hoverBoxBase;
        #endregion
    }
}
