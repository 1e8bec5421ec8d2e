/*
 * Adds a lazily created singleton and two helpers that load a GameObject through LoadResource,
 * passing the caching flag on. Each helper returns an instantiated copy, or logs and returns null
 * when nothing was loaded.
 */
using System.Collections;
using UnityEngine;

namespace Kernal
{
    public partial class ResourcesManager : MonoBehaviour
    {
        static ResourcesManager _Instance;
        Hashtable hs;

        private ResourcesManager()
        {
            hs = new Hashtable();
        }

        public static ResourcesManager GetInstance()
        {
            if (_Instance == null)
            {
                // Unity's null check also treats a destroyed instance as missing, so a fresh
                // object with this component is created in that case.
                _Instance = new GameObject().AddComponent<ResourcesManager>();
            }
            return _Instance;
        }

        public GameObject LoadAsset(string path, bool isCache, Vector3 pos, Quaternion rot, Transform parent = null)
        {

            // A missing resource is not instantiated, so the check below logs it.
            GameObject go = LoadResource<GameObject>(path, isCache);
            if (go != null)
            {
                go = GameObject.Instantiate(go, pos, rot, parent);
            }
            if (go == null)
            {
                Debug.Log(GetType()?.ToString() + "can not find specific resouce");
            }
            return go;
        }

        public GameObject LoadAsset(string path, bool isCache, Transform parent = null)
        {
            GameObject go = LoadResource<GameObject>(path, isCache);
            GameObject unitPrefab = null;
            // A null or destroyed parent fails this test, and the copy is then created at the
            // scene root instead.
            if (go != null && parent)
            {
                unitPrefab = GameObject.Instantiate(go, parent);
            }
            else if (go != null)
            {
                unitPrefab = GameObject.Instantiate(go);
            }

            if (unitPrefab == null)
            {
                Debug.Log(GetType()?.ToString() + "can not find specific resouce");
            }
            return unitPrefab;
        }
    }
}
