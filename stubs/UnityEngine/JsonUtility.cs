// Stand-in for UnityEngine.JsonUtility: writes and reads the fields Unity serializes (public or [SerializeField]
// instance fields of [Serializable] types): primitives, strings, enums as integers, nested objects, arrays and
// List<T>; UnityEngine.Object references as {"instanceID":N}. Other field types are skipped. No pretty printing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        // Objects written out by ToJson, so their instanceID can be read back to the same live object.
        static readonly Dictionary<int, WeakReference<Object>> written = new();

        static JsonUtility() => Host.Resetting += written.Clear;

        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            using var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(w, obj, 0);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            // This stub calls Activator.CreateInstance for any T. Unity's FromJson instead throws
            // an ArgumentException when T is a MonoBehaviour or ScriptableObject, because those
            // can't be made as new instances this way.
            object obj = Activator.CreateInstance(typeof(T));
            FromJsonOverwrite(json, obj);
            return (T)obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            JsonDocument doc;
            try {
                doc = JsonDocument.Parse(json);
            } catch (JsonException e) {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
            using (doc)
                if (doc.RootElement.ValueKind == JsonValueKind.Object) ReadInto(doc.RootElement, objectToOverwrite);
        }

        static bool IsComposite(Type t) =>
            t.IsDefined(typeof(SerializableAttribute), false) && !t.IsPrimitive && !t.IsEnum && t != typeof(string)
            && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IEnumerable).IsAssignableFrom(t);

        static bool IsLeaf(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsComposite(t);

        static Type ElementOf(Type t) =>
            t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static bool Supported(Type t) => IsLeaf(t) || (ElementOf(t) is Type e && IsLeaf(e));

        static IEnumerable<FieldInfo> FieldsOf(Type t) => SerializedFields.Of(t).Where(f => Supported(f.FieldType));

        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            if (depth <= 10)
                foreach (FieldInfo f in FieldsOf(obj.GetType())) {
                    w.WritePropertyName(f.Name);
                    WriteValue(w, f.FieldType, f.GetValue(obj), depth);
                }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, Type t, object v, int depth)
        {
            if (ElementOf(t) is Type e) {
                w.WriteStartArray();
                if (v != null) foreach (object item in (IEnumerable)v) WriteValue(w, e, item, depth);
                w.WriteEndArray();
            } else if (typeof(Object).IsAssignableFrom(t)) {
                var o = v as Object;
                int id = o != null ? o.GetInstanceID() : 0;
                if (id != 0) written[id] = new WeakReference<Object>(o);
                w.WriteStartObject();
                w.WriteNumber("instanceID", id);
                w.WriteEndObject();
            } else if (t == typeof(string)) {
                w.WriteStringValue((string)v ?? "");
            } else if (t == typeof(bool)) {
                w.WriteBooleanValue((bool)v);
            } else if (t == typeof(float)) {
                w.WriteNumberValue((float)v);
            } else if (t == typeof(double)) {
                w.WriteNumberValue((double)v);
            } else if (t == typeof(ulong)) {
                w.WriteNumberValue((ulong)v);
            } else if (t.IsPrimitive || t.IsEnum) {
                w.WriteNumberValue(Convert.ToInt64(v));
            } else {
                WriteObject(w, v ?? Activator.CreateInstance(t), depth + 1);
            }
        }

        static void ReadInto(JsonElement json, object obj)
        {
            foreach (FieldInfo f in FieldsOf(obj.GetType()))
                if (json.TryGetProperty(f.Name, out JsonElement value))
                    try {
                        f.SetValue(obj, ReadValue(value, f.FieldType, f.GetValue(obj)));
                    } catch (Exception e) when (e is InvalidOperationException || e is FormatException || e is OverflowException || e is KeyNotFoundException) { }
        }

        static object ReadValue(JsonElement json, Type t, object current)
        {
            if (ElementOf(t) is Type e) {
                if (json.ValueKind != JsonValueKind.Array) throw new InvalidOperationException();
                var items = json.EnumerateArray().Select(item => ReadValue(item, e, null)).ToList();
                if (t.IsArray) {
                    Array array = Array.CreateInstance(e, items.Count);
                    for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                    return array;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in items) list.Add(item);
                return list;
            }
            if (typeof(Object).IsAssignableFrom(t)) {
                int id = json.GetProperty("instanceID").GetInt32();
                // Unity resolves the id to any loaded object with that instance ID. This stub
                // finds only objects that ToJson wrote since the last host reset, or live
                // components and game objects. Any other id, or an object of the wrong type, reads
                // back as null.
                Object found = id == 0 ? null : written.TryGetValue(id, out var r) && r.TryGetTarget(out var o) ? o
                    : Host.AllComponents<Object>().Concat(Host.LiveGameObjects()).FirstOrDefault(x => x.GetInstanceID() == id);
                return found != null && t.IsInstanceOfType(found) ? found : null;
            }
            if (t == typeof(string)) return json.ValueKind == JsonValueKind.Null ? null : json.GetString();
            if (t == typeof(bool)) return json.GetBoolean();
            if (t == typeof(float)) return json.GetSingle();
            if (t == typeof(double)) return json.GetDouble();
            if (t == typeof(ulong)) return json.GetUInt64();
            if (t.IsEnum) return Enum.ToObject(t, json.GetInt64());
            if (t.IsPrimitive) return Convert.ChangeType(json.GetInt64(), t);
            if (json.ValueKind != JsonValueKind.Object) throw new InvalidOperationException();
            object target = current ?? Activator.CreateInstance(t);
            ReadInto(json, target);
            return target;
        }
    }

    // Which fields Unity serializes: public or [SerializeField], instance, not readonly/const, not [NonSerialized];
    // base class fields first.
    internal static class SerializedFields
    {
        public static IEnumerable<FieldInfo> Of(Type t)
        {
            var chain = new List<Type>();
            for (Type b = t; b != null && b != typeof(object); b = b.BaseType) chain.Insert(0, b);
            return chain.SelectMany(b => b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(Cloner.IsSerialized)
                .OrderBy(f => f.MetadataToken));
        }
    }
}
