using UnityEngine;

/// <summary>
/// Singleton<T> for managers that need a photonView and Photon callbacks.
/// </summary>
public class PhotonSingleton<T> : Photon.PunBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
            }
            return instance;
        }
    }
}
