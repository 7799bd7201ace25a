using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class StartScene : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Hands scene build index 2 to LoadingScreenManager as soon as this scene starts.
        LoadingScreenManager.LoadScene(2);
    }


}
