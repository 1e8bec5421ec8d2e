namespace GarsaLin.GridInventorySystem
{
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// A box on the canvas that opens, closes, and places one of its corners at a given point.
    /// </summary>
    public class GridInventoryDynamicBox : MonoBehaviour
    {
        /// <summary>
        /// The corner of the box that is put at the given position.
        /// </summary>
        public enum AlignTarget { TopLeft }

        [SerializeField]
        private RectTransform _container = null;

        protected void Awake()
        {
            // The box follows the pointer or sits beside the hovered item; if it caught the UI
            // raycast it would hide that item from the hover check and close itself.
            foreach (Graphic graphic in _container.GetComponentsInChildren<Graphic>(true))
            {
                graphic.raycastTarget = false;
            }
            // The object stays active so inventories can find it in the scene; only the
            // container is hidden.
            _container.gameObject.SetActive(false);
        }

        public void Open()
        {
            // Moved last among its siblings so it draws over the inventories.
            transform.SetAsLastSibling();
            _container.gameObject.SetActive(true);
        }

        public void Close()
        {
            _container.gameObject.SetActive(false);
        }

        /// <summary>
        /// The position is in canvas units (screen pixels divided by the canvas scale), as
        /// GridInventory.ScreenToViewport gives it.
        /// </summary>
        public void UpdateWithViewportPosition(Vector2 position, AlignTarget target, float offsetX, float offsetY)
        {
            Vector3 scale = transform.lossyScale;
            UpdateWithScreenPosition(new Vector2(position.x * scale.x, position.y * scale.y), target, offsetX, offsetY);
        }

        /// <summary>
        /// The offset is in canvas units like the box itself, x to the right and y up.
        /// </summary>
        public void UpdateWithScreenPosition(Vector2 position, AlignTarget target, float offsetX, float offsetY)
        {
            Vector3 scale = transform.lossyScale;
            // The aligned corner becomes the pivot, so setting the position puts that corner there.
            _container.pivot = GetPivot(target);
            _container.position = new Vector2(position.x + offsetX * scale.x, position.y + offsetY * scale.y);
        }

        private static Vector2 GetPivot(AlignTarget target)
        {
            switch (target)
            {
                case AlignTarget.TopLeft:
                default:
                    return new Vector2(0.0f, 1.0f);
            }
        }
    }
}
