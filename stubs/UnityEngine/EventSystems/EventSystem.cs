// Stand-in for the Unity engine: UIBehaviour, EventSystem with its UI raycast, PointerEventData, RaycastResult.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem)
        {
        }

        /// <summary>Screen position of the pointer, in pixels.</summary>
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        /// <summary>Rank in the returned list, 0 for the topmost hit (a float, as in Unity).</summary>
        public float index;
    }

    public class EventSystem : UIBehaviour
    {
        // Every enabled system in the order enabled; the last one is current, as in Unity.
        private static readonly List<EventSystem> _Systems = new List<EventSystem>();

        public static EventSystem current
        {
            get
            {
                _Systems.RemoveAll(s => s == null);
                return _Systems.Count > 0 ? _Systems[_Systems.Count - 1] : null;
            }
        }

        private void OnEnable()
        {
            _Systems.Remove(this);
            _Systems.Add(this);
        }

        private void OnDisable()
        {
            _Systems.Remove(this);
        }

        /// <summary>
        /// Fills the list with every active, enabled UI graphic that has raycastTarget set and whose
        /// rect (rotation and scale included) holds the pointer. A screen-space canvas puts world
        /// positions in pixels, so the rect's world corners are compared with the screen position.
        /// Later in the hierarchy draws on top, so the last graphic visited comes first.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<GameObject>();
            foreach (GameObject root in Host.RootObjects)
            {
                Collect(root.transform, eventData.position, hits);
            }
            for (int i = hits.Count - 1; i >= 0; i--)
            {
                raycastResults.Add(new RaycastResult { gameObject = hits[i], index = raycastResults.Count });
            }
        }

        private static void Collect(Transform t, Vector2 point, List<GameObject> hits)
        {
            if (t == null || !t.gameObject.activeSelf)
            {
                return;
            }
            // One graphic per object, as in Unity. The 3D TextMeshPro lives in the world, not on a
            // canvas, so no UI raycast sees it.
            Graphic g = t.GetComponent<Graphic>();
            if (g != null && g.enabled && g.raycastTarget && !(g is TMPro.TextMeshPro) && Contains(g.rectTransform, point))
            {
                hits.Add(g.gameObject);
            }
            for (int i = 0; i < t.childCount; i++)
            {
                Collect(t.GetChild(i), point, hits);
            }
        }

        private static bool Contains(RectTransform rt, Vector2 point)
        {
            if (rt == null)
            {
                return false;
            }
            Rect r = rt.rect;
            // The world pose is read once for the four corners.
            rt.GetWorld(out Vector3 position, out Quaternion rotation, out Vector3 scale);
            Span<Vector2> corners = stackalloc Vector2[4];
            corners[0] = Corner(position, rotation, scale, r.xMin, r.yMin);
            corners[1] = Corner(position, rotation, scale, r.xMin, r.yMax);
            corners[2] = Corner(position, rotation, scale, r.xMax, r.yMax);
            corners[3] = Corner(position, rotation, scale, r.xMax, r.yMin);
            // Inside a convex quad: the point is on the same side of all four edges. A flat quad
            // (zero size or scale) holds nothing.
            bool anyPos = false, anyNeg = false;
            float area = 0f;
            for (int i = 0; i < 4; i++)
            {
                Vector2 a = corners[i], b = corners[(i + 1) % 4];
                float cross = (b.x - a.x) * (point.y - a.y) - (b.y - a.y) * (point.x - a.x);
                anyPos |= cross > 0f;
                anyNeg |= cross < 0f;
                area += a.x * b.y - b.x * a.y;
            }
            return area != 0f && !(anyPos && anyNeg);
        }

        private static Vector2 Corner(Vector3 position, Quaternion rotation, Vector3 scale, float x, float y)
        {
            return position + rotation * Vector3.Scale(new Vector3(x, y, 0f), scale);
        }
    }
}
