// Stand-in for the Unity engine: the host's controls (frames, scene reset, resources) and the scene's lifecycle
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> s_Roots = new List<GameObject>();
        internal static readonly List<GameObject> s_AssetRoots = new List<GameObject>();
        internal static readonly List<(string Path, Object Asset)> s_Resources = new List<(string, Object)>();
        // Woken behaviours in wake order: Start, Update, FixedUpdate and LateUpdate go in this order.
        internal static readonly List<Behaviour> s_Live = new List<Behaviour>();
        internal static readonly List<Behaviour> s_PendingStart = new List<Behaviour>();
        internal static readonly List<Object> s_PendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static int s_Frame;
        internal static bool s_AtEndOfFrame;

        public static bool QuitRequested { get; internal set; }
        public static Action<string> Log = Console.WriteLine;
        public static event Action SceneResetting;
        public static IReadOnlyList<GameObject> RootObjects => s_Roots;

        public static void Frame(float deltaTime = 1f / 60f)
        {
            s_Frame++;
            Time.Advance(deltaTime);
            Scene.RunStarts();
            // FixedUpdate and the physics step run exactly once per frame in this stub, with the
            // frame's deltaTime. Unity runs them on its fixed timestep instead, so they can run
            // zero, one or several times in a frame.
            Scene.Tick(Messages.FixedUpdate);
            try
            {
                Physics2D.Step(deltaTime);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            Scene.Tick(Messages.Update);
            Coroutine.RunAll(false);
            Scene.Tick(Messages.LateUpdate);
            s_AtEndOfFrame = true;
            Coroutine.RunAll(true);
            s_AtEndOfFrame = false;
            Scene.FlushDestroys();
            Input.EndFrame();
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds * 60.0);
            for (int i = 0; i < frames; i++)
            {
                Frame(1f / 60f);
            }
        }

        // A scene load: every root but the DontDestroyOnLoad ones is destroyed at once.
        public static void ResetScene()
        {
            try
            {
                SceneResetting?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            foreach (GameObject root in s_Roots.ToArray())
            {
                if (!root._KeepOnLoad)
                {
                    Scene.DestroyNow(root);
                }
            }
        }

        // For tests: an empty world, as at program start (Log and SceneResetting handlers stay).
        public static void ResetAll()
        {
            foreach (GameObject root in s_Roots.ToArray())
            {
                Scene.DestroyNow(root);
            }
            foreach (GameObject root in s_AssetRoots.ToArray())
            {
                Scene.DestroyNow(root);
            }
            foreach (var (_, asset) in s_Resources)
            {
                asset._Destroyed = true;
            }
            s_Roots.Clear();
            s_AssetRoots.Clear();
            s_Resources.Clear();
            s_Live.Clear();
            s_PendingStart.Clear();
            s_PendingDestroy.Clear();
            s_Coroutines.Clear();
            s_Frame = 0;
            s_AtEndOfFrame = false;
            Time.Reset();
            Input.Reset();
            Screen.width = 1920;
            Screen.height = 1080;
            Cursor.lockState = CursorLockMode.None;
            QuitRequested = false;
        }

        // Resources.Load/LoadAll serve these; a GameObject becomes an asset (a prefab) out of the scene.
        public static void RegisterResource(string path, Object asset)
        {
            if (asset is GameObject go)
            {
                MakeAsset(go);
            }
            s_Resources.Add((Resources.Normalize(path), asset));
        }

        // Takes the object and its hierarchy out of the scene: no lifecycle, not found by the scene
        // queries, activeInHierarchy false (activeSelf kept). Instantiate of it gives a scene object.
        public static void MakeAsset(GameObject go)
        {
            if (go._Asset && go.transform._Parent is null)
            {
                return;
            }
            bool was = go.activeInHierarchy;
            go.transform.Detach();
            go._Asset = true;
            s_AssetRoots.Add(go);
            Scene.ActivationChanged(go, was);
        }
    }

    // The engine's hook for 2D physics; the physics stand-in implements StepInternal.
    public static partial class Physics2D
    {
        static partial void StepInternal(float dt);

        internal static void Step(float dt) => StepInternal(dt);
    }

    // Message methods (private and inherited ones too), found once per type by name.
    internal static class Messages
    {
        internal const int Awake = 0, Start = 1, Update = 2, FixedUpdate = 3, LateUpdate = 4, OnEnable = 5, OnDisable = 6, OnDestroy = 7;
        static readonly string[] s_Names = { "Awake", "Start", "Update", "FixedUpdate", "LateUpdate", "OnEnable", "OnDisable", "OnDestroy" };
        static readonly Dictionary<Type, MethodInfo[]> s_Cache = new Dictionary<Type, MethodInfo[]>();

        internal static MethodInfo[] For(Type type)
        {
            if (s_Cache.TryGetValue(type, out MethodInfo[] found))
            {
                return found;
            }
            var methods = new MethodInfo[s_Names.Length];
            for (int i = 0; i < s_Names.Length; i++)
            {
                for (Type t = type; methods[i] == null && t != null && t != typeof(Behaviour); t = t.BaseType)
                {
                    methods[i] = t.GetMethod(s_Names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
            }
            return s_Cache[type] = methods;
        }

        // An exception in a script is logged, as Unity does, and the frame goes on.
        internal static void Send(Behaviour b, int message)
        {
            MethodInfo m = b._Messages[message];
            if (m == null)
            {
                return;
            }
            try
            {
                object result = m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
                if (message == Start && result is IEnumerator routine && b is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }

    // The scene's lifecycle: activation, the frame's passes, destruction and the scene queries.
    internal static class Scene
    {
        internal static void Wake(Behaviour b)
        {
            b._Awoken = true;
            Host.s_Live.Add(b);
            Host.s_PendingStart.Add(b);
            Messages.Send(b, Messages.Awake);
        }

        internal static void Enable(Behaviour b)
        {
            if (!b._OnEnabled)
            {
                b._OnEnabled = true;
                Messages.Send(b, Messages.OnEnable);
            }
        }

        internal static void Disable(Behaviour b)
        {
            if (b._OnEnabled)
            {
                b._OnEnabled = false;
                Messages.Send(b, Messages.OnDisable);
            }
        }

        internal static void ActivationChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (now && !was)
            {
                Activate(go);
            }
            else if (was && !now)
            {
                Deactivate(go);
            }
        }

        // go and the part of its subtree with activeSelf set, depth-first in hierarchy order.
        static List<GameObject> Subtree(GameObject go, bool all)
        {
            var list = new List<GameObject>();
            var stack = new Stack<GameObject>();
            stack.Push(go);
            while (stack.Count > 0)
            {
                GameObject g = stack.Pop();
                list.Add(g);
                List<Transform> children = g.transform._Children;
                for (int i = children.Count - 1; i >= 0; i--)
                {
                    if (all || children[i].gameObject._ActiveSelf)
                    {
                        stack.Push(children[i].gameObject);
                    }
                }
            }
            return list;
        }

        // Awake (once) then OnEnable per component, objects depth-first, components in order.
        internal static void Activate(GameObject go)
        {
            foreach (GameObject g in Subtree(go, false))
            {
                foreach (Component c in g._Components.ToArray())
                {
                    if (!(c is Behaviour b) || b._Destroyed || b._GameObject != g || !g.activeInHierarchy)
                    {
                        continue;
                    }
                    if (!b._Awoken)
                    {
                        Wake(b);
                    }
                    if (b._Enabled && !b._Destroyed && g.activeInHierarchy)
                    {
                        Enable(b);
                    }
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (GameObject g in Subtree(go, false))
            {
                foreach (Component c in g._Components.ToArray())
                {
                    if (c is Behaviour b && !b._Destroyed && !g.activeInHierarchy)
                    {
                        Disable(b);
                        (b as MonoBehaviour)?.StopAllCoroutines();
                    }
                }
            }
        }

        // Pending Starts in wake order; those woken meanwhile (by a Start) also start in this pass.
        internal static void RunStarts()
        {
            List<Behaviour> pending = Host.s_PendingStart;
            bool any = true;
            while (any && pending.Count > 0)
            {
                any = false;
                Behaviour[] batch = pending.ToArray();
                pending.Clear();
                var waiting = new List<Behaviour>();
                foreach (Behaviour b in batch)
                {
                    if (b._Destroyed || b._Started)
                    {
                        continue;
                    }
                    if (!b.isActiveAndEnabled)
                    {
                        waiting.Add(b);
                        continue;
                    }
                    b._Started = true;
                    any = true;
                    Messages.Send(b, Messages.Start);
                }
                pending.InsertRange(0, waiting);
            }
        }

        internal static void Tick(int message)
        {
            List<Behaviour> live = Host.s_Live;
            int count = live.Count;
            for (int i = 0; i < count && i < live.Count; i++)
            {
                Behaviour b = live[i];
                if (b._Started && b._Messages[message] != null && b.isActiveAndEnabled)
                {
                    Messages.Send(b, message);
                }
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (Object.IsNull(obj) || obj._DestroyQueued)
            {
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            obj._DestroyQueued = true;
            Host.s_PendingDestroy.Add(obj);
        }

        internal static void FlushDestroys()
        {
            List<Object> pending = Host.s_PendingDestroy;
            while (pending.Count > 0)
            {
                Object[] batch = pending.ToArray();
                pending.Clear();
                foreach (Object o in batch)
                {
                    DestroyNow(o);
                }
            }
            Host.s_Live.RemoveAll(b => b._Destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                DestroyObject(go);
            }
            else if (obj is Transform t)
            {
                DestroyObject(t.gameObject);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
            }
            else
            {
                // A destroyed ScriptableObject is only flagged in this stub, while Unity also
                // calls its OnDisable and OnDestroy.
                obj._Destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                Disable(b);
                (b as MonoBehaviour)?.StopAllCoroutines();
                if (b._Awoken)
                {
                    Messages.Send(b, Messages.OnDestroy);
                }
            }
            c._GameObject?._Components.Remove(c);
            c._Destroyed = true;
        }

        // OnDisable over the hierarchy, then OnDestroy, then everything is gone and out of its parent.
        static void DestroyObject(GameObject go)
        {
            List<GameObject> all = Subtree(go, true);
            foreach (GameObject g in all)
            {
                foreach (Component c in g._Components.ToArray())
                {
                    if (c is Behaviour b && !b._Destroyed)
                    {
                        Disable(b);
                        (b as MonoBehaviour)?.StopAllCoroutines();
                    }
                }
            }
            foreach (GameObject g in all)
            {
                foreach (Component c in g._Components.ToArray())
                {
                    if (c is Behaviour b && b._Awoken && !b._Destroyed)
                    {
                        Messages.Send(b, Messages.OnDestroy);
                    }
                }
            }
            if (!go._Destroyed)
            {
                go.transform.Detach();
            }
            foreach (GameObject g in all)
            {
                g._Destroyed = true;
                foreach (Component c in g._Components)
                {
                    c._Destroyed = true;
                }
            }
        }

        // Every scene object and component, depth-first in hierarchy order; visit returns false to stop.
        internal static void FindAll(bool includeInactive, Func<Object, bool> visit)
        {
            foreach (GameObject root in Host.s_Roots.ToArray())
            {
                if (!Visit(root, includeInactive, visit))
                {
                    return;
                }
            }
        }

        static bool Visit(GameObject go, bool includeInactive, Func<Object, bool> visit)
        {
            if (go._Destroyed || go._Hold || !includeInactive && !go._ActiveSelf)
            {
                return true;
            }
            if (!visit(go))
            {
                return false;
            }
            foreach (Component c in go._Components)
            {
                if (!c._Destroyed && !visit(c))
                {
                    return false;
                }
            }
            foreach (Transform child in go.transform._Children.ToArray())
            {
                if (!Visit(child.gameObject, includeInactive, visit))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
