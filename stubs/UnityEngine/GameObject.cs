// Stand-in for the Unity engine: GameObject (components, activation, tags)
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _Components = new List<Component>();
        internal Transform _Transform;
        internal bool _ActiveSelf = true;
        // _Asset marks the root of a prefab/asset hierarchy (out of the scene); _Hold keeps a clone out
        // of the scene while Instantiate fills it; _KeepOnLoad is DontDestroyOnLoad.
        internal bool _Asset, _Hold, _KeepOnLoad;
        string _Tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        // Created active, as a scene root; a RectTransform in the list replaces the Transform.
        public GameObject(string name, params Type[] components)
            : this(name, Array.Exists(components, t => typeof(RectTransform).IsAssignableFrom(t)), false)
        {
            Host.s_Roots.Add(this);
            foreach (Type t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t))
                {
                    AddComponent(t);
                }
            }
        }

        internal GameObject(string name, bool rect, bool held)
        {
            this.name = name;
            _Hold = held;
            _Transform = rect ? new RectTransform() : new Transform();
            _Transform._GameObject = this;
            _Components.Add(_Transform);
        }

        public Transform transform => _Transform;
        public GameObject gameObject => this;
        public string tag { get => _Tag; set => _Tag = value; }
        public bool CompareTag(string tag) => _Tag == tag;
        public bool activeSelf => _ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (_Destroyed || !_ActiveSelf || _Hold)
                {
                    return false;
                }
                Transform p = _Transform._Parent;
                return p is null ? !_Asset : p.gameObject.activeInHierarchy;
            }
        }

        // Active along the chain of activeSelf flags, whether in the scene or in an asset: the filter
        // GetComponent(s)InChildren/InParent apply when inactive objects are excluded.
        internal bool ActiveChain => !_Destroyed && _ActiveSelf && (_Transform._Parent is null || _Transform._Parent.gameObject.ActiveChain);

        public void SetActive(bool value)
        {
            if (_ActiveSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            _ActiveSelf = value;
            Scene.ActivationChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(_Transform is RectTransform))
                {
                    ReplaceTransformWithRect();
                }
                return _Transform;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                {
                    if (req != null && !req.IsAbstract && GetComponent(req) == null)
                    {
                        AddComponent(req);
                    }
                }
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c._GameObject = this;
            _Components.Add(c);
            if (c is Behaviour b && activeInHierarchy)
            {
                Scene.Wake(b);
                if (b._Enabled && activeInHierarchy && !b._Destroyed)
                {
                    Scene.Enable(b);
                }
            }
            return c;
        }

        void ReplaceTransformWithRect()
        {
            Transform old = _Transform;
            var rt = new RectTransform { _GameObject = this, _Parent = old._Parent };
            if (!(old._Parent is null))
            {
                old._Parent._Children[old._Parent._Children.IndexOf(old)] = rt;
            }
            rt._Children.AddRange(old._Children);
            foreach (Transform child in rt._Children)
            {
                child._Parent = rt;
            }
            rt.CopyLocal(old);
            _Components[0] = rt;
            _Transform = rt;
            old._Destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _Components)
            {
                if (c is T t && !c._Destroyed)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in _Components)
            {
                if (type.IsInstanceOfType(c) && !c._Destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            Collect(list, false);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            if (includeInactive || ActiveChain)
            {
                Collect(list, includeInactive, true);
            }
            return list.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = _Transform; !(t is null); t = t._Parent)
            {
                GameObject go = t.gameObject;
                if (includeInactive || go.ActiveChain)
                {
                    T found = go.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default;
        }

        // Depth-first, in hierarchy order; children skipped when inactive unless includeInactive.
        void Collect<T>(List<T> list, bool includeInactive, bool children = false)
        {
            foreach (Component c in _Components)
            {
                if (c is T t && !c._Destroyed)
                {
                    list.Add(t);
                }
            }
            if (!children)
            {
                return;
            }
            foreach (Transform child in _Transform._Children)
            {
                if (includeInactive || child.gameObject._ActiveSelf)
                {
                    child.gameObject.Collect(list, includeInactive, true);
                }
            }
        }

        /// <summary>
        /// A tag that is not defined just gives null in this stub, and any string works as a tag
        /// when set or compared, while Unity throws a UnityException for a tag missing from the
        /// project's tag list.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject found = null;
            Scene.FindAll(false, o =>
            {
                if (o is GameObject go && go.CompareTag(tag))
                {
                    found = go;
                }
                return found is null;
            });
            return found;
        }
    }
}
