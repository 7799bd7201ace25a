// Stand-in for UnityEngine's GameObject, Component, Behaviour and MonoBehaviour: the object tree, components
// looked up by type (interfaces too), activation with Unity's life-cycle calls, and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeFlag = true;
        [NonSerialized] internal bool prefab;
        [NonSerialized] internal SceneData sceneData;
        [NonSerialized] string m_Tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            foreach (Type t in components)
            {
                if (t != typeof(RectTransform) && t != typeof(Transform))
                {
                    AddComponent(t);
                }
            }
        }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            Transform tr = rect ? new RectTransform() : new Transform();
            tr.go = this;
            components.Add(tr);
            World.Register(this);
        }

        public Transform transform => (Transform)components[0];

        public bool activeSelf => activeFlag;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !activeFlag)
                {
                    return false;
                }
                Transform p = transform.parentRef;
                return p == null ? !prefab : p.go.activeInHierarchy;
            }
        }

        public string tag
        {
            get { return m_Tag; }
            // Any string is accepted as a tag in this stub, and null becomes "Untagged". Unity
            // throws when the tag is not defined in the project's tag manager.
            set { m_Tag = value ?? "Untagged"; }
        }

        /// <summary>
        /// This stub stores any int as the layer. Unity accepts only 0 to 31 and logs an error for
        /// a value outside that range.
        /// </summary>
        public int layer { get; set; }

        public Scene scene => new Scene(RootScene);

        internal SceneData RootScene => transform.root.go.sceneData;

        public void SetActive(bool value)
        {
            if (activeFlag == value)
            {
                return;
            }
            activeFlag = value;
            World.RefreshTree(this);
        }

        /// <summary>
        /// Marks this object as a prefab (an asset, as in Unity's project window): it belongs to no scene,
        /// never runs its life cycle, and Instantiate makes live copies of it. Returns this.
        /// </summary>
        public GameObject MarkAsPrefab()
        {
            World.MakePrefab(this);
            return this;
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform))
            {
                return transform;
            }
            if (componentType == typeof(RectTransform))
            {
                if (!(transform is RectTransform))
                {
                    transform.ReplaceWith(new RectTransform());
                }
                return transform;
            }
            // The component is built with its non-public parameterless constructor and appended as
            // it is. This stub ignores RequireComponent and DisallowMultipleComponent, whereas
            // Unity adds required components first and refuses a second copy of a component marked
            // to allow only one.
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this;
            components.Add(c);
            World.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            CollectInChildren(this, includeInactive, list);
            return list.ToArray();
        }

        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            foreach (Transform child in go.transform.children)
            {
                CollectInChildren(child.go, includeInactive, list);
            }
        }

        // ---- static finders ----
        /// <summary>Finds an active object by name, or by a path "A/B" from a root object.</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split('/');
            foreach (GameObject go in World.Objects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (parts.Length == 1)
                {
                    if (go.name == name)
                    {
                        return go;
                    }
                }
                else if (go.transform.parentRef == null && go.name == parts[0])
                {
                    Transform t = go.transform.Find(string.Join("/", parts, 1, parts.Length - 1));
                    if (t != null && t.go.activeInHierarchy)
                    {
                        return t.go;
                    }
                }
            }
            return null;
        }

    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool running;
        [NonSerialized] internal bool started;

        public GameObject gameObject => go;

        public Transform transform => go == null ? null : go.transform;

        public override string name
        {
            get { return go == null ? base.name : go.name; }
            set
            {
                if (go != null)
                {
                    go.name = value;
                }
            }
        }

        public string tag
        {
            get { return go.tag; }
            set { go.tag = value; }
        }

        public T GetComponent<T>() => go.GetComponent<T>();

        public Component GetComponent(Type type) => go.GetComponent(type);

        public T[] GetComponents<T>() => go.GetComponents<T>();

        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);

        // Hooks for engine components (Animation, Animator ...): called where a MonoBehaviour gets its
        // Awake / OnEnable / OnDisable.
        internal virtual void EngineAwake()
        {
        }

        internal virtual void EngineEnable()
        {
        }

        internal virtual void EngineDisable()
        {
        }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                World.Refresh(this);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && go != null && go.activeInHierarchy;
    }

    /// <summary>Base of the game's scripts: the engine calls their Awake/OnEnable/Start/Update/... by name.</summary>
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine up to its first yield now, then resumes it each frame after Update.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (go == null || !go.activeInHierarchy)
            {
                World.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                Coroutines.Stop(routine);
            }
        }

        public void StopAllCoroutines()
        {
            Coroutines.StopAll(this);
        }
    }
}
