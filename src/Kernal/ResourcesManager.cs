using UnityEngine;

namespace Kernal
{
    public partial class ResourcesManager : MonoBehaviour
    {
        /// <summary>
        /// Loads T from Resources at path. With isCache the asset is kept in hs, so later calls for the
        /// same path are answered from there. A path that holds nothing gives null.
        /// </summary>
        public T LoadResource<T>(string path, bool isCache) where T : Object
        {
            // The cache is keyed by path alone; callers load each path as one type only.
            if (hs.ContainsKey(path))
            {
                return hs[path] as T;
            }

            T asset = Resources.Load<T>(path);
            // Nothing found is not cached, so an asset registered later can still be loaded.
            if (asset != null && isCache)
            {
                hs.Add(path, asset);
            }
            return asset;
        }
    }
}
