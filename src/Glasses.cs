/*
 * Plays the glasses animator's play and unplay states. NightVision switches CatchManager's
 * night-vision effects, its night-vision camera and every catch item's outline to match
 * ZoomEnabled, and plays a sound.
 */
using UnityEngine;

public class Glasses : MonoBehaviour
{
    public Animator animator;

    public void Play()
    {
        // Layer 0 with normalized time 0 restarts the state from its first frame, even if it is
        // already playing.
        animator.Play("play", 0, 0);  
    }

    public void Unplay()
    {
        animator.Play("unplay", 0, 0);
        PhotonSingleton<CatchManager>.Instance.nightVisionSound.Play();
    }

    public void NightVision()
    {
        PhotonSingleton<CatchManager>.Instance.nightVision.enabled = PhotonSingleton<CatchManager>.Instance.ZoomEnabled;
        PhotonSingleton<CatchManager>.Instance.nightVision2.enabled = PhotonSingleton<CatchManager>.Instance.ZoomEnabled;
        PhotonSingleton<CatchManager>.Instance.nightVisionCamera.enabled = PhotonSingleton<CatchManager>.Instance.ZoomEnabled;
        PhotonSingleton<CatchManager>.Instance.nightVisionSound.Play();
        foreach (CatchItem item in PhotonSingleton<CatchManager>.Instance.m_CatchItems)
        {
            item.outline.enabled = PhotonSingleton<CatchManager>.Instance.ZoomEnabled;
        }

    }
}
