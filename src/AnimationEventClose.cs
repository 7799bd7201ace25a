/*
 * Plays a named clip on this object's Animation, or deactivates the object.
 */
using UnityEngine;

public class AnimationEventClose : MonoBehaviour
{
    public void Play(string anim)
    {
        GetComponent<Animation>().Play(anim);
    }

    public void Close()
    {

        gameObject.SetActive(false);
    }
}
