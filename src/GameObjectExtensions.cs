/*
 * Adds a GetActive call on GameObject that returns its activeInHierarchy state.
 */
using UnityEngine;

public static class GameObjectExtensions
{
    public static bool GetActive(this GameObject target)
    {
        return target.activeInHierarchy;
    }
}
