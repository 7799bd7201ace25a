// Stand-in for UnityEngine's animation: AnimationClip (name, length, events), AnimationEvent, the legacy
// Animation component (clips played over frames, events calling methods by name on the object's scripts),
// Animator with parameters and a small state-machine controller (states with clips and events, transitions on
// triggers / bools / clip end, StateMachineBehaviour callbacks), AnimatorStateInfo and AnimatorClipInfo.
// Nothing is drawn: only time, events and state are kept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
        public int intParameter;
        public float floatParameter;
        public Object objectReferenceParameter;
    }

    public sealed class AnimationClip : Motion
    {
        List<AnimationEvent> m_Events = new List<AnimationEvent>();

        public AnimationClip()
        {
        }

        /// <summary>A clip of the given name and length in seconds (scene-data helper).</summary>
        public AnimationClip(string name, float length, bool loop = false)
        {
            this.name = name;
            this.length = length;
            isLooping = loop;
        }

        /// <summary>Length in seconds (settable here: the scene data defines it).</summary>
        public float length { get; set; }

        /// <summary>Whether the clip repeats (settable here: the scene data defines it).</summary>
        public bool isLooping { get; set; }

        public AnimationEvent[] events
        {
            get { return Sorted().ToArray(); }
            set { m_Events = new List<AnimationEvent>(value ?? new AnimationEvent[0]); }
        }

        public void AddEvent(AnimationEvent evt)
        {
            m_Events.Add(evt);
        }

        /// <summary>Adds an event calling functionName at time seconds; returns the clip for chaining (scene-data helper).</summary>
        public AnimationClip AddEvent(float time, string functionName, string stringParameter = null)
        {
            m_Events.Add(new AnimationEvent { time = time, functionName = functionName, stringParameter = stringParameter });
            return this;
        }

        internal List<AnimationEvent> Sorted()
        {
            List<AnimationEvent> list = new List<AnimationEvent>(m_Events);
            list.Sort((a, b) => a.time.CompareTo(b.time));
            return list;
        }
    }

    internal static class AnimationEvents
    {
        /// <summary>
        /// Fires the clip's events whose time lies in (prev, now] of the state's running time ([prev, now] on the
        /// state's first step); a looping clip repeats its events every length. Stops when valid() turns false.
        /// </summary>
        internal static void FireRange(GameObject go, AnimationClip clip, float prev, float now, bool first, Func<bool> valid)
        {
            List<AnimationEvent> evs = clip.Sorted();
            if (evs.Count == 0)
            {
                return;
            }
            float len = clip.length;
            if (!clip.isLooping || len <= 0f)
            {
                foreach (AnimationEvent e in evs)
                {
                    float t = Math.Min(e.time, Math.Max(len, 0f));
                    if ((first ? t >= prev : t > prev) && t <= now)
                    {
                        if (!valid())
                        {
                            return;
                        }
                        Fire(go, e);
                    }
                }
                return;
            }
            for (float start = (float)Math.Floor(prev / len) * len; start <= now; start += len)
            {
                foreach (AnimationEvent e in evs)
                {
                    float t = start + e.time;
                    if ((first ? t >= prev : t > prev) && t <= now)
                    {
                        if (!valid())
                        {
                            return;
                        }
                        Fire(go, e);
                    }
                }
            }
        }

        /// <summary>Calls the event's method on every script of the object, passing the parameter the method takes.</summary>
        internal static void Fire(GameObject go, AnimationEvent e)
        {
            bool any = false;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.destroyed)
                {
                    continue;
                }
                foreach (MethodInfo m in Magic.Named(c.GetType(), e.functionName))
                {
                    ParameterInfo[] ps = m.GetParameters();
                    object[] args = null;
                    if (ps.Length == 1)
                    {
                        if (!TryArgument(ps[0].ParameterType, e, out object arg))
                        {
                            continue;
                        }
                        args = new[] { arg };
                    }
                    any = true;
                    Magic.Invoke(c, m, args);
                    break;
                }
            }
            if (!any)
            {
                World.LogError("AnimationEvent '" + e.functionName + "' on object '" + go.name + "' has no receiver!");
            }
        }

        static bool TryArgument(Type t, AnimationEvent e, out object arg)
        {
            arg = null;
            if (t == typeof(string))
            {
                arg = e.stringParameter;
            }
            else if (t == typeof(int))
            {
                arg = e.intParameter;
            }
            else if (t == typeof(float))
            {
                arg = e.floatParameter;
            }
            else if (t.IsEnum)
            {
                arg = Enum.ToObject(t, e.intParameter);
            }
            else if (t == typeof(AnimationEvent))
            {
                arg = e;
            }
            else if (typeof(Object).IsAssignableFrom(t))
            {
                arg = t.IsInstanceOfType(e.objectReferenceParameter) ? e.objectReferenceParameter : null;
            }
            else
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>One clip of an Animation component, with its playing time.</summary>
    public sealed class AnimationState
    {
        public string name;
        public AnimationClip clip;
        [NonSerialized] internal float m_Time;
        [NonSerialized] internal bool fresh;

        public float time
        {
            get { return m_Time; }
            set { m_Time = value; }
        }

        public float speed { get; set; } = 1f;

        public float length => clip == null ? 0f : clip.length;

        public float normalizedTime
        {
            get { return length > 0f ? m_Time / length : 0f; }
            set { m_Time = value * length; }
        }
    }

    /// <summary>The legacy Animation component: Play(name) runs that clip over the following frames.</summary>
    public sealed class Animation : Behaviour, IEnumerable, IEngineUpdate
    {
        List<AnimationState> states = new List<AnimationState>();
        [NonSerialized] AnimationState playing;
        [NonSerialized] int serial;

        /// <summary>The default clip, played on enable when playAutomatically is set.</summary>
        public AnimationClip clip { get; set; }

        public bool playAutomatically { get; set; } = true;

        public bool isPlaying => playing != null;

        public bool IsPlaying(string name) => playing != null && playing.name == name;

        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationState old = Find(newName);
            if (old != null)
            {
                states.Remove(old);
            }
            states.Add(new AnimationState { name = newName, clip = clip });
        }

        /// <summary>Plays the default clip.</summary>
        public bool Play()
        {
            if (clip == null)
            {
                return false;
            }
            if (Find(clip.name) == null)
            {
                AddClip(clip, clip.name);
            }
            return Play(clip.name);
        }

        /// <summary>Starts the named clip from its beginning (keeps going if it is already playing); false when there is no such clip or the component is not active.</summary>
        public bool Play(string animation)
        {
            AnimationState s = Find(animation);
            if (s == null || s.clip == null)
            {
                World.LogError("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            if (!isActiveAndEnabled)
            {
                return false;
            }
            if (playing == s)
            {
                return true;
            }
            serial++;
            playing = s;
            s.m_Time = 0f;
            s.fresh = true;
            return true;
        }

        public void Stop()
        {
            serial++;
            if (playing != null)
            {
                playing.m_Time = 0f;
            }
            playing = null;
        }

        public IEnumerator GetEnumerator() => states.ToArray().GetEnumerator();

        AnimationState Find(string name)
        {
            foreach (AnimationState s in states)
            {
                if (s.name == name)
                {
                    return s;
                }
            }
            return null;
        }

        internal override void EngineEnable()
        {
            if (playAutomatically && clip != null)
            {
                Play();
            }
        }

        internal override void EngineDisable()
        {
            serial++;
            playing = null;
        }

        void IEngineUpdate.EngineUpdate()
        {
            AnimationState s = playing;
            if (s == null)
            {
                return;
            }
            float prev = s.m_Time;
            bool first = s.fresh;
            s.fresh = false;
            float now = prev + Time.deltaTime * s.speed;
            s.m_Time = now;
            if (!s.clip.isLooping && now >= s.clip.length)
            {
                // The clip has ended: it stops now, and its last events (at its end) still fire this frame.
                playing = null;
                s.m_Time = 0f;
            }
            int mine = serial;
            AnimationEvents.FireRange(go, s.clip, prev, now, first, () => serial == mine && !destroyed);
        }
    }

    /// <summary>
    /// Only the two bool modes exist in this stub, so transitions can test bools and triggers
    /// alone; Unity's enum also has Greater, Less, Equals and NotEqual for float and int
    /// parameters.
    /// </summary>
    public enum AnimatorConditionMode
    {
        If = 1,
        IfNot = 2
    }

    public sealed class AnimatorCondition
    {
        public AnimatorConditionMode mode;
        public string parameter;
    }

    /// <summary>A transition to destinationState when all conditions hold and (with hasExitTime) the state's normalized time reached exitTime.</summary>
    public sealed class AnimatorStateTransition
    {
        public AnimatorState destinationState;
        public bool hasExitTime;
        public float exitTime = 1f;
        public bool canTransitionToSelf = true;
        public List<AnimatorCondition> conditions = new List<AnimatorCondition>();

        public AnimatorStateTransition AddCondition(AnimatorConditionMode mode, string parameter)
        {
            conditions.Add(new AnimatorCondition { mode = mode, parameter = parameter });
            return this;
        }

        /// <summary>Fires when the trigger is set (and consumes it).</summary>
        public AnimatorStateTransition OnTrigger(string trigger) => AddCondition(AnimatorConditionMode.If, trigger);

        public AnimatorStateTransition WhenBool(string parameter, bool value) => AddCondition(value ? AnimatorConditionMode.If : AnimatorConditionMode.IfNot, parameter);

        /// <summary>Fires when the state's clip has played to its end.</summary>
        public AnimatorStateTransition AtEnd()
        {
            hasExitTime = true;
            exitTime = 1f;
            return this;
        }
    }

    public sealed class AnimatorState
    {
        public string name;
        public Motion motion;
        public float speed = 1f;
        public List<AnimatorStateTransition> transitions = new List<AnimatorStateTransition>();
        public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();

        internal AnimationClip Clip => motion as AnimationClip;

        /// <summary>Seconds of one pass through the state (an empty state counts one second).</summary>
        internal float Length
        {
            get
            {
                AnimationClip c = Clip;
                return c == null ? 1f : Math.Max(c.length, 0.0001f);
            }
        }

        public AnimatorStateTransition AddTransition(AnimatorState destination) => AddTransition(destination, false);

        public AnimatorStateTransition AddTransition(AnimatorState destination, bool defaultExitTime)
        {
            AnimatorStateTransition t = new AnimatorStateTransition { destinationState = destination, hasExitTime = defaultExitTime };
            transitions.Add(t);
            return t;
        }

        /// <summary>
        /// Adds a behaviour template of type T and returns it for filling in; like an asset it gets no Awake
        /// itself: each Animator works on its own copy, whose Awake runs when the Animator first enters a state.
        /// </summary>
        public T AddStateMachineBehaviour<T>() where T : StateMachineBehaviour
        {
            T b = (T)Activator.CreateInstance(typeof(T), true);
            behaviours.Add(b);
            return b;
        }

        /// <summary>Attaches a prepared behaviour (each Animator gets its own copy, as in Unity).</summary>
        public void AddStateMachineBehaviour(StateMachineBehaviour behaviour)
        {
            behaviours.Add(behaviour);
        }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    /// <summary>A one-layer state machine: states, the default (first added) state, any-state and per-state transitions.</summary>
    public class AnimatorController : RuntimeAnimatorController
    {
        public List<AnimatorState> states = new List<AnimatorState>();
        public AnimatorState defaultState;
        public List<AnimatorStateTransition> anyStateTransitions = new List<AnimatorStateTransition>();

        public AnimatorController()
        {
        }

        public AnimatorController(string name)
        {
            this.name = name;
        }

        public AnimatorState AddState(string name) => AddState(name, null);

        /// <summary>Adds a state playing the clip; the first state added is the default one.</summary>
        public AnimatorState AddState(string name, AnimationClip clip)
        {
            AnimatorState s = new AnimatorState { name = name, motion = clip };
            states.Add(s);
            if (defaultState == null)
            {
                defaultState = s;
            }
            return s;
        }

        public AnimatorStateTransition AddAnyStateTransition(AnimatorState destination)
        {
            AnimatorStateTransition t = new AnimatorStateTransition { destinationState = destination };
            anyStateTransitions.Add(t);
            return t;
        }

        internal AnimatorState Find(int hash)
        {
            foreach (AnimatorState s in states)
            {
                if (Animator.StringToHash(s.name) == hash || Animator.StringToHash("Base Layer." + s.name) == hash)
                {
                    return s;
                }
            }
            return null;
        }
    }

    public struct AnimatorClipInfo
    {
        readonly AnimationClip m_Clip;
        readonly float m_Weight;

        internal AnimatorClipInfo(AnimationClip clip, float weight)
        {
            m_Clip = clip;
            m_Weight = weight;
        }

        public AnimationClip clip => m_Clip;

        public float weight => m_Weight;
    }

    /// <summary>
    /// Unity's AnimatorStateInfo also exposes fullPathHash, shortNameHash, tagHash, IsTag and
    /// speedMultiplier; this stub keeps the two name hashes internal, reachable only through
    /// IsName, and has no tags.
    /// </summary>
    public struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal int m_ShortName;
        internal float m_NormalizedTime;
        internal float m_Length;
        internal float m_Speed;
        internal bool m_Loop;

        public float normalizedTime => m_NormalizedTime;

        public float length => m_Length;

        public float speed => m_Speed;

        public bool loop => m_Loop;

        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h == m_FullPath || h == m_ShortName;
        }

    }

    /// <summary>
    /// This stub calls only the enter, update and exit callbacks; Unity's class also has
    /// OnStateMove, OnStateIK and the state-machine enter and exit callbacks, which are absent
    /// here.
    /// </summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

    }

    /// <summary>
    /// Animator: parameters (bool, trigger) and, with an AnimatorController, the current state that
    /// advances each frame by deltaTime * speed, fires its clip's events and follows transitions. Like Unity, an
    /// Animator with a controller goes back to the default state and cleared parameters when re-enabled; one
    /// without a controller just keeps the parameters it is given.
    /// </summary>
    public class Animator : Behaviour, IEngineUpdate
    {
        /// <summary>
        /// Parameters are only bools and triggers, stored as 1 or 0 under their name hash; Unity's
        /// Animator also has SetFloat, SetInteger and their getters, which this stub lacks.
        /// </summary>
        RuntimeAnimatorController m_Controller;
        [NonSerialized] Dictionary<int, float> values = new Dictionary<int, float>();
        [NonSerialized] HashSet<int> triggers = new HashSet<int>();
        [NonSerialized] Dictionary<AnimatorState, StateMachineBehaviour[]> behaviourCopies = new Dictionary<AnimatorState, StateMachineBehaviour[]>();
        [NonSerialized] AnimatorState current;
        [NonSerialized] float stateTime;
        [NonSerialized] bool fresh;
        [NonSerialized] bool initialized;
        [NonSerialized] int serial;

        public float speed { get; set; } = 1f;

        public bool keepAnimatorControllerStateOnDisable { get; set; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                initialized = false;
                current = null;
                behaviourCopies.Clear();
                EnsureInitialized();
            }
        }

        AnimatorController Controller
        {
            get { return m_Controller as AnimatorController; }
        }

        // ---- parameters ----
        public static int StringToHash(string name) => Crc32.Hash(name ?? "");

        public void SetBool(string name, bool value)
        {
            SetBool(StringToHash(name), value);
        }

        public void SetBool(int id, bool value)
        {
            EnsureInitialized();
            values[id] = value ? 1f : 0f;
        }

        public bool GetBool(string name) => GetBool(StringToHash(name));

        public bool GetBool(int id)
        {
            EnsureInitialized();
            return Value(id) != 0f;
        }

        /// <summary>Sets the trigger; it stays set until a transition consumes it or ResetTrigger.</summary>
        public void SetTrigger(string name)
        {
            SetTrigger(StringToHash(name));
        }

        public void SetTrigger(int id)
        {
            EnsureInitialized();
            triggers.Add(id);
            values[id] = 1f;
        }

        public void ResetTrigger(string name)
        {
            ResetTrigger(StringToHash(name));
        }

        public void ResetTrigger(int id)
        {
            EnsureInitialized();
            values[id] = 0f;
        }

        float Value(int id)
        {
            return values.TryGetValue(id, out float v) ? v : 0f;
        }

        // ---- states ----
        public void Play(string stateName)
        {
            Play(StringToHash(stateName), -1, float.NegativeInfinity);
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        /// <summary>Jumps to the state (at normalizedTime; without one, a state already playing keeps going).</summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            EnsureInitialized();
            AnimatorController c = Controller;
            if (c == null || !initialized)
            {
                return;
            }
            AnimatorState s = c.Find(stateNameHash);
            if (s == null)
            {
                World.LogError("Animator.Play on " + name + ": state could not be found");
                return;
            }
            bool keep = float.IsNegativeInfinity(normalizedTime);
            if (keep && s == current)
            {
                return;
            }
            Enter(s, keep ? 0f : normalizedTime);
        }

        /// <summary>
        /// layerIndex is ignored because this stub runs a single layer; Unity answers for the layer
        /// asked for.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            EnsureInitialized();
            return current == null ? default(AnimatorStateInfo) : Info(current);
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            EnsureInitialized();
            if (current == null || current.Clip == null)
            {
                return new AnimatorClipInfo[0];
            }
            // Nothing blends here, so a state with a clip reports just that clip at weight 1;
            // during a transition Unity reports the clips of both states with their blend weights.
            return new[] { new AnimatorClipInfo(current.Clip, 1f) };
        }

        /// <summary>Back to the default state with cleared parameters.</summary>
        public void Rebind()
        {
            AnimatorController c = Controller;
            if (c == null)
            {
                return;
            }
            values.Clear();
            triggers.Clear();
            current = null;
            if (c.defaultState != null)
            {
                Enter(c.defaultState, 0f);
            }
        }

        /// <summary>Advances the state machine by deltaTime (the engine calls this every frame with Time.deltaTime).</summary>
        public void Update(float deltaTime)
        {
            EnsureInitialized();
            AnimatorState s = current;
            if (s == null)
            {
                return;
            }
            float advance = deltaTime * speed * s.speed;
            if (advance > 0f)
            {
                float prev = stateTime;
                bool first = fresh;
                fresh = false;
                stateTime += advance;
                if (s.Clip != null)
                {
                    int mine = serial;
                    AnimationEvents.FireRange(go, s.Clip, prev, stateTime, first, () => serial == mine && !destroyed);
                }
                if (current != s)
                {
                    return;
                }
            }
            foreach (StateMachineBehaviour b in Behaviours(s))
            {
                try
                {
                    b.OnStateUpdate(this, Info(s), 0);
                }
                catch (Exception e)
                {
                    World.LogException(e);
                }
                if (current != s)
                {
                    return;
                }
            }
            AnimatorStateTransition t = FindTransition(s);
            if (t != null)
            {
                foreach (AnimatorCondition cond in t.conditions)
                {
                    int h = StringToHash(cond.parameter);
                    if (triggers.Contains(h))
                    {
                        values[h] = 0f;
                    }
                }
                // The switch is immediate: OnStateExit and OnStateEnter run within this call and
                // the new state starts at time 0, whereas Unity blends over the transition's
                // duration and applies its offset, neither of which this stub models.
                Enter(t.destinationState, 0f);
            }
        }

        void IEngineUpdate.EngineUpdate()
        {
            Update(Time.deltaTime);
        }

        internal override void EngineEnable()
        {
            EnsureInitialized();
        }

        internal override void EngineDisable()
        {
            if (!keepAnimatorControllerStateOnDisable)
            {
                initialized = false;
                current = null;
                serial++;
            }
        }

        void EnsureInitialized()
        {
            if (initialized || m_Controller == null || go == null || !enabled || !go.activeInHierarchy || World.suspended > 0)
            {
                return;
            }
            initialized = true;
            if (current == null)
            {
                Rebind();
            }
        }

        AnimatorStateTransition FindTransition(AnimatorState s)
        {
            foreach (AnimatorStateTransition t in Controller.anyStateTransitions)
            {
                if ((t.destinationState != s || t.canTransitionToSelf) && Holds(t, s))
                {
                    return t;
                }
            }
            foreach (AnimatorStateTransition t in s.transitions)
            {
                if (Holds(t, s))
                {
                    return t;
                }
            }
            return null;
        }

        bool Holds(AnimatorStateTransition t, AnimatorState s)
        {
            if (t.destinationState == null || (!t.hasExitTime && t.conditions.Count == 0))
            {
                return false;
            }
            if (t.hasExitTime && stateTime / s.Length < t.exitTime)
            {
                return false;
            }
            foreach (AnimatorCondition c in t.conditions)
            {
                float v = Value(StringToHash(c.parameter));
                bool ok = c.mode == AnimatorConditionMode.If ? v != 0f : v == 0f;
                if (!ok)
                {
                    return false;
                }
            }
            return true;
        }

        void Enter(AnimatorState s, float normalizedTime)
        {
            serial++;
            AnimatorState old = current;
            if (old != null)
            {
                AnimatorStateInfo info = Info(old);
                foreach (StateMachineBehaviour b in Behaviours(old))
                {
                    try
                    {
                        b.OnStateExit(this, info, 0);
                    }
                    catch (Exception e)
                    {
                        World.LogException(e);
                    }
                }
            }
            current = s;
            stateTime = normalizedTime * s.Length;
            fresh = true;
            foreach (StateMachineBehaviour b in Behaviours(s))
            {
                try
                {
                    b.OnStateEnter(this, Info(s), 0);
                }
                catch (Exception e)
                {
                    World.LogException(e);
                }
                if (current != s)
                {
                    return;
                }
            }
        }

        StateMachineBehaviour[] Behaviours(AnimatorState s)
        {
            if (!behaviourCopies.TryGetValue(s, out StateMachineBehaviour[] copies))
            {
                copies = new StateMachineBehaviour[s.behaviours.Count];
                for (int i = 0; i < copies.Length; i++)
                {
                    copies[i] = Instantiate(s.behaviours[i]);
                }
                behaviourCopies[s] = copies;
            }
            return copies;
        }

        AnimatorStateInfo Info(AnimatorState s)
        {
            return new AnimatorStateInfo
            {
                m_FullPath = StringToHash("Base Layer." + s.name),
                m_ShortName = StringToHash(s.name),
                m_NormalizedTime = s == current ? stateTime / s.Length : 0f,
                m_Length = s.Length,
                m_Speed = s.speed,
                m_Loop = s.Clip != null && s.Clip.isLooping
            };
        }
    }

    /// <summary>CRC-32 of the UTF-8 text, which is how Unity hashes animator names.</summary>
    internal static class Crc32
    {
        static readonly uint[] table = Build();

        static uint[] Build()
        {
            uint[] t = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                t[i] = c;
            }
            return t;
        }

        public static int Hash(string s)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(s))
            {
                crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return (int)(crc ^ 0xFFFFFFFFu);
        }
    }
}
