/*
 * Adds each animator state's training description to a shared static list when the behaviour
 * wakes, keeping one entry per name. A training's duration is the sum over its clips of each
 * clip's length times its repeat count. Equality and hashing use only the name, which is what lets
 * Distinct drop duplicates in Awake. The state enter and update callbacks do nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using TMPro;

public class AnimationStateRegister : StateMachineBehaviour
{
    [System.Serializable]
    public struct ClipRepeats
    {
        public int repeats;
        public AnimationClip clip;

        /// <summary>
        /// Returns zero when no clip is assigned; for example, a 2-second clip with repeats 3 gives
        /// 6 seconds.
        /// </summary>
        public float GetDuration()
        {
            if(clip != null)
                return this.clip.length * this.repeats;

            return 0;
        }
    }

    [System.Serializable]
    public struct AnimationStateTraining
    {
        public float duration { get { return GetDuration(); } }
        public string training_id;
        public int exercise_idx;
        public int repeats;
        public int current_repeat;
        public int pause;
        public string name;
        public string item_id;
        public ClipRepeats[] clips;
        public bool returnDuration;

        /// <summary>
        /// Sums every clip entry, so an empty array gives zero.
        /// </summary>
        public float GetDuration()
        {
            float dur = 0;
            foreach (var t in clips)
            {
                dur += t.GetDuration();
            }

            return dur;
        }

        /// <summary>
        /// Two trainings are equal when their names match, whatever their other fields hold.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is AnimationStateTraining) && (this == (AnimationStateTraining)obj);
        }

        public override int GetHashCode()
        {
            return name.GetHashCode(); 
        }

        public static bool operator ==(AnimationStateTraining x, AnimationStateTraining y)
        {
            return x.name == y.name;
        }

        public static bool operator !=(AnimationStateTraining x, AnimationStateTraining y)
        {
            return !(x == y);
        }
    }

    public static List<AnimationStateTraining> AnimationStates = new List<AnimationStateTraining>();
    public AnimationStateTraining training;

    private void Awake()
    {
        if (AnimationStates == null)
            AnimationStates = new List<AnimationStateTraining>();

        AnimationStates.Add(training);
        // Distinct keeps the first entry for each name, so a later training whose name is already
        // registered is dropped and the earlier entry stays.
        AnimationStates = AnimationStates.Distinct().ToList();

        Debug.Log("AnimationStateRegister: " + training.name);
        Debug.Log("AnimationStateRegister: " + AnimationStates.Count.ToString());
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        
    }

    // OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        
    }
}
