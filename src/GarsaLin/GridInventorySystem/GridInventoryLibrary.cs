namespace GarsaLin.GridInventorySystem
{
    using UnityEngine;
    using System.Collections.Generic;

    
    /// <summary>
    /// Templates are matched by id; AddItemPrefab keeps ids unique, but entries added in the editor
    /// are not checked.
    /// </summary>
    public class GridInventoryLibrary : ScriptableObject
    {
        // Private Singleton
        private static GridInventoryLibrary _singleton = null;
        // Static Singleton initialization
        public static GridInventoryLibrary singleton
        {
            get
            {
                // Loads once, on first use; a null result is not cached, so later calls search
                // Resources again.
                if (_singleton == null)
                {
                    _singleton = Load();
                }
                return _singleton;
            }
        }

        // Loads the library from Resources
        private static GridInventoryLibrary Load()
        {
            var results = Resources.LoadAll<GridInventoryLibrary>("");
            if (results == null || results.Length == 0) return null;
            // If several libraries exist under Resources, the first one returned is used.
            return results[0];
        }
        [SerializeField]
        private List<GridInventoryItem> _itemPrefabs = new List<GridInventoryItem>();

        /// <summary>
        /// Returns an item prefab from the given id string. Returns null if not found.
        /// </summary>
        public static GridInventoryItem GetItemPrefab(string id)
        {
            if (singleton != null)
            {
                // Linear scan; the first template whose id matches wins.
                for (int i = 0; i < _singleton._itemPrefabs.Count; ++i)
                {
                    if (_singleton._itemPrefabs[i] != null && _singleton._itemPrefabs[i].id == id)
                    {
                        return _singleton._itemPrefabs[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a random item prefab from the library. Returns null if library is empty.
        /// </summary>
        public static GridInventoryItem GetRandomItemPrefab()
        {
            if(singleton != null && _singleton._itemPrefabs.Count > 0)
            {
                // The chosen slot can be a null entry, so callers may get null even when the list
                // is not empty.
                return _singleton._itemPrefabs[Random.Range(0, _singleton._itemPrefabs.Count)];
            }
            return null;
        }

        /// <summary>
        /// Try adding a new prefab item to the library. It can fail if the library already have an item with same ID.
        /// </summary>
        public static bool AddItemPrefab(GridInventoryItem item, GridInventoryLibrary library = null)
        {
            // An explicit library takes precedence; otherwise the shared singleton is used.
            if (library != null)
            {
                return library.AddItemPrefab(item);
            }
            else if (singleton != null) return _singleton.AddItemPrefab(item);
            return false;
        }

        /// <summary>
        /// Try adding a new prefab item to the library. It can fail if the library already have an item with same ID.
        /// </summary>
        public bool AddItemPrefab(GridInventoryItem item)
        {
            if (item != null)
            {
                // Remembers the first null slot so a new item fills it instead of growing the
                // list; -1 means none was found.
                int _firstNullIndex = -1;
                for (int i = 0; i < _itemPrefabs.Count; i++)
                {
                    if (_itemPrefabs[i] != null)
                    {
                        // The whole list is scanned for duplicate ids before anything is written,
                        // so a rejected item leaves the list untouched.
                        if (_itemPrefabs[i].id == item.id) return false;
                    }
                    else if (_firstNullIndex < 0) _firstNullIndex = i;
                }
                AddItemPrefabInternal (item, _firstNullIndex);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears null values from library.
        /// </summary>
        public void ClearItemPrefabsNullValues()
        {
            // Walks backward so RemoveAt does not shift indices still to be visited.
            for (int i = _itemPrefabs.Count - 1; i >= 0; --i)
            {
                if (_itemPrefabs[i] == null) _itemPrefabs.RemoveAt(i);
            }
        }

        private void AddItemPrefabInternal(GridInventoryItem item, int index = -1)
        {
            if (index >= 0) _itemPrefabs[index] = item;
            else _itemPrefabs.Add(item);
        }


        public void LoadAllItemPrefabs(GridInventoryLibrary library = null)
        {
            if (library == null) library = this;
            // AddItemPrefab skips prefabs whose id the library already holds.
            foreach (GridInventoryItem item in Resources.LoadAll<GridInventoryItem>("")) library.AddItemPrefab(item);
        }
    }
}
