using UnityEngine;

/// <summary>
/// Base of the scene-wide managers. Instance is looked up lazily on first use, so it works from
/// any Awake and does not depend on a base Awake (subclasses declare their own).
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            // A destroyed instance compares equal to null, so a reloaded scene is searched again.
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
            }
            return instance;
        }
    }
}
