// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour (with coroutines) and ScriptableObject
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _GameObject;

        public GameObject gameObject => _GameObject;
        public Transform transform => _GameObject?._Transform;
        public string tag { get => _GameObject.tag; set => _GameObject.tag = value; }

        public override string name
        {
            get => _GameObject is null ? base.name : _GameObject.name;
            set
            {
                if (_GameObject is null)
                {
                    base.name = value;
                }
                else
                {
                    _GameObject.name = value;
                }
            }
        }

        public T GetComponent<T>() => _GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => _GameObject.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => _GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => _GameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool _Enabled = true;
        // _Awoken: Awake ran; _Started: Start ran; _OnEnabled: OnEnable ran more recently than OnDisable.
        internal bool _Awoken, _Started, _OnEnabled;
        internal readonly MethodInfo[] _Messages;

        public Behaviour()
        {
            _Messages = Messages.For(GetType());
        }

        public bool enabled
        {
            get => _Enabled;
            set
            {
                if (_Enabled == value)
                {
                    return;
                }
                _Enabled = value;
                if (_GameObject is null || !_GameObject.activeInHierarchy)
                {
                    return;
                }
                if (value)
                {
                    Scene.Enable(this);
                }
                else
                {
                    Scene.Disable(this);
                }
            }
        }

        public bool isActiveAndEnabled => _Enabled && !_Destroyed && !(_GameObject is null) && _GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> _Routines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                // A null routine is logged and gives null in this stub, while Unity's
                // StartCoroutine throws a NullReferenceException for it.
                Debug.LogError("Coroutine couldn't be started: the routine is null.");
                return null;
            }
            // As in Unity: an inactive object can't run coroutines.
            if (_GameObject is null || !_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            _Routines.Add(co);
            Host.s_Coroutines.Add(co);
            co.Step();
            return co;
        }

        // Stops only the coroutines started by that name (StartCoroutine(string), which nothing here
        // calls), so none: GameManager's StopCoroutine("StartCombat") stops nothing, as in Unity.
        public void StopCoroutine(string methodName)
        {
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in _Routines.ToArray())
            {
                co.Stop();
            }
        }
    }

    // Never part of the scene; made by CreateInstance or registered as a resource by the host.
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>
        /// Only the constructor runs in this stub, while Unity's CreateInstance also calls the new
        /// object's Awake and OnEnable.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }
}
