/*
 * Keeps a data-only grid inventory with no scene objects. Each entry is an ItemData (id, top-left
 * cell, amount, rotated flag), and a Grid tracks which cells are occupied. Adding finds or checks
 * a free area, occupies it, records the entry and raises both a static C# event and a serialized
 * UnityEvent. Removing and clearing free the cells and raise the matching remove events. Item
 * sizes come from the GridInventoryLibrary prefab and are cached per id in a static dictionary
 * shared by every storage. Start defers initialization to the end of the first frame, but Add
 * calls Initialize first, so earlier adds still work.
 */
namespace GarsaLin.GridInventorySystem
{
    using UnityEngine;
    using UnityEngine.Events;
    using System.Collections;
    using System.Collections.Generic;


    public class GridInventoryStorage : MonoBehaviour
    {
        public delegate void AddDelegate(GridInventoryStorage storage, GridInventoryTools.ItemData item, Vector2Int coordinate);
        public delegate void RemoveDelegate(GridInventoryStorage storage, GridInventoryTools.ItemData item);

        /// <summary>
        /// Static events fire for every storage, with the storage passed as the first argument.
        /// </summary>
        public static event AddDelegate OnItemAddedToStorage;
        public static event RemoveDelegate OnItemRemovedFromStorage;

        [SerializeField]
        private string _id = "";
        [SerializeField]
        private int _columns = 6;
        [SerializeField]
        private int _slots = 60;

        /// <summary>
        /// Static and shared across all storages. It holds each id's size in unrotated orientation,
        /// and the first size recorded for an id is kept.
        /// </summary>
        private static Dictionary<string, Vector2Int> _sizeCollection = new Dictionary<string, Vector2Int>();

        /// <summary>
        /// Maps each stored entry to its top-left cell; removal and SetAmount by coordinate scan
        /// these values.
        /// </summary>
        private Dictionary<GridInventoryTools.ItemData, Vector2Int> _items = new Dictionary<GridInventoryTools.ItemData, Vector2Int>();
        private GridInventoryTools.Grid _grid;
        private bool _initialized = false;
        private GridInventory _boundInventory = null;

        [SerializeField]
        private UnityEvent<GridInventoryStorage, GridInventoryTools.ItemData, Vector2Int> _onItemAddedToStorage;
        [SerializeField]
        private UnityEvent<GridInventoryStorage, GridInventoryTools.ItemData> _onItemRemovedFromStorage;

        public string id { get { return _id; } }
        public int columns { get { return _columns; } }
        public int slots { get { return _slots; } }
        public Dictionary<GridInventoryTools.ItemData, Vector2Int> items { get { return _items; } }
        public GridInventory boundInventory { get { return _boundInventory; } }
       

        private void Start()
        {
            StartCoroutine(InitializeAfterStart());
        }

        private IEnumerator InitializeAfterStart()
        {
            yield return new WaitForEndOfFrame();
            Initialize();
        }

        public void Initialize()
        {
            // Runs once per instance; Initialize(columns, slots) resets the flag to rebuild the
            // grid.
            if (_initialized) return;
            _initialized = true;
            _grid = new GridInventoryTools.Grid(_columns, _slots);
        }

        public void Initialize(int columns, int slots)
        {
            // Drops entries without raising remove events, then builds a fresh empty grid with the
            // new dimensions.
            _items.Clear();
            _columns = columns;
            _slots = slots;
            _initialized = false;
            Initialize();
        }

        public bool Add(string id, int amount)
        {
            Initialize();
            var _item = GridInventoryLibrary.GetItemPrefab(id);

            if (_item == null)
            {
                Debug.LogWarning("Item is not registered in library.");
                return false;
            }

            var _baseSize = _item.GetSize(GridInventoryItem.Rotation.Normal);
            var _rotatedSize = _item.GetSize(GridInventoryItem.Rotation.Rotated);

            // Scans row by row, from the top-left, and the first fit wins. At each cell the normal
            // size is tried first, then the rotated size for non-square items.
            for (int y = 0; y < _grid.array.GetLength(1); y++)
            {
                for (int x = 0; x < _grid.array.GetLength(0); x++)
                {
                    if (_grid.CanItemBePlacedInCoordinates(new Vector2Int(x, y), _baseSize.x, _baseSize.y))
                    { return Add(new GridInventoryTools.ItemData(id, x, y, amount, false), _baseSize, true); }

                    else if (_baseSize.x != _baseSize.y && _grid.CanItemBePlacedInCoordinates(new Vector2Int(x, y), _rotatedSize.x, _rotatedSize.y))
                    { return Add(new GridInventoryTools.ItemData(id, x, y, amount, true), _rotatedSize, true); }
                }
            }
            // Reached when no cell fits in either orientation.
            return false;
        }

        public bool Add(string id, int x, int y, int amount, bool rotated)
        {
            var _item = new GridInventoryTools.ItemData(id, x, y, amount, rotated);
            // ItemData has no size, so it is looked up from the library prefab.
            return Add(_item, true, Vector2Int.zero);
        }

        public bool Add(GridInventoryItem item, int x, int y, GridInventoryItem.Rotation rotation)
        {
            if (item == null)
            {
                Debug.LogWarning("Item is null.");
                return false;
            }
            // Takes the size from the item for the requested rotation instead of from the library.
            return Add(new GridInventoryTools.ItemData(item.id, x, y, item.amount, rotation == GridInventoryItem.Rotation.Rotated), false, item.GetSize(rotation));
        }

        public bool Add(GridInventoryItem item, int x, int y)
        {
            if (item == null)
            {
                Debug.LogWarning("Item is null.");
                return false;
            }
            // Uses the rotation the item was recorded with in its inventory.
            return Add(item, x, y, item.originalRotation);
        }

        private bool Add(GridInventoryTools.ItemData item, bool getSize, Vector2Int size)
        {
            if (getSize)
            {
                var _item = GridInventoryLibrary.GetItemPrefab(item.id);

                if (_item == null)
                {
                    Debug.LogWarning("Item is not registered in library.");
                    return false;
                }
                // Rotation swaps the prefab's base size, e.g. 3x1 becomes 1x3.
                size.x = item.rotated ? _item.baseHeight : _item.baseWidth;
                size.y = item.rotated ? _item.baseWidth : _item.baseHeight;
            }
            return Add(item, size);
        }

        private bool Add(GridInventoryTools.ItemData item, Vector2Int size, bool coordinatesHasBeenChecked = false)
        {
            Initialize();

            // The check is skipped when the scanning Add has already verified the cell.
            if (!coordinatesHasBeenChecked && !_grid.CanItemBePlacedInCoordinates(new Vector2Int(item.x, item.y), size.x, size.y))
            {
                Debug.LogWarning("Coordinate is not available.");
                return false;
            }
            _grid.OccupyCells(new Vector2Int(item.x, item.y), size.x, size.y);
            // Dictionary.Add throws if an equal key is already present.
            _items.Add(item, new Vector2Int(item.x, item.y));

            if (!_sizeCollection.ContainsKey(item.id))
            {
                Vector2Int _size = size;
                // Stored unrotated, e.g. a rotated 1x3 placement is cached as 3x1; Remove swaps it
                // back for rotated entries.
                _size.x = item.rotated ? size.y : size.x;
                _size.y = item.rotated ? size.x : size.y;
                _sizeCollection.Add(item.id, _size);
            }

            if (OnItemAddedToStorage != null) OnItemAddedToStorage(this, item, new Vector2Int(item.x, item.y));
            if (_onItemAddedToStorage != null) _onItemAddedToStorage.Invoke(this, item, new Vector2Int(item.x, item.y));

            return true;
        }

        public void Clear()
        {
            // The grid is rebuilt first, then a remove event is raised for every entry, and the
            // entries are dropped last.
            _grid = new GridInventoryTools.Grid(_columns, _slots);

            foreach (KeyValuePair<GridInventoryTools.ItemData, Vector2Int> item in _items)
            {
                if(OnItemRemovedFromStorage != null) OnItemRemovedFromStorage(this, item.Key);
                if (_onItemRemovedFromStorage != null) _onItemRemovedFromStorage.Invoke(this, item.Key);
            }

            _items.Clear();
        }

        public bool Remove(GridInventoryTools.ItemData item)
        {
            return Remove(item, false);
        }

        public bool Remove(Vector2Int coordinate)
        {
            // Matches only an entry's top-left cell, not the other cells it covers.
            foreach (KeyValuePair<GridInventoryTools.ItemData, Vector2Int> item in _items)
            {
                if (item.Value == coordinate)
                {
                    return Remove(item.Key, true);
                }
            }
            Debug.LogWarning("Item is not in this storage.");
            return false;
        }

        public bool SetAmount(Vector2Int coordinate, int amount)
        {
            foreach (KeyValuePair<GridInventoryTools.ItemData, Vector2Int> item in _items)
            {
                if (item.Value == coordinate)
                {
                    // Updates the stored entry in place; no events are raised and the cells are
                    // unchanged.
                    item.Key.amount = amount;
                    return true;
                }
            }
            Debug.LogWarning("Item is not in this storage.");
            return false;
        }

        private bool Remove(GridInventoryTools.ItemData item, bool isChecked)
        {
            if (item == null || (!isChecked && !_items.ContainsKey(item)))
            {
                Debug.LogWarning("Item is not in this storage.");
                return false;
            }

            Vector2Int _size = Vector2Int.zero;

            // Prefers the cached size and falls back to the prefab's base size when the id has not
            // been seen yet.
            if (!_sizeCollection.TryGetValue(item.id, out _size))
            {
                var _item = GridInventoryLibrary.GetItemPrefab(item.id);

                if (_item == null)
                {
                    Debug.LogWarning("Item is not registered in library.");
                    return false;
                }

                _size.x = _item.baseWidth;
                _size.y = _item.baseHeight;
            }

            // The cached size is unrotated, so rotated entries swap it to match the cells they
            // occupy.
            if (item.rotated)
            {
                _size = new Vector2Int(_size.y, _size.x);
            }

            Vector2Int _coordinate = new Vector2Int(item.x, item.y);
            _grid.FreeCells(_coordinate, _size.x, _size.y);
            _items.Remove(item);

            if(OnItemRemovedFromStorage != null) OnItemRemovedFromStorage(this, item);
            if (_onItemRemovedFromStorage != null) _onItemRemovedFromStorage.Invoke(this, item);

            return true;
        }

        public static GridInventoryStorage GetStorage(string id)
        {
            // Searches every storage in the scene, inactive ones included, and returns the first
            // whose id matches, or null.
            var _all = Object.FindObjectsByType<GridInventoryStorage>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            if (_all != null)
            {
                for (int i = 0;i < _all.Length;i++)
                {
                    if (_all[i].id == id) return _all[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Only records the reference; nothing else in this class changes because of it.
        /// </summary>
        public void _SetBoundInventory(GridInventory inventory)
        {
            _boundInventory = inventory;
        }
    }
}
