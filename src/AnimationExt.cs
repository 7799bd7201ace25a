/*
 * Extension that forwards a clip name to the Animation's own Play method.
 */
using UnityEngine;

public static class AnimationExt
{
    public static void Play(this Animation animation, string clip)
    {
        animation.Play(clip);
    }
}
