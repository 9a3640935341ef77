// Stand-in for Unity's JsonUtility: reads and writes the public and [SerializeField] fields of an
// object, whose field types are primitives, strings, enums, arrays, lists, Unity's value types and
// [Serializable] classes and structs. Fields missing from the JSON keep their values; invalid JSON
// throws ArgumentException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            // The instance is created with Activator even for types derived from
            // UnityEngine.Object, such as a MonoBehaviour. Unity's FromJson rejects those types
            // with an ArgumentException and fills them only through FromJsonOverwrite.
            object target = Activator.CreateInstance(type, true);
            Overwrite(json, ref target);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite) => Overwrite(json, ref objectToOverwrite);

        public static string ToJson(object obj)
        {
            var builder = new StringBuilder();
            WriteObject(builder, obj);
            return builder.ToString();
        }

        private static void Overwrite(string json, ref object target)
        {
            JsonDocument document;
            try
            {
                document = JsonDocument.Parse(json ?? "");
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
            using (document)
            {
                if (document.RootElement.ValueKind != JsonValueKind.Object)
                {
                    throw new ArgumentException("JSON must represent an object type.");
                }
                Fill(document.RootElement, target);
            }
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            {
                fields.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType)));
            }
            return fields;
        }

        private static bool Serializable(Type type)
        {
            if (type.IsPrimitive || type == typeof(string) || type.IsEnum || type == typeof(decimal))
            {
                return true;
            }
            if (type.IsArray)
            {
                return Serializable(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Serializable(type.GetGenericArguments()[0]);
            }
            // A field whose type derives from UnityEngine.Object and lacks [Serializable] is
            // skipped here, both when reading and when writing. Unity's JsonUtility writes such
            // references as instance IDs.
            return type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type) && !type.IsGenericType;
        }

        private static void Fill(JsonElement element, object target)
        {
            foreach (FieldInfo field in SerializedFields(target.GetType()))
            {
                if (element.TryGetProperty(field.Name, out JsonElement value))
                {
                    field.SetValue(target, Read(value, field.FieldType, field.GetValue(target)));
                }
            }
        }

        private static object Read(JsonElement value, Type type, object current)
        {
            try
            {
                if (type == typeof(string))
                {
                    return value.ValueKind == JsonValueKind.String ? value.GetString() : value.ValueKind == JsonValueKind.Null ? null : value.GetRawText();
                }
                if (type == typeof(bool))
                {
                    return value.ValueKind == JsonValueKind.True;
                }
                if (type.IsEnum)
                {
                    return Enum.ToObject(type, value.GetInt32());
                }
                if (type.IsPrimitive || type == typeof(decimal))
                {
                    return Convert.ChangeType(value.GetDouble(), type, CultureInfo.InvariantCulture);
                }
                if (type.IsArray || type.IsGenericType)
                {
                    Type elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    var items = value.ValueKind == JsonValueKind.Array ? value.EnumerateArray().Select(v => Read(v, elementType, null)).ToList() : new List<object>();
                    IList list = type.IsArray ? Array.CreateInstance(elementType, items.Count) : (IList)Activator.CreateInstance(type);
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (type.IsArray)
                        {
                            list[i] = items[i];
                        }
                        else
                        {
                            list.Add(items[i]);
                        }
                    }
                    return list;
                }
                if (value.ValueKind != JsonValueKind.Object)
                {
                    return current;
                }
                object nested = current ?? Activator.CreateInstance(type, true);
                Fill(value, nested);
                return nested;
            }
            catch (Exception e) when (e is InvalidOperationException || e is FormatException || e is OverflowException)
            {
                return current;
            }
        }

        private static void WriteObject(StringBuilder builder, object obj)
        {
            builder.Append('{');
            bool first = true;
            foreach (FieldInfo field in SerializedFields(obj.GetType()))
            {
                object value = field.GetValue(obj);
                if (value == null && !field.FieldType.IsArray && field.FieldType != typeof(string) && !field.FieldType.IsGenericType)
                {
                    value = Activator.CreateInstance(field.FieldType, true);
                }
                if (!first)
                {
                    builder.Append(',');
                }
                first = false;
                builder.Append(JsonSerializer.Serialize(field.Name)).Append(':');
                WriteValue(builder, value, field.FieldType);
            }
            builder.Append('}');
        }

        private static void WriteValue(StringBuilder builder, object value, Type type)
        {
            if (type == typeof(string))
            {
                builder.Append(JsonSerializer.Serialize((string)value ?? ""));
            }
            else if (type == typeof(bool))
            {
                builder.Append((bool)value ? "true" : "false");
            }
            else if (type.IsEnum)
            {
                builder.Append(Convert.ToInt64(value));
            }
            else if (type.IsPrimitive || type == typeof(decimal))
            {
                builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (type.IsArray || type.IsGenericType)
            {
                Type elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                builder.Append('[');
                bool first = true;
                foreach (object item in (IEnumerable)value ?? new object[0])
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    first = false;
                    WriteValue(builder, item ?? Activator.CreateInstance(elementType, true), elementType);
                }
                builder.Append(']');
            }
            else
            {
                WriteObject(builder, value);
            }
        }
    }
}
