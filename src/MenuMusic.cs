/*
 * Plays menu music at a fixed volume and fades it out on request. Only one fade coroutine is
 * tracked in stopCoroutine, and both Play and Stop cancel it first. So a Play during a fade
 * restores full volume and the track keeps running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuMusic : MonoBehaviour
{
    public AudioSource audioSource;
    public float defaultVolume;

    Coroutine stopCoroutine;

    // Start is called before the first frame update
    public void Start()
    {
        audioSource.volume = defaultVolume;
    }

    public void Play()
    {
        if (stopCoroutine != null)
        {
            StopCoroutine(stopCoroutine);
            stopCoroutine = null;
        }
        audioSource.volume = defaultVolume;
        if (!audioSource.isPlaying)
        {
            audioSource.Play();
        }
    }

    public void Stop(float duration)
    {
        if(stopCoroutine != null)
        {
            StopCoroutine(stopCoroutine);
            stopCoroutine = null;
        }
        stopCoroutine = StartCoroutine(stop(duration));
    }

    /// <summary>
    /// Lerps the volume from defaultVolume down to 0 over duration seconds, one step per frame,
    /// then stops the source. With a duration of 0 the loop is skipped and playback stops at once.
    /// </summary>
    IEnumerator stop(float duration)
    {
        float time = 0;
        while(time < duration)
        {
            float t = time / duration;
            audioSource.volume = Mathf.Lerp(defaultVolume, 0, t);
            time += Time.deltaTime;
            yield return null;
        }
        audioSource.Stop();
    }
}
