// Stand-in for the Unity engine: the UI graphics Graphic, MaskableGraphic and Image.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A UI element drawn on a canvas. Its rect is its RectTransform's; EventSystem.RaycastAll hits
    /// it when raycastTarget is set. The fields are serialized so a clone keeps its look.
    /// </summary>
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color _Color = Color.white;
        [SerializeField] private bool _RaycastTarget = true;
        [SerializeField] private Material _Material;

        public virtual Color color { get => _Color; set => _Color = value; }
        public virtual bool raycastTarget { get => _RaycastTarget; set => _RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>
        /// Unity hands out a shared default material when none is set; here each graphic gets its
        /// own blank one on first read, so the properties set on it can be read back.
        /// </summary>
        public virtual Material material
        {
            get => _Material ??= new Material();
            set => _Material = value;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite _Sprite;
        [SerializeField] private float _FillAmount = 1f;

        public Sprite sprite { get => _Sprite; set => _Sprite = value; }
        public float fillAmount { get => _FillAmount; set => _FillAmount = Mathf.Clamp01(value); }
    }
}
