/*
 * Exposes the inspector-set doSound event as a public parameterless method.
 */
using UnityEngine;
using UnityEngine.Events;

public class TimerContainerSound : MonoBehaviour
{
    public UnityEvent doSound;

    public void DoSound()
    {
        doSound.Invoke();
    }
}
