/*
 * Marker whose tag field, hiding Component.tag, picks the EventTriggerSound for this control.
 */
using UnityEngine;

public class EventTriggerSoundTag : MonoBehaviour {
    public string tag;
}
