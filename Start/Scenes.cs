// The scene data that Unity's scene files would hold: the build list and the helpers the scene
// code uses. Register gives the engine stand-in a builder per build index; a builder creates the
// scene's objects as the editor saved them, and Placeholders fills what the code leaves unset.
// 0 Boot: StartScene. 1 Loading: LoadingScreenManager. 2 Main: the game (ScenesMain.cs, ScenesCatch.cs).
// 3-8: the rooms of the catch scenarios (6 is also the intro's room), empty: their art is not here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Start
{
    public static partial class Scenes
    {
        public const int BootScene = 0;
        public const int LoadingScene = 1;
        public const int MainScene = 2;
        public const int TutorialRoom = 6;

        // The root objects of the scene being built.
        static readonly List<GameObject> roots = new List<GameObject>();

        /// <summary>Registers every scene of the build with the engine stand-in.</summary>
        public static void Register()
        {
            SceneManager.Register(BootScene, "Boot", () => Build(() => Go("StartScene").AddComponent<StartScene>()));
            SceneManager.Register(LoadingScene, "Loading", () => Build(() => Go("LoadingScreenManager").AddComponent<LoadingScreenManager>()));
            SceneManager.Register(MainScene, "Main", () => Build(BuildMain));
            foreach (Scenario s in Scenarios)
            {
                string room = s.Name;
                SceneManager.Register(s.SceneIdx, room, () => Build(() => Go(room + "_art")));
            }
        }

        static void Build(Action build)
        {
            roots.Clear();
            build();
            Placeholders.Fill(roots);
            roots.Clear();
        }

        /// <summary>A new object under parent (a root of the scene when parent is null).</summary>
        static GameObject Go(string name, GameObject parent, bool active = true)
        {
            return Go(name, parent.transform, active);
        }

        static GameObject Go(string name, Component parent = null, bool active = true)
        {
            GameObject go = new GameObject(name);
            Place(go, parent, active);
            return go;
        }

        /// <summary>A new UI object (with a RectTransform).</summary>
        static GameObject Ui(string name, GameObject parent, bool active = true)
        {
            return Ui(name, parent.transform, active);
        }

        static GameObject Ui(string name, Component parent, bool active = true)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            Place(go, parent, active);
            return go;
        }

        static void Place(GameObject go, Component parent, bool active)
        {
            if (parent == null)
            {
                roots.Add(go);
            }
            else
            {
                go.transform.SetParent(parent.transform, false);
            }
            go.SetActive(active);
        }

        /// <summary>A new object named name under parent, with a T on it.</summary>
        static T Add<T>(string name, GameObject parent, bool active = true) where T : Component
        {
            return Add<T>(name, parent.transform, active);
        }

        static T Add<T>(string name, Component parent = null, bool active = true) where T : Component
        {
            return (typeof(UnityEngine.EventSystems.UIBehaviour).IsAssignableFrom(typeof(T)) ? Ui(name, parent, active) : Go(name, parent, active)).AddComponent<T>();
        }

        /// <summary>Sets a serialized field that the class keeps private, as the inspector does.</summary>
        static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }

        static string Setting(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        /// <summary>A data file shipped next to the program (from Start/).</summary>
        static TextAsset Data(string file)
        {
            return new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, file))) { name = Path.GetFileNameWithoutExtension(file) };
        }

        static Vector3 V(float x, float y, float z)
        {
            return new Vector3(x, y, z);
        }
    }
}
