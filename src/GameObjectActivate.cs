/*
 * Static helper that calls SetActive on the given GameObject with the given flag.
 */
using UnityEngine;

public static class GameObjectActivate
{
    public static void SetActive(GameObject obj, bool active){
        obj.SetActive(active);
    }
}
