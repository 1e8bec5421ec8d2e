/*
 * Gives each ScriptableObject type T one lazily created instance, loaded from Resources at
 * ScriptableObjects/ plus the type name, or created in memory if no asset is found.
 */
using UnityEngine;

// Scriptable Object基类，实现单例功能，确保只存在一个Scriptable
public class SingleScriptableObject<T> : ScriptableObject where T : ScriptableObject
{
    private static string scriptableObjectPath = "ScriptableObjects/" + typeof(T).Name;
    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Resources.Load<T>(scriptableObjectPath);
            }
            if (instance == null)
            {
                instance = CreateInstance<T>();
            }
            return instance;
        }
    }
    private static T instance;
}
