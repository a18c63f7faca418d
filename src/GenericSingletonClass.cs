using UnityEngine;

/// <summary>
/// Base for components that exist once. Instance returns the scene's T, or creates a GameObject
/// that hosts one when the scene has none, kept across scene loads.
/// </summary>
public class GenericSingletonClass<T> : MonoBehaviour where T : Component
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
                if (instance == null)
                {
                    GameObject obj = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(obj);
                    instance = obj.AddComponent<T>();
                }
            }
            return instance;
        }
    }
}
