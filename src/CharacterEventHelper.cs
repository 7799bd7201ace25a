/*
 * Freezes all catch characters through CatchManager.Freeze when peekout is called.
 */
using UnityEngine;

public class CharacterEventHelper : MonoBehaviour
{
    public CatchManager catchManager;

    public void peekout()
    {
        catchManager.Freeze = true;
    }
}
