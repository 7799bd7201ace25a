// Stand-in for UnityEngine's JsonUtility: JSON to and from objects by Unity's serialization rules. Serialized are
// public fields and [SerializeField] non-public fields (not static, const, readonly or [NonSerialized]) whose type is
// a primitive, string, enum (as its number), a [Serializable] class or struct, or a one-dimensional array / List<T>
// of those. Properties are ignored, unknown keys are skipped, missing keys keep the value the object already has,
// null strings are written as "", null arrays/lists as [] and null nested objects as objects with default fields.
// Engine object references (UnityEngine.Object fields) are left out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

#pragma warning disable SYSLIB0050

namespace UnityEngine
{
    public static class JsonUtility
    {
        private const int MaxDepth = 10;
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        public static T FromJson<T>(string json)
        {
            object result = FromJson(json, typeof(T));
            return result == null ? default(T) : (T)result;
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
                return null;
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            CheckTopLevel(type);
            object target = type.IsValueType ? Activator.CreateInstance(type) : CreateInstance(type);
            return Overwrite(json, target);
        }

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
                return "";
            // Unity's ToJson accepts MonoBehaviour and ScriptableObject instances and writes their
            // serialized fields. Here any UnityEngine.Object type throws ArgumentException, as do
            // arrays, lists, strings, enums and primitives.
            CheckTopLevel(obj.GetType());
            StringBuilder sb = new StringBuilder();
            WriteObject(sb, obj, obj.GetType(), prettyPrint, 0);
            return sb.ToString();
        }

        private static void CheckTopLevel(Type type)
        {
            if (type.IsPrimitive || type == typeof(string) || type.IsEnum || type.IsArray || IsList(type) || typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("JSON must represent an object type.");
        }

        /// <summary>
        /// Unity exposes this overwrite step publicly as FromJsonOverwrite, which also accepts
        /// MonoBehaviour and ScriptableObject targets. Here it is private, and only FromJson
        /// reaches it, always with a freshly created object.
        /// </summary>
        private static object Overwrite(string json, object target)
        {
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                    throw new ArgumentException("JSON must represent an object type.");
                return ReadFields(doc.RootElement, target, 0);
            }
        }

        // ---- which fields count ----

        private static FieldInfo[] SerializedFields(Type type)
        {
            lock (fieldCache)
            {
                FieldInfo[] cached;
                if (fieldCache.TryGetValue(type, out cached))
                    return cached;
                List<Type> chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                    chain.Insert(0, t);
                List<FieldInfo> fields = new List<FieldInfo>();
                foreach (Type t in chain)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false))
                            continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
                            continue;
                        if (!IsSerializableType(f.FieldType, true))
                            continue;
                        fields.Add(f);
                    }
                }
                cached = fields.ToArray();
                fieldCache[type] = cached;
                return cached;
            }
        }

        private static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        private static bool IsSerializableType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum)
                return t != typeof(IntPtr) && t != typeof(UIntPtr);
            // Fields that hold engine objects are dropped here. Unity's JsonUtility keeps them and
            // writes each reference as an object holding an instanceID number.
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t))
                return false;
            if (t.IsArray)
                return allowCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
            if (IsList(t))
                return allowCollection && IsSerializableType(t.GetGenericArguments()[0], false);
            if (t.IsAbstract || t.IsInterface || t.IsPointer || t.ContainsGenericParameters || IsSystemType(t))
                return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        private static bool IsSystemType(Type t)
        {
            return t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System.", StringComparison.Ordinal));
        }

        private static object CreateInstance(Type type)
        {
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null)
                return ctor.Invoke(null);
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }

        // ---- reading ----

        private static object ReadFields(JsonElement obj, object target, int depth)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                JsonElement value;
                if (!obj.TryGetProperty(f.Name, out value))
                    continue;
                object current = f.GetValue(target);
                f.SetValue(target, ReadValue(value, f.FieldType, current, depth + 1));
            }
            return target;
        }

        private static object ReadValue(JsonElement e, Type type, object current, int depth)
        {
            if (type == typeof(string))
            {
                switch (e.ValueKind)
                {
                    case JsonValueKind.String: return e.GetString();
                    case JsonValueKind.Number: return e.GetRawText();
                    case JsonValueKind.True: return "true";
                    case JsonValueKind.False: return "false";
                    case JsonValueKind.Null: return null;
                    default: return current;
                }
            }
            if (type.IsEnum)
            {
                object n = ReadPrimitive(e, Enum.GetUnderlyingType(type));
                if (n != null)
                    return Enum.ToObject(type, n);
                if (e.ValueKind == JsonValueKind.String && Enum.TryParse(type, e.GetString(), true, out object named))
                    return named;
                return current;
            }
            if (type.IsPrimitive)
                return ReadPrimitive(e, type) ?? current;
            if (e.ValueKind == JsonValueKind.Null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsArray || IsList(type))
            {
                if (e.ValueKind != JsonValueKind.Array)
                    return current;
                Type elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                foreach (JsonElement item in e.EnumerateArray())
                    items.Add(ReadValue(item, elementType, DefaultOf(elementType), depth + 1));
                if (!type.IsArray)
                    return items;
                Array array = Array.CreateInstance(elementType, items.Count);
                items.CopyTo(array, 0);
                return array;
            }
            if (e.ValueKind != JsonValueKind.Object || depth > MaxDepth)
                return current;
            object target = current ?? CreateInstance(type);
            return ReadFields(e, target, depth);
        }

        private static object DefaultOf(Type t)
        {
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }

        private static object ReadPrimitive(JsonElement e, Type type)
        {
            string raw;
            switch (e.ValueKind)
            {
                case JsonValueKind.Number: raw = e.GetRawText(); break;
                case JsonValueKind.String: raw = e.GetString(); break;
                case JsonValueKind.True: raw = "1"; break;
                case JsonValueKind.False: raw = "0"; break;
                default: return null;
            }
            if (type == typeof(bool))
            {
                if (e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False)
                    return e.ValueKind == JsonValueKind.True;
                if (bool.TryParse(raw, out bool b))
                    return b;
                return double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out double nb) ? nb != 0 : (object)null;
            }
            if (type == typeof(char))
                return raw.Length > 0 ? raw[0] : '\0';
            if (type == typeof(float) || type == typeof(double))
            {
                if (!double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                    return null;
                return type == typeof(float) ? (object)(float)d : d;
            }
            // Integers: exact when the text is an integer, truncated when it has a fraction.
            if (long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l))
                return ConvertInteger(l, type);
            if (type == typeof(ulong) && ulong.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out ulong ul))
                return ul;
            if (double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out double fd))
                return ConvertInteger((long)Math.Truncate(fd), type);
            return null;
        }

        private static object ConvertInteger(long value, Type type)
        {
            unchecked
            {
                if (type == typeof(int)) return (int)value;
                if (type == typeof(long)) return value;
                if (type == typeof(short)) return (short)value;
                if (type == typeof(byte)) return (byte)value;
                if (type == typeof(sbyte)) return (sbyte)value;
                if (type == typeof(ushort)) return (ushort)value;
                if (type == typeof(uint)) return (uint)value;
                if (type == typeof(ulong)) return (ulong)value;
            }
            return null;
        }

        // ---- writing ----

        private static void WriteObject(StringBuilder sb, object obj, Type type, bool pretty, int depth)
        {
            if (obj == null && depth <= MaxDepth)
                obj = CreateInstance(type);
            FieldInfo[] fields = depth <= MaxDepth ? SerializedFields(type) : new FieldInfo[0];
            sb.Append('{');
            for (int i = 0; i < fields.Length; i++)
            {
                if (i > 0)
                    sb.Append(',');
                NewLine(sb, pretty, depth + 1);
                WriteString(sb, fields[i].Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, fields[i].GetValue(obj), fields[i].FieldType, pretty, depth + 1);
            }
            if (fields.Length > 0)
                NewLine(sb, pretty, depth);
            sb.Append('}');
        }

        private static void WriteValue(StringBuilder sb, object value, Type type, bool pretty, int depth)
        {
            if (type == typeof(string))
                WriteString(sb, (string)value ?? "");
            else if (type.IsEnum)
                sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            else if (type == typeof(bool))
                sb.Append((bool)value ? "true" : "false");
            else if (type == typeof(float))
                sb.Append(FormatReal((float)value, ((float)value).ToString("R", CultureInfo.InvariantCulture)));
            else if (type == typeof(double))
                sb.Append(FormatReal((double)value, ((double)value).ToString("R", CultureInfo.InvariantCulture)));
            else if (type == typeof(char))
                sb.Append(((int)(char)value).ToString(CultureInfo.InvariantCulture));
            else if (type.IsPrimitive)
                sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            else if (type.IsArray || IsList(type))
            {
                Type elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                IList items = (IList)value;
                sb.Append('[');
                int count = items == null ? 0 : items.Count;
                for (int i = 0; i < count; i++)
                {
                    if (i > 0)
                        sb.Append(',');
                    NewLine(sb, pretty, depth + 1);
                    WriteValue(sb, items[i], elementType, pretty, depth + 1);
                }
                if (count > 0)
                    NewLine(sb, pretty, depth);
                sb.Append(']');
            }
            else
                WriteObject(sb, value, type, pretty, depth);
        }

        private static string FormatReal(double value, string text)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
                return "0.0";
            if (text.IndexOf('.') < 0 && text.IndexOf('E') < 0)
                text += ".0";
            return text;
        }

        private static void NewLine(StringBuilder sb, bool pretty, int depth)
        {
            if (!pretty)
                return;
            sb.Append('\n');
            sb.Append(' ', depth * 4);
        }

        private static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20)
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
