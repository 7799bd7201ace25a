/*
 * Turns a pointer-down on this UI object into a UnityEvent that can be wired in the Inspector. The
 * empty serializable subclass lets Unity show that event there.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class OnPointerDownTrigger : MonoBehaviour, IPointerDownHandler
{
    public OnPointerDownTrigger_Event OnTrigger;

    public void OnPointerDown(PointerEventData eventData)
    {
        OnTrigger.Invoke();
    }
}

[System.Serializable]
public class OnPointerDownTrigger_Event : UnityEvent
{

}
