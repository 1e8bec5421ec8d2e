// Stand-in for the Unity engine: Object (null-like when destroyed), Destroy, Instantiate and the scene queries
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None }

    public class Object
    {
        static int s_NextId;
        int _Id = ++s_NextId;
        string _Name = "";
        // Set once destroyed: from then on the object compares equal to null, as in Unity.
        internal bool _Destroyed;
        internal bool _DestroyQueued;

        public virtual string name { get => _Name; set => _Name = value; }
        public override int GetHashCode() => _Id;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && _Destroyed;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        internal static bool IsNull(Object o) => o is null || o._Destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        // Deferred to the end of the frame (the grid inventory relies on the object living on until then).
        public static void Destroy(Object obj) => Scene.QueueDestroy(obj);
        public static void DestroyImmediate(Object obj) => Scene.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!IsNull(go))
            {
                // Unity applies DontDestroyOnLoad only to root objects and logs a warning for any
                // other target. This stub instead marks the root of whatever hierarchy the target
                // is in, and gives no warning.
                go.transform.root.gameObject._KeepOnLoad = true;
            }
        }

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, true, false, default, default);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, false, default, default);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Clone(original, parent, instantiateInWorldSpace, false, default, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, true, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, true, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        public static T FindFirstObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
        {
            var list = new List<T>();
            Scene.FindAll(findObjectsInactive == FindObjectsInactive.Include, o => { if (o is T t) list.Add(t); return list.Count == 0; });
            return list.Count > 0 ? list[0] : null;
        }
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            var list = new List<T>();
            Scene.FindAll(findObjectsInactive == FindObjectsInactive.Include, o => { if (o is T t) list.Add(t); return true; });
            return list.ToArray();
        }

        internal Object ShallowCopy()
        {
            var copy = (Object)MemberwiseClone();
            copy._Id = ++s_NextId;
            return copy;
        }
    }

    // Instantiate: clones a hierarchy and copies the fields Unity would serialize, re-pointing references
    // into the cloned hierarchy at their clones.
    internal static class Cloner
    {
        static readonly Assembly s_StandIn = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> s_Plain = new Dictionary<Type, bool>();

        internal static Object Clone(Object original, Transform parent, bool worldStays, bool posed, Vector3 position, Quaternion rotation)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null)
            {
                Object copy = original is ScriptableObject ? ScriptableObject.CreateInstance(original.GetType()) : original.ShallowCopy();
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var pairs = new List<(Component, Component)>();
            source.transform.GetWorld(out Vector3 worldPos, out Quaternion worldRot, out _);
            GameObject root = CloneTree(source, null, map, pairs);
            // Held out of the scene until the fields are in, so Awake sees them.
            root._Hold = true;
            root.name = source.name + "(Clone)";
            foreach (var (src, dst) in pairs)
            {
                CopyFields(src, dst, map, 0);
                if (src is Behaviour b)
                {
                    ((Behaviour)dst)._Enabled = b._Enabled;
                }
            }
            Transform t = root.transform;
            if (parent is null)
            {
                Host.s_Roots.Add(root);
            }
            else
            {
                t._Parent = parent;
                parent._Children.Add(t);
            }
            if (posed)
            {
                t.position = position;
                t.rotation = rotation;
            }
            else if (worldStays)
            {
                t.position = worldPos;
                t.rotation = worldRot;
            }
            root._Hold = false;
            if (root.activeInHierarchy)
            {
                Scene.Activate(root);
            }
            return original is Component ? (Object)map[original] : root;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, src.transform is RectTransform, parent is null);
            go._ActiveSelf = src._ActiveSelf;
            go.tag = src.tag;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.CopyLocal(src.transform);
            if (!(parent is null))
            {
                go.transform._Parent = parent;
                parent._Children.Add(go.transform);
            }
            foreach (Component c in src._Components.ToArray())
            {
                if (c is Transform || c._Destroyed)
                {
                    continue;
                }
                var d = (Component)Activator.CreateInstance(c.GetType(), true);
                d._GameObject = go;
                go._Components.Add(d);
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (Transform child in src.transform._Children.ToArray())
            {
                CloneTree(child.gameObject, go.transform, map, pairs);
            }
            return go;
        }

        static bool IsCore(Type t) => t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component)
            || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);

        // Game types: public and [SerializeField] fields. The stand-in's own types keep their state in
        // private fields, so all their writable instance fields count (Unity serializes its built-ins whole).
        static FieldInfo[] Fields(Type type)
        {
            if (s_Fields.TryGetValue(type, out var cached))
            {
                return cached;
            }
            var list = new List<FieldInfo>();
            for (Type k = type; k != null && !IsCore(k); k = k.BaseType)
            {
                bool standIn = k.Assembly == s_StandIn;
                foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !CanSerialize(f.FieldType, true))
                    {
                        continue;
                    }
                    if (standIn || f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                    {
                        list.Add(f);
                    }
                }
            }
            return s_Fields[type] = list.ToArray();
        }

        static bool CanSerialize(Type t, bool allowContainer)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return allowContainer && t.GetArrayRank() == 1 && CanSerialize(t.GetElementType(), false);
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return allowContainer && CanSerialize(t.GetGenericArguments()[0], false);
            }
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer || t.ContainsGenericParameters)
            {
                return false;
            }
            if (t.Assembly == s_StandIn)
            {
                return true;
            }
            string asm = t.Assembly.GetName().Name;
            return t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && !asm.StartsWith("System");
        }

        // A struct holding no references copies as it is.
        static bool IsPlain(Type t)
        {
            if (t.IsPrimitive || t.IsEnum)
            {
                return true;
            }
            if (!t.IsValueType)
            {
                return false;
            }
            if (s_Plain.TryGetValue(t, out bool plain))
            {
                return plain;
            }
            s_Plain[t] = true;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                plain &= IsPlain(f.FieldType);
            }
            return s_Plain[t] = plain;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in Fields(src.GetType()))
            {
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v is null || v is string)
            {
                // A null field of a serializable plain class stays null in the copy here. Unity's
                // serialization has no null for such classes, so in Unity the clone gets a fresh
                // instance in that field.
                return v;
            }
            if (v is Object o)
            {
                return map.TryGetValue(o, out object clone) ? clone : o;
            }
            Type t = v.GetType();
            if (IsPlain(t))
            {
                return v;
            }
            if (v is Array a)
            {
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    n.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                }
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v)
                {
                    n.Add(CopyValue(e, map, depth));
                }
                return n;
            }
            // Unity stops nesting plain classes at depth 10; that also ends reference cycles.
            if (depth >= 10)
            {
                return t.IsValueType ? v : null;
            }
            object copy = t.IsValueType ? RuntimeHelpers.GetObjectValue(v)
                : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }
    }
}
