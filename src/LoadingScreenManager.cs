using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Lives in the loading scene (build index 1). LoadScene opens that scene, which then loads the
/// wanted scene in the background; when that load is done it replaces the loading scene.
/// </summary>
public class LoadingScreenManager : MonoBehaviour
{
    private const int loadingSceneIndex = 1;

    private static int sceneToLoad = -1;

    public static void LoadScene(int buildIndex)
    {
        sceneToLoad = buildIndex;
        SceneManager.LoadScene(loadingSceneIndex);
    }

    private void Start()
    {
        // Opened directly, not through LoadScene: there is nothing to load.
        if (sceneToLoad < 0)
        {
            return;
        }

        SceneManager.LoadSceneAsync(sceneToLoad);
        sceneToLoad = -1;
    }
}
