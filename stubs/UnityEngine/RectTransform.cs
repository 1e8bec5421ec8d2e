// Stand-in for the Unity engine: RectTransform (anchors, pivot and size within the parent's rect)
namespace UnityEngine
{
    // The local position follows from the parent's rect as in Unity: the anchor reference point is
    // parentRect.min + parentSize * (anchorMin + (anchorMax - anchorMin) * pivot), and localPosition.xy
    // = that point + anchoredPosition. The size is parentSize * (anchorMax - anchorMin) + sizeDelta.
    // Without a RectTransform parent the parent rect is an empty one at the origin, so a root keeps its
    // own position (anchoredPosition) and has sizeDelta as its size. Computed on demand, never cached.
    public sealed class RectTransform : Transform
    {
        Vector2 _AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 _AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 _Pivot = new Vector2(0.5f, 0.5f);
        Vector2 _SizeDelta = new Vector2(100f, 100f);
        Vector2 _AnchoredPosition;

        internal RectTransform()
        {
        }

        public Vector2 anchorMin { get => _AnchorMin; set => _AnchorMin = value; }
        public Vector2 anchorMax { get => _AnchorMax; set => _AnchorMax = value; }
        public Vector2 pivot { get => _Pivot; set => _Pivot = value; }
        public Vector2 sizeDelta { get => _SizeDelta; set => _SizeDelta = value; }
        public Vector2 anchoredPosition { get => _AnchoredPosition; set => _AnchoredPosition = value; }

        public Vector2 offsetMin
        {
            get => _AnchoredPosition - Vector2.Scale(_SizeDelta, _Pivot);
            set
            {
                Vector2 d = value - offsetMin;
                _SizeDelta -= d;
                _AnchoredPosition += Vector2.Scale(d, Vector2.one - _Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => _AnchoredPosition + Vector2.Scale(_SizeDelta, Vector2.one - _Pivot);
            set
            {
                Vector2 d = value - offsetMax;
                _SizeDelta += d;
                _AnchoredPosition += Vector2.Scale(d, _Pivot);
            }
        }

        Vector2 Size
        {
            get
            {
                Vector2 parentSize = _Parent is RectTransform p ? p.Size : Vector2.zero;
                return Vector2.Scale(parentSize, _AnchorMax - _AnchorMin) + _SizeDelta;
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = Size;
                return new Rect(-_Pivot.x * size.x, -_Pivot.y * size.y, size.x, size.y);
            }
        }

        Vector2 AnchorReference
        {
            get
            {
                if (!(_Parent is RectTransform p))
                {
                    return Vector2.zero;
                }
                Rect r = p.rect;
                Vector2 anchor = _AnchorMin + Vector2.Scale(_AnchorMax - _AnchorMin, _Pivot);
                return new Vector2(r.x + r.width * anchor.x, r.y + r.height * anchor.y);
            }
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 p = AnchorReference + _AnchoredPosition;
            return new Vector3(p.x, p.y, _LocalPosition.z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            _AnchoredPosition = new Vector2(value.x, value.y) - AnchorReference;
            _LocalPosition.z = value.z;
        }

        internal override void CopyLocal(Transform src)
        {
            base.CopyLocal(src);
            if (src is RectTransform r)
            {
                _AnchorMin = r._AnchorMin;
                _AnchorMax = r._AnchorMax;
                _Pivot = r._Pivot;
                _SizeDelta = r._SizeDelta;
                _AnchoredPosition = r._AnchoredPosition;
            }
            else
            {
                SetLocalPosition(src._LocalPosition);
            }
        }
    }
}
