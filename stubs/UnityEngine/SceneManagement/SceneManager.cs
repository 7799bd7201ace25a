// Stand-in for UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode): scenes are code builders that
// the start program registers by build index; loads and unloads happen at the start of the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    internal sealed class SceneData
    {
        static int lastHandle;
        public readonly int handle = ++lastHandle;
        public readonly int buildIndex;
        public readonly string name;
        public bool loaded;

        public SceneData(int buildIndex, string name)
        {
            this.buildIndex = buildIndex;
            this.name = name;
        }
    }

    /// <summary>
    /// This stub's Scene has only name, buildIndex, isLoaded and equality; Unity's Scene also has
    /// IsValid, path and GetRootGameObjects.
    /// </summary>
    public struct Scene
    {
        internal readonly SceneData data;

        internal Scene(SceneData data)
        {
            this.data = data;
        }

        public string name => data == null ? null : data.name;

        public int buildIndex => data == null ? -1 : data.buildIndex;

        public bool isLoaded => data != null && data.loaded;

        public static bool operator ==(Scene a, Scene b)
        {
            return a.data == b.data;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.data != b.data;
        }

        public override bool Equals(object other) => other is Scene s && s.data == data;

        public override int GetHashCode() => data == null ? 0 : data.handle;
    }

    public class SceneManager
    {
        sealed class Pending
        {
            public bool load;
            public int buildIndex;
            public LoadSceneMode mode;
            public AsyncOperation operation;
        }

        /// <summary>
        /// This registry replaces Unity's build settings: only build indexes registered by code can
        /// load, and a later Register for the same index replaces the earlier builder.
        /// </summary>
        static readonly Dictionary<int, (string name, Action build)> registered = new Dictionary<int, (string, Action)>();
        static readonly List<SceneData> loaded = new List<SceneData>();
        static readonly List<Pending> pending = new List<Pending>();
        static SceneData active;

        /// <summary>
        /// Registers the builder of a build index. Loading the scene runs it; every GameObject created while it
        /// runs belongs to the scene, and no life-cycle call runs until it returns.
        /// </summary>
        public static void Register(int buildIndex, string name, Action build)
        {
            registered[buildIndex] = (name, build);
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (SceneData s in loaded)
            {
                if (s.buildIndex == buildIndex)
                {
                    return new Scene(s);
                }
            }
            return new Scene(null);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            Queue(true, sceneBuildIndex, LoadSceneMode.Single);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            Queue(true, sceneBuildIndex, mode);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Queue(true, sceneBuildIndex, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Queue(true, sceneBuildIndex, mode);

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => Queue(false, sceneBuildIndex, LoadSceneMode.Additive);

        /// <summary>
        /// Unloading goes by build index alone, so if one index is loaded twice, the first copy in
        /// load order is removed, not necessarily the scene passed in as Unity would.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene) => Queue(false, scene.buildIndex, LoadSceneMode.Additive);

        static AsyncOperation Queue(bool load, int buildIndex, LoadSceneMode mode)
        {
            Pending p = new Pending { load = load, buildIndex = buildIndex, mode = mode, operation = new AsyncOperation() };
            pending.Add(p);
            return p.operation;
        }

        /// <summary>Runs the loads and unloads requested before this frame, in order (a load waits while its allowSceneActivation is false).</summary>
        internal static void ProcessPending()
        {
            int count = pending.Count;
            while (count-- > 0 && pending.Count > 0)
            {
                Pending p = pending[0];
                if (p.load && !p.operation.allowSceneActivation)
                {
                    p.operation.SetProgress(0.9f);
                    break;
                }
                pending.RemoveAt(0);
                if (p.load)
                {
                    Load(p);
                }
                else
                {
                    Unload(p);
                }
            }
        }

        static void Load(Pending p)
        {
            if (!registered.TryGetValue(p.buildIndex, out (string name, Action build) entry))
            {
                World.LogError("Scene with build index " + p.buildIndex + " couldn't be loaded because it has not been registered");
                p.operation.Complete();
                return;
            }
            if (p.mode == LoadSceneMode.Single)
            {
                foreach (SceneData s in loaded.ToArray())
                {
                    UnloadData(s);
                }
            }
            SceneData data = new SceneData(p.buildIndex, entry.name);
            loaded.Add(data);
            SceneData previous = World.buildingScene;
            World.buildingScene = data;
            World.suspended++;
            try
            {
                entry.build();
            }
            catch (Exception e)
            {
                World.LogException(e);
            }
            finally
            {
                World.suspended--;
                World.buildingScene = previous;
            }
            data.loaded = true;
            if (p.mode == LoadSceneMode.Single || active == null)
            {
                SetActive(data);
            }
            World.RefreshAll();
            p.operation.Complete();
        }

        static void Unload(Pending p)
        {
            foreach (SceneData s in loaded)
            {
                if (s.buildIndex == p.buildIndex)
                {
                    if (loaded.Count == 1)
                    {
                        World.LogError("Unloading the last loaded scene " + s.name + " is not supported");
                        break;
                    }
                    UnloadData(s);
                    break;
                }
            }
            p.operation.Complete();
        }

        static void UnloadData(SceneData s)
        {
            foreach (GameObject go in World.RootsOf(s))
            {
                World.DestroyNow(go);
            }
            s.loaded = false;
            loaded.Remove(s);
            if (active == s)
            {
                SetActive(loaded.Count > 0 ? loaded[0] : null);
            }
        }

        static void SetActive(SceneData s)
        {
            active = s;
        }

        /// <summary>The scene new objects go to; objects made before any scene load go to an implicit "Untitled" scene.</summary>
        internal static SceneData ActiveOrDefault()
        {
            if (active == null)
            {
                SceneData s = new SceneData(-1, "Untitled");
                s.loaded = true;
                loaded.Add(s);
                active = s;
            }
            return active;
        }

        internal static void ResetState()
        {
            loaded.Clear();
            pending.Clear();
            active = null;
        }
    }
}
