// The scene data that Unity's scene files would hold: the values the editor gives on its own.
// Unity's serializer never leaves a serialized string, array, List or [Serializable] class null, and
// the project's scenes point every reference somewhere. After a scene is built, this pass does the
// same for the fields the scene code left unset: a reference of a project type goes to the scene's
// one object of that type (a new child object with it when the scene holds none or several), an
// engine component (Animator, Text, Image, AudioSource...) or a GameObject gets a new child object
// named after the field (GameObjects inactive), and art (Sprite, Texture2D, Material...) a blank asset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static class Placeholders
    {
        // References that the scenes leave empty: they are set at run time, or meant to be missing.
        static readonly HashSet<string> LeftUnset = new HashSet<string>
        {
            "GlobalContainer.shopViewController", "CatchManager.rayItem", "MagneticCrosshair.targetItem",
            "PhotonManager.jerryApply", "BotBehaviour.botAvatar", "NoInternetView.tutorial", "NoInternetView.version",
            "UIRatingItem.tutorialSlide",
        };

        static readonly Assembly Game = typeof(ViewsManager).Assembly;

        static Dictionary<Type, List<Component>> sceneObjects;
        static Queue<Component> queue;

        /// <summary>Fills the unset serialized fields of the project's components under these roots.</summary>
        public static void Fill(IEnumerable<GameObject> roots)
        {
            sceneObjects = new Dictionary<Type, List<Component>>();
            queue = new Queue<Component>();
            foreach (GameObject root in roots)
            {
                foreach (Component c in root.GetComponentsInChildren<Component>(true))
                {
                    if (!sceneObjects.TryGetValue(c.GetType(), out List<Component> list))
                    {
                        sceneObjects[c.GetType()] = list = new List<Component>();
                    }
                    list.Add(c);
                    if (c.GetType().Assembly == Game)
                    {
                        queue.Enqueue(c);
                    }
                }
            }
            while (queue.Count > 0)
            {
                Component c = queue.Dequeue();
                FillFields(c, c.GetType(), c, 0);
            }
        }

        static void FillFields(object target, Type type, Component owner, int depth)
        {
            for (Type t = type; t != null && t.Assembly == Game; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))
                        || LeftUnset.Contains(t.Name + "." + f.Name))
                    {
                        continue;
                    }
                    object value = f.GetValue(target);
                    object filled = Value(f.FieldType, value, f.Name, owner, depth);
                    if (!ReferenceEquals(filled, value))
                    {
                        f.SetValue(target, filled);
                    }
                }
            }
        }

        static object Value(Type type, object value, string name, Component owner, int depth)
        {
            if (type == typeof(string))
            {
                return value ?? "";
            }
            if (typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                // Inside [Serializable] classes the editor leaves references empty ("None").
                return value as UnityEngine.Object != null || depth > 0 ? value : Placeholder(type, name, owner);
            }
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                if (value == null)
                {
                    return Serializable(element) ? Array.CreateInstance(element, 0) : null;
                }
                if (Plain(element))
                {
                    Array array = (Array)value;
                    for (int i = 0; i < array.Length; i++)
                    {
                        array.SetValue(Value(element, array.GetValue(i), name, owner, depth + 1), i);
                    }
                }
                return value;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return value == null && Serializable(type.GetGenericArguments()[0]) ? Activator.CreateInstance(type) : value;
            }
            if (Plain(type) && depth < 7)
            {
                if (value == null)
                {
                    if (type.GetConstructor(Type.EmptyTypes) == null)
                    {
                        return null;
                    }
                    value = Activator.CreateInstance(type);
                }
                FillFields(value, type, owner, depth + 1);
            }
            return value;
        }

        // A [Serializable] class or struct of its own (not a Unity object, not a generic type).
        static bool Plain(Type t)
        {
            return !t.IsPrimitive && !t.IsEnum && !t.IsAbstract && !t.IsGenericType && t != typeof(string) && t != typeof(decimal)
                && !typeof(UnityEngine.Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                && ((t.Attributes & TypeAttributes.Serializable) != 0 || t.Namespace == "UnityEngine.Events");
        }

        static bool Serializable(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(UnityEngine.Object).IsAssignableFrom(t) || Plain(t)
                || (t.IsValueType && t.Namespace == "UnityEngine");
        }

        static UnityEngine.Object Placeholder(Type type, string name, Component owner)
        {
            if (type == typeof(GameObject))
            {
                GameObject go = Child(name, owner, false);
                go.SetActive(false);
                return go;
            }
            if (type == typeof(Transform) || type == typeof(RectTransform))
            {
                return Child(name, owner, type == typeof(RectTransform)).transform;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                Component found = SceneObject(type, owner);
                if (found != null)
                {
                    return found;
                }
                if ((name == "animator" || name == "m_Animation") && owner.GetComponent(type) != null)
                {
                    return owner.GetComponent(type);
                }
                GameObject go = Child(name, owner, typeof(Graphic).IsAssignableFrom(type));
                Component c = go.AddComponent(Concrete(type));
                if (c is NickNameField)
                {
                    go.AddComponent<Text>();
                }
                if (c.GetType().Assembly == Game)
                {
                    queue.Enqueue(c);
                }
                return c;
            }
            if (type == typeof(Texture) || type == typeof(Texture2D))
            {
                return new Texture2D(2, 2) { name = name };
            }
            if (type == typeof(Sprite))
            {
                Sprite sprite = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
                sprite.name = name;
                return sprite;
            }
            UnityEngine.Object asset = (UnityEngine.Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }

        // The scene's one object of a project type (one of the scripts in src).
        static Component SceneObject(Type type, Component owner)
        {
            if (type.Assembly != Game)
            {
                return null;
            }
            Component found = null;
            foreach (KeyValuePair<Type, List<Component>> entry in sceneObjects)
            {
                if (type.IsAssignableFrom(entry.Key))
                {
                    if (found != null || entry.Value.Count > 1)
                    {
                        return null;
                    }
                    found = entry.Value[0];
                }
            }
            return found;
        }

        static Type Concrete(Type type)
        {
            if (type == typeof(Graphic) || type == typeof(MaskableGraphic))
            {
                return typeof(Image);
            }
            if (type == typeof(TMP_Text))
            {
                return typeof(TextMeshProUGUI);
            }
            if (type == typeof(Behaviour))
            {
                return typeof(MonoBehaviour);
            }
            return type;
        }

        static GameObject Child(string name, Component owner, bool rect)
        {
            GameObject go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.transform.SetParent(owner.transform, false);
            return go;
        }
    }
}
