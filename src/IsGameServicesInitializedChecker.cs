/*
 * Fades a CanvasGroup's alpha toward one of two values, depending on whether EasyMobile
 * GameServices has finished initializing.
 */
using UnityEngine;
using EasyMobile;

public class IsGameServicesInitializedChecker : MonoBehaviour
{
    public float lerpValue;
    public float isInitializedValue;
    public float isNoInitializedValue;
    public CanvasGroup canvasGroup;

    void Update()
    {
        // Each frame closes the fraction deltaTime*8 of the remaining gap, about 13% at 60 fps.
        // lerpValue keeps updating even when no canvasGroup is assigned.
        lerpValue = Mathf.Lerp(lerpValue, GameServices.IsInitialized() ? isInitializedValue : isNoInitializedValue, Time.deltaTime * 8);
        if(canvasGroup != null)
        {
            canvasGroup.alpha = lerpValue;
        }
    }
}
