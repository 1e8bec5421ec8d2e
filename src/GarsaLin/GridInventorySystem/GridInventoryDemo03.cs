using UnityEngine;

namespace GarsaLin.GridInventorySystem
{
    /// <summary>
    /// Fills the inventory with random items when the scene starts.
    /// </summary>
    public class GridInventoryDemo03 : MonoBehaviour
    {
        /// <summary>
        /// This counts attempts, not items: any stack that GridInventory.Add rejects is destroyed.
        /// The integer Random.Range excludes its maximum, so amounts run from 1 to maxStack.
        /// </summary>
        [SerializeField] private int _addOnStartCount = 5;
        [SerializeField] private GridInventory _inventory;
        [SerializeField] private GridInventoryItem[] _itemPrefabs;

        // ---------------------------------------------------
        // Start
        // ---------------------------------------------------
        private void Start()
        {
            // Check if we have inventory, item prefabs and amount to add on start
            if (_inventory != null && _itemPrefabs != null && _itemPrefabs.Length > 0 && _addOnStartCount > 0)
            {
                // This is the amount of items for each will add 
                for (int i = _addOnStartCount; i > 0; i--)
                {
                    // Pick one of element prefabs
                    int index = Random.Range(0, _itemPrefabs.Length);
                    // Create a copy of selected prefab
                    GridInventoryItem item = GameObject.Instantiate(_itemPrefabs[index]);
                    // Change it's amount with a random amount from 1 to max stack amount
                    item.SetAmount(Random.Range(1, item.maxStack + 1));
                    // If could not add destroy it
                    if (GridInventory.Add(_inventory, item, true) == false)
                        GameObject.Destroy(item.gameObject);
                }
            }
        }
    }
}
