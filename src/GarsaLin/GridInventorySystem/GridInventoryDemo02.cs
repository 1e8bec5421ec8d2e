using UnityEngine;

namespace GarsaLin.GridInventorySystem
{
    /// <summary>
    /// Fills the inventory at start and handles the Split and Drop right-click options through an
    /// amount selector.
    /// </summary>
    public class GridInventoryDemo02 : MonoBehaviour
    {
        /// <summary>
        /// These ids arrive as the clicked option and return as the selector's reason. Any option
        /// sent with the same value takes the same path.
        /// </summary>
        public enum OptionID : int
        {
            Split = 123,
            Drop = 456,
        }

        /// <summary>
        /// This counts attempts; any stack that GridInventory.Add rejects is destroyed.
        /// </summary>
        [SerializeField] private int _addOnStartCount = 5;
        [SerializeField] private GridInventoryAmountSelector _selector;
        [SerializeField] private GridInventory _inventory;
        [SerializeField] private GridInventoryItem[] _itemPrefabs;
        /// <summary>
        /// Holds the item the selector was opened for, and AmountSelectResult reads it back. Only
        /// one pending selection is tracked at a time.
        /// </summary>
        private GridInventoryItem _item;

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
            // We suscribe to option change callback so we can handle our own comming through Item rigth click Event.
            GridInventory.OnItemOptionClicked += OnItemOptionClicked;
        }

        // ---------------------------------------------------
        // OnDestroy
        // ---------------------------------------------------
        private void OnDestroy()
        {
            // The event is static, so it would otherwise keep calling a destroyed demo.
            GridInventory.OnItemOptionClicked -= OnItemOptionClicked;
        }

        // ---------------------------------------------------
        // OnItemOptionClicked
        // ---------------------------------------------------
        private void OnItemOptionClicked(GridInventory inventory, GridInventoryItem item, int option)
        {
            // Drop or Split
            if (option == (int)OptionID.Split)
            {
                // A single item can't be split. The range 1 to amount-1 leaves at least one item
                // in place: a stack of 5 allows 1 to 4.
                if (item.amount > 1)
                {
                    // Cache item
                    _item = item;
                    // Pick a selector
                    if (_selector == null)
                        _selector = GridInventoryAmountSelector.singleton;
                    // Open selector
                    _selector.Open("How many to Split?", 1, 1, item.amount - 1, AmountSelectResult, option);
                }
            }
            else if (option == (int)OptionID.Drop)
            {
                // Larger stacks prompt for an amount up to the whole stack. A single item is
                // removed at once with no prompt.
                if (item.amount > 1)
                {
                    // Cache item
                    _item = item;
                    // Pick a selector
                    if (_selector == null)
                        _selector = GridInventoryAmountSelector.singleton;
                    // Open selector
                    _selector.Open("How many to drop?", 1, 1, item.amount, AmountSelectResult, option);
                }
                else GridInventory.Remove(item, true);
            }
        }

        // ---------------------------------------------------
        // AmountSelectResult
        // ---------------------------------------------------
        private void AmountSelectResult(GridInventoryAmountSelector.Result result, int amount, int reason)
        {
            // Cancelled or zero results change nothing.
            if (result == GridInventoryAmountSelector.Result.Confirmed && amount > 0)
            {
                // Option is spliting
                if (reason == (int)OptionID.Split)
                {
                    GridInventory.SplitItem(_item, amount);
                }
                // Option is dropping
                else if (reason == (int)OptionID.Drop)
                {
                    // Dropping the whole stack, such as 5 of 5, leaves 0 and removes the item.
                    // Dropping fewer only lowers the amount.
                    int value = _item.amount - amount;
                    if (value > 0)
                        _item.SetAmount(value);
                    else GridInventory.Remove(_item, true);
                }
            }
        }
    }
}
