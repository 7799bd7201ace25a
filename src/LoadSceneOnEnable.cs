/*
 * Loads the scene at build index sceneIdx additively while this component is enabled, and unloads
 * it asynchronously when it is disabled.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadSceneOnEnable : MonoBehaviour
{
    public int sceneIdx;

    void OnEnable() {
        SceneManager.LoadScene(sceneIdx, LoadSceneMode.Additive);
    }

    void OnDisable(){
        SceneManager.UnloadSceneAsync(sceneIdx);
    }
}
