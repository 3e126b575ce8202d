using UnityEngine;

/// <summary>
/// Base of the game's managers: one instance each, found among the loaded objects on first use
/// and created on a new GameObject when the scenes hold none.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
                if (instance == null)
                {
                    instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// True when an instance is live; never creates one.
    /// </summary>
    public static bool InstanceExists
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
            }
            return instance != null;
        }
    }
}
