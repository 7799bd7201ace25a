/*
 * Animator state behaviour holding a pause length; entering the state does nothing.
 */
using UnityEngine;

public class AnimationPause : StateMachineBehaviour
{
    public float pauseDuration = 5f;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {

    }
}
