// The display of the start program: what the phone's screen shows, as text (the `screen` command).
// It lists the presented views, the shown popups and panels, the texts by object path (of objects whose
// views, popups and panels are all shown) and, while the catch camera draws, the screen point of each
// visible catchable character, so that `tap x y` can catch it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static class TextScreen
    {
        public const int Width = Camera.ScreenWidth;
        public const int Height = Camera.ScreenHeight;

        /// <summary>
        /// Active GameObjects of the loaded scenes in hierarchy order (roots in creation order, then
        /// depth first); a deactivated object hides its whole subtree.
        /// </summary>
        public static List<GameObject> ActiveObjects()
        {
            List<GameObject> result = new List<GameObject>();
            foreach (Transform transform in UnityEngine.Object.FindObjectsOfType<Transform>())
            {
                if (transform.parent == null)
                {
                    AddActive(transform, result);
                }
            }
            return result;
        }

        static void AddActive(Transform transform, List<GameObject> result)
        {
            if (!transform.gameObject.activeSelf)
            {
                return;
            }
            result.Add(transform.gameObject);
            for (int i = 0; i < transform.childCount; i++)
            {
                AddActive(transform.GetChild(i), result);
            }
        }

        /// <summary>
        /// Object names from the root, joined with '/'.
        /// </summary>
        public static string PathOf(GameObject gameObject)
        {
            string path = gameObject.name;
            for (Transform t = gameObject.transform.parent; t != null; t = t.parent)
            {
                path = t.gameObject.name + "/" + path;
            }
            return path;
        }

        /// <summary>
        /// The first active object named so, or whose path ends with "A/B" when a path is given.
        /// </summary>
        public static GameObject Find(string nameOrPath)
        {
            foreach (GameObject gameObject in ActiveObjects())
            {
                if (Matches(gameObject, nameOrPath))
                {
                    return gameObject;
                }
            }
            return null;
        }

        public static bool Matches(GameObject gameObject, string nameOrPath)
        {
            string[] parts = nameOrPath.Split('/');
            Transform t = gameObject.transform;
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (t == null || t.gameObject.name != parts[i])
                {
                    return false;
                }
                t = t.parent;
            }
            return true;
        }

        public static string Render()
        {
            StringBuilder views = new StringBuilder();
            StringBuilder texts = new StringBuilder();
            StringBuilder characters = new StringBuilder();
            Camera camera = CatchCamera();
            HashSet<Animator> batteries = Batteries();

            foreach (GameObject gameObject in ActiveObjects())
            {
                if (!Shown(gameObject))
                {
                    continue;
                }
                IView view = gameObject.GetComponent<IView>();
                if (view != null && view.IsPresented)
                {
                    views.AppendLine("view " + view.ViewID);
                }
                NoInternetView popup = gameObject.GetComponent<NoInternetView>();
                if (popup != null && popup.IsShow)
                {
                    views.AppendLine("popup " + gameObject.name);
                }
                P7.CanvasFlow.CanvasController canvas = gameObject.GetComponent<P7.CanvasFlow.CanvasController>();
                if (canvas != null && canvas.IsPresented)
                {
                    views.AppendLine("panel " + gameObject.name);
                }
                TutorialCanvas tutorial = gameObject.GetComponent<TutorialCanvas>();
                if (tutorial != null && (tutorial.isShowed || (tutorial.animator != null && tutorial.animator.GetBool("show"))))
                {
                    views.AppendLine("tutorial " + gameObject.name);
                }

                // Other panels and messages open and close by their animator's bool "show".
                Animator animator = gameObject.GetComponent<Animator>();
                if (animator != null && popup == null && tutorial == null && animator.GetBool("show"))
                {
                    views.AppendLine("panel " + gameObject.name);
                }
                if (animator != null && batteries.Contains(animator))
                {
                    views.AppendLine("battery " + PathOf(gameObject) + ": " + StateOf(animator));
                }
                StarsPanel stars = gameObject.GetComponent<StarsPanel>();
                if (stars != null && stars.mask != null)
                {
                    views.AppendLine("stars " + PathOf(gameObject) + ": " + stars.mask.fillAmount.ToString("0.00", CultureInfo.InvariantCulture) + " filled");
                }
                PhotonIndicatorManager lamp = gameObject.GetComponent<PhotonIndicatorManager>();
                if (lamp != null && lamp.targets.Length > 0)
                {
                    views.AppendLine("photon " + (lamp.targets[0].color == lamp.connected ? "connected" : "disconnected"));
                }

                string text = TextOf(gameObject);
                if (!string.IsNullOrEmpty(text))
                {
                    texts.AppendLine(PathOf(gameObject) + ": " + text.Replace("\r", "").Replace("\n", " | "));
                }

                CatchItem item = gameObject.GetComponent<CatchItem>();
                if (item != null && camera != null && Visible(item, camera, out int x, out int y))
                {
                    characters.AppendLine("character " + gameObject.name + " at " + x + " " + y);
                }
            }

            EasyMobile.NativeUI.AlertPopup alert = EasyMobile.NativeUI.LastAlert;
            if (alert != null && alert.IsShowing)
            {
                views.AppendLine("alert " + alert.Title + ": " + alert.Message + " [" + string.Join(" | ", alert.Buttons) + "]");
            }

            return "--- screen at " + Time.time.ToString("0.0", CultureInfo.InvariantCulture) + " s\n"
                + views + texts + characters + "---";
        }

        /// <summary>
        /// Whether the object and every view, popup and panel above it are shown (a view presented, a
        /// popup's IsShow on, a panel's animator bool "show" on where its controller uses one).
        /// </summary>
        static bool Shown(GameObject gameObject)
        {
            for (Transform t = gameObject.transform; t != null; t = t.parent)
            {
                IView view = t.GetComponent<IView>();
                NoInternetView popup = t.GetComponent<NoInternetView>();
                Animator animator = t.GetComponent<Animator>();
                AnimatorController c = animator == null ? null : animator.runtimeAnimatorController as AnimatorController;
                if ((view != null && !view.IsPresented) || (popup != null && !popup.IsShow) || (c != null && !animator.GetBool("show")
                    && c.states.Exists(s => s.transitions.Exists(k => k.conditions.Exists(d => d.parameter == "show")))))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The helper-charge indicators (their animator state is the charge, "0".."5").
        /// </summary>
        static HashSet<Animator> Batteries()
        {
            HashSet<Animator> result = new HashSet<Animator>();
            InfoBar bar = UnityEngine.Object.FindObjectOfType<InfoBar>();
            if (bar != null)
            {
                result.Add(bar.p1);
                result.Add(bar.p2);
            }
            CatchManager manager = UnityEngine.Object.FindObjectOfType<CatchManager>();
            if (manager != null)
            {
                result.Add(manager.uiBattery_zoom);
                result.Add(manager.uiBattery_indicators);
            }
            result.Remove(null);
            return result;
        }

        /// <summary>
        /// The name of the animator's current state (or "?" when the controller is not known).
        /// </summary>
        public static string StateOf(Animator animator)
        {
            AnimatorController controller = animator.runtimeAnimatorController as AnimatorController;
            if (controller != null)
            {
                AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
                foreach (AnimatorState state in controller.states)
                {
                    if (info.IsName(state.name))
                    {
                        return state.name;
                    }
                }
            }
            return "?";
        }

        static string TextOf(GameObject gameObject)
        {
            Text text = gameObject.GetComponent<Text>();
            if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
            {
                return text.text;
            }
            TMP_Text tmp = gameObject.GetComponent<TMP_Text>();
            if (tmp != null && tmp.enabled && !string.IsNullOrEmpty(tmp.text))
            {
                return tmp.text;
            }
            InputField input = gameObject.GetComponent<InputField>();
            if (input != null && input.enabled)
            {
                return "[" + input.text + "]";
            }
            RawImage image = gameObject.GetComponent<RawImage>();
            if (image != null && image.enabled && image.texture != null)
            {
                return "image " + image.texture.name;
            }
            return null;
        }

        /// <summary>
        /// The camera the taps are cast through: the catch camera when there is one, else the main camera.
        /// </summary>
        public static Camera CatchCamera()
        {
            CatchManager manager = UnityEngine.Object.FindObjectOfType<CatchManager>();
            if (manager != null && manager.m_Camera != null && manager.m_Camera.gameObject.activeInHierarchy)
            {
                return manager.m_Camera;
            }
            return Camera.main;
        }

        /// <summary>
        /// A character can be caught when its collider is on, the camera draws (its cullingMask is 0 behind
        /// the menus) and it lies in front of the camera, inside the screen.
        /// </summary>
        public static bool Visible(CatchItem item, Camera camera, out int x, out int y)
        {
            x = 0;
            y = 0;
            BoxCollider collider = item.GetComponent<BoxCollider>();
            if (collider == null || !collider.enabled || camera.cullingMask == 0)
            {
                return false;
            }
            Vector3 point = camera.WorldToScreenPoint(collider.bounds.center);
            x = (int)Math.Round(point.x);
            y = (int)Math.Round(point.y);
            return point.z > 0 && x >= 0 && x < Width && y >= 0 && y < Height;
        }
    }
}
