// The touch screen of the start program: typed commands, one per line, run on the main thread between
// frames (click, tap, drag, key, type, answer (the shown native alert's button by index),
// wait, screen, quit; '#' comments and blank lines are skipped).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// Each command drives the engine itself by calling EngineLoop.Frame or EngineLoop.Run, so a
    /// command's effects have already run through those frames when its answer string comes back.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// The number of Moved frames in a drag; "drag 60 0" moves the finger 10 units on each of
        /// the 6 frames.
        /// </summary>
        const int DragFrames = 6;

        /// <summary>
        /// Runs one command line and returns its answer (null when there is nothing to print).
        /// </summary>
        public static string Execute(string line)
        {
            // A null line is treated like a blank one and gives null.
            line = line == null ? string.Empty : line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return null;
            }
            // The verb ends at the first space or tab, and the rest is trimmed; "tap   10 20"
            // gives verb "tap" and rest "10 20".
            int space = line.IndexOfAny(new[] { ' ', '\t' });
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
            try
            {
                // Only the verb is matched without regard to case; the rest keeps its case for
                // names and values.
                switch (verb.ToLowerInvariant())
                {
                    case "click":
                        return Click(rest);
                    case "tap":
                        return Tap(rest);
                    case "drag":
                        return Drag(rest);
                    case "key":
                        // The key name is matched without regard to case; an unknown name throws
                        // ArgumentException, which the catch below turns into an error line.
                        KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), rest, true);
                        Input.PressKey(key);
                        EngineLoop.Frame();
                        EngineLoop.Frame();
                        return "ok key " + key;
                    case "type":
                        return TypeText(rest);
                    case "answer":
                        EasyMobile.NativeUI.AlertPopup alert = EasyMobile.NativeUI.LastAlert;
                        if (alert == null || !alert.IsShowing)
                        {
                            return "error: answer: no alert is shown";
                        }
                        // The button index must be an integer in invariant format; anything else
                        // throws FormatException and is reported as an error line.
                        alert.Answer(int.Parse(rest, CultureInfo.InvariantCulture));
                        return "ok answer " + rest;
                    case "wait":
                        // The seconds are a float such as "wait 1.5"; an empty rest throws and
                        // becomes an error line.
                        EngineLoop.Run(ParseFloat(rest));
                        return null;
                    case "screen":
                        return TextScreen.Render();
                    case "quit":
                        Application.Quit();
                        return null;
                    default:
                        return "error: unknown command: " + line;
                }
            }
            catch (Exception e)
            {
                // Members called through reflection wrap their own exceptions in
                // TargetInvocationException, so it is unwrapped and the answer names the real
                // exception, e.g. "error: click A.B: NullReferenceException: ...".
                if (e is TargetInvocationException && e.InnerException != null)
                {
                    e = e.InnerException;
                }
                return "error: " + line + ": " + e.GetType().Name + ": " + e.Message;
            }
        }

        static float ParseFloat(string text)
        {
            // The invariant culture makes "0.5" parse the same under any system locale;
            // NumberStyles.Float also allows a sign, surrounding white space and an exponent.
            return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        static Vector2 ParsePoint(string text)
        {
            // Empty entries are dropped, so several spaces or tabs between the numbers are fine,
            // but exactly two numbers are required.
            string[] parts = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
            {
                throw new FormatException("two numbers expected");
            }
            return new Vector2(ParseFloat(parts[0]), ParseFloat(parts[1]));
        }

        /// <summary>
        /// One finger down at the point for a frame, then up.
        /// </summary>
        static string Tap(string rest)
        {
            Vector2 point = ParsePoint(rest);
            // A tap has no Moved phase: one frame with Began, then one with Ended at the same
            // point, both with a zero delta.
            Input.AddTouch(point, Vector2.zero, TouchPhase.Began);
            EngineLoop.Frame();
            Input.AddTouch(point, Vector2.zero, TouchPhase.Ended);
            EngineLoop.Frame();
            return "ok tap " + rest;
        }

        /// <summary>
        /// One finger from the middle of the screen moved by (dx, dy) over a few frames.
        /// </summary>
        static string Drag(string rest)
        {
            Vector2 delta = ParsePoint(rest);
            Vector2 point = new Vector2(TextScreen.Width / 2, TextScreen.Height / 2);
            // "drag 0 -120" gives a step of (0, -20): six Moved touches, each reporting that step
            // as its delta, end 120 units below the middle, where the finger is lifted.
            Vector2 step = new Vector2(delta.x / DragFrames, delta.y / DragFrames);
            Input.AddTouch(point, Vector2.zero, TouchPhase.Began);
            EngineLoop.Frame();
            for (int i = 0; i < DragFrames; i++)
            {
                point = new Vector2(point.x + step.x, point.y + step.y);
                Input.AddTouch(point, step, TouchPhase.Moved);
                EngineLoop.Frame();
            }
            Input.AddTouch(point, Vector2.zero, TouchPhase.Ended);
            EngineLoop.Frame();
            return "ok drag " + rest;
        }

        /// <summary>
        /// Sets the text of the first active input field (UI InputField, or a TMP_InputField if there is one).
        /// </summary>
        static string TypeText(string text)
        {
            // The first input field in ActiveObjects order wins; types are matched by their simple
            // name, so both kinds are found by the same test, and null components are skipped. The
            // whole rest, spaces included, becomes the text, and an empty rest sets it to empty.
            foreach (GameObject gameObject in TextScreen.ActiveObjects())
            {
                foreach (Component component in gameObject.GetComponents<Component>())
                {
                    string typeName = component == null ? null : component.GetType().Name;
                    if (typeName == "InputField" || typeName == "TMP_InputField")
                    {
                        component.GetType().GetProperty("text").SetValue(component, text);
                        return "ok type " + TextScreen.PathOf(gameObject);
                    }
                }
            }
            return "error: type: no active input field";
        }

        /// <summary>
        /// `click Object.Member [arg]`: Object is a name or a path A/B (names may hold spaces and dots;
        /// the first split whose object exists wins).
        /// </summary>
        static string Click(string rest)
        {
            // Each dot after the first character is tried from the left as the split. In "A.Set
            // 1.5", the name is "A", the member "Set" and the argument "1.5". A later split is
            // tried only when no active object matches the earlier name.
            for (int dot = rest.IndexOf('.'); dot > 0; dot = rest.IndexOf('.', dot + 1))
            {
                string name = rest.Substring(0, dot);
                string memberAndArg = rest.Substring(dot + 1);
                int space = memberAndArg.IndexOfAny(new[] { ' ', '\t' });
                string member = space < 0 ? memberAndArg : memberAndArg.Substring(0, space);
                string arg = space < 0 ? null : memberAndArg.Substring(space + 1).Trim();
                bool found = false;
                foreach (GameObject target in TextScreen.ActiveObjects())
                {
                    if (TextScreen.Matches(target, name))
                    {
                        found = true;
                        // Every matching object is tried in turn, and the first that has the
                        // member answers.
                        string answer = Call(target, member, arg);
                        if (answer != null)
                        {
                            return answer;
                        }
                    }
                }
                // An object of that name exists but none has the member, so longer names are not
                // tried.
                if (found)
                {
                    return "error: click " + rest + ": no such public method, property or field";
                }
            }
            return "error: click " + rest + ": no active object of that name";
        }

        /// <summary>
        /// Calls the member on the first component that has it; null when none has.
        /// </summary>
        static string Call(GameObject target, string member, string arg)
        {
            // The label echoed in every answer, built from the object's path rather than the typed
            // name.
            string what = "click " + TextScreen.PathOf(target) + "." + member + (arg == null ? "" : " " + arg);
            // The project's own components before the engine's (a view's Play before Animation.Play).
            Component[] components = target.GetComponents<Component>().OrderBy(c => c == null || c.GetType().Assembly != typeof(IView).Assembly).ToArray();

            // A method first, preferring the overload that matches the presence of the argument.
            foreach (int wanted in arg == null ? new[] { 0, 1 } : new[] { 1 })
            {
                foreach (Component component in components)
                {
                    if (component == null)
                    {
                        continue;
                    }
                    foreach (MethodInfo method in component.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                    {
                        ParameterInfo[] parameters = method.GetParameters();
                        // Among overloads with the same name and count, the first one GetMethods
                        // returns is taken, whatever its parameter type; a failed conversion
                        // throws.
                        if (method.Name != member || parameters.Length != wanted)
                        {
                            continue;
                        }
                        object[] values = wanted == 0 ? new object[0] : new[] { Convert(arg, parameters[0].ParameterType) };
                        object result = method.Invoke(component, values);
                        // A null result prints nothing after "= ".
                        return "ok " + what + (method.ReturnType == typeof(void) ? "" : " = " + result);
                    }
                }
            }

            // Then a settable property or field (without an argument its value is printed).
            foreach (Component component in components)
            {
                if (component == null)
                {
                    continue;
                }
                PropertyInfo property = component.GetType().GetProperty(member, BindingFlags.Public | BindingFlags.Instance);
                // Indexers are skipped. A property that cannot be read (without an argument) or
                // written (with one) falls through to the field of the same name on the same
                // component.
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    if (arg == null && property.CanRead)
                    {
                        return "ok " + what + " = " + property.GetValue(component);
                    }
                    if (arg != null && property.CanWrite)
                    {
                        property.SetValue(component, Convert(arg, property.PropertyType));
                        return "ok " + what;
                    }
                }
                FieldInfo field = component.GetType().GetField(member, BindingFlags.Public | BindingFlags.Instance);
                if (field != null)
                {
                    if (arg == null)
                    {
                        return "ok " + what + " = " + field.GetValue(component);
                    }
                    field.SetValue(component, Convert(arg, field.FieldType));
                    return "ok " + what;
                }
            }
            // Null tells Click to try the next object with that name.
            return null;
        }

        /// <summary>
        /// Converts the typed argument as a button's onClick argument would be given: string, numbers,
        /// bool, enum, or an object (GameObject or one of its components) by name.
        /// </summary>
        static object Convert(string arg, System.Type type)
        {
            // A string parameter takes the argument verbatim, spaces included, and a missing
            // argument becomes empty.
            if (type == typeof(string))
            {
                return arg ?? string.Empty;
            }
            // A missing or empty argument gives the type's default: 0, false, a zeroed struct, or
            // null for a reference type.
            if (arg == null || arg.Length == 0)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(bool))
            {
                // "1" and "0" stand for true and false; any other text goes to bool.Parse, which
                // accepts "true" or "false" in any case and throws otherwise.
                return arg == "1" || bool.Parse(arg == "0" ? "false" : arg);
            }
            if (type.IsEnum)
            {
                // Enum names are matched without regard to case.
                return Enum.Parse(type, arg, true);
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                // The object is looked up by name; for a component type, the first component on it
                // of that type is given.
                GameObject gameObject = TextScreen.Find(arg);
                if (gameObject == null)
                {
                    throw new ArgumentException("no active object named " + arg);
                }
                if (type == typeof(GameObject))
                {
                    return gameObject;
                }
                foreach (Component component in gameObject.GetComponents<Component>())
                {
                    if (type.IsInstanceOfType(component))
                    {
                        return component;
                    }
                }
                throw new ArgumentException(arg + " has no " + type.Name);
            }
            // All other types, such as int or float, go through ChangeType in invariant format, so
            // "2.5" becomes 2.5f; a type it cannot convert to throws, and that is reported as an
            // error line.
            return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
        }
    }
}
