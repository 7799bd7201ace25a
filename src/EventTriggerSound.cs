/*
 * Plays a tagged UI sound. On Start each instance joins a static list and hooks its Play to every
 * EventTrigger (on pointer down) and every Button (on click) whose EventTriggerSoundTag has the
 * same tag as soundTag. Resources.FindObjectsOfTypeAll also returns inactive objects, so hidden
 * controls are hooked too.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class EventTriggerSound : MonoBehaviour {
    /// <summary>
    /// Filled in Start and emptied in OnDestroy, so it holds only instances that have started and
    /// are not yet destroyed.
    /// </summary>
    public static List<EventTriggerSound> triggerSounds = new List<EventTriggerSound>();

    public AudioSource audioSource;
    public string soundTag;

    public void Play()
    {
        audioSource.Play();
    }

    void OnDestroy()
    {
        triggerSounds.Remove(this);
    }

    void Start()
    {
        triggerSounds.Add(this);
        EventTrigger[] eventTriggers = Resources.FindObjectsOfTypeAll<EventTrigger>();
        for(int i = 0; i < eventTriggers.Length; i++)
        {

            EventTriggerSoundTag eventTriggerSoundTag = eventTriggers[i].GetComponent<EventTriggerSoundTag>();
            if (eventTriggerSoundTag != null)
            {
                if (eventTriggerSoundTag.tag == soundTag)
                {
                    EventTrigger.Entry eventTriggerEntry = new EventTrigger.Entry();
                    eventTriggerEntry.eventID = EventTriggerType.PointerDown;
                    // The listener captures this instance, so two instances with the same tag each
                    // add an entry and both sounds play.
                    eventTriggerEntry.callback.AddListener((eventData) => { Play(); });
                    eventTriggers[i].triggers.Add(eventTriggerEntry);
                }
            }
        }

        Button[] buttons = Resources.FindObjectsOfTypeAll<Button>();
        for (int i = 0; i < buttons.Length; i++)
        {
            EventTriggerSoundTag eventTriggerSoundTag = buttons[i].GetComponent<EventTriggerSoundTag>();
            if (eventTriggerSoundTag != null)
            {
                if (eventTriggerSoundTag.tag == soundTag)
                {
                    buttons[i].onClick.AddListener(() => { Play(); } );
                }
            }
        }

    }
}
