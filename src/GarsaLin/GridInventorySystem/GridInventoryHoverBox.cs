namespace GarsaLin.GridInventorySystem
{
    using UnityEngine;
    using TMPro;

    /// <summary>
    /// The box that shows the data of the item under the pointer.
    /// </summary>
    public class GridInventoryHoverBox : GridInventoryDynamicBox
    {
        [SerializeField]
        private TextMeshProUGUI _text = null;

        /// <summary>
        /// Steroids show name, description, side effects, route and price; foods name, description
        /// and price; an item without data its own description.
        /// </summary>
        public void SetText(GridInventoryItem item)
        {
            SteroidItemProperties steroid = item.CurGridItemData as SteroidItemProperties;
            FoodItemProperties food = item.CurGridItemData as FoodItemProperties;
            if (steroid != null)
            {
                // Side effects in the same red as the days-left count, so they stand out.
                _text.text = steroid.CNName + "\n" + steroid.Description + "\n<color=#E70000>" + steroid.NegDescription + "</color>\n用法:" + GlobalParameters.GetInTypeCN(steroid.InWay) + "\n价格:" + steroid.Price;
            }
            else if (food != null)
            {
                _text.text = food.CNName + "\n" + food.Description + "\n价格:" + food.Price;
            }
            else
            {
                _text.text = item.description;
            }
        }
    }
}
