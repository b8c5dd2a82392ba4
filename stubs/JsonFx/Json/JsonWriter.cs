// Stand-in for the JSON library's missing part: writes an object graph to a JSON file (text by Newtonsoft.Json).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace JsonFx.Json
{
    /// <summary>
    /// Writes compact JSON: objects as their mapped members (see JsonMember), enums as numbers,
    /// arrays and lists as arrays, string-keyed dictionaries as objects, converter types as the
    /// object of the converter's dictionary, and a type hint first in an object whose type is not
    /// the declared type of the place it is written to.
    /// </summary>
    public class JsonWriter : IDisposable
    {
        private readonly JsonWriterSettings settings;
        private readonly Newtonsoft.Json.JsonTextWriter writer;

        public JsonWriter(string path, JsonWriterSettings settings)
        {
            this.settings = settings ?? new JsonWriterSettings();
            writer = new Newtonsoft.Json.JsonTextWriter(new StreamWriter(path, false));
        }

        public void Write(object value)
        {
            WriteValue(value, value == null ? typeof(object) : value.GetType());
            writer.Flush();
        }

        public void Dispose()
        {
            writer.Close();
        }

        private void WriteValue(object value, Type declaredType)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            Type type = value.GetType();
            Type hint = type != declaredType && !string.IsNullOrEmpty(settings.TypeHintName) ? type : null;
            JsonConverter converter = JsonConverter.Find(settings.Converters, type);
            if (converter != null)
            {
                WriteDictionary(converter.WriteJson(type, value), typeof(object), hint);
            }
            else if (type.IsEnum)
            {
                writer.WriteValue(Convert.ChangeType(value, Enum.GetUnderlyingType(type)));
            }
            else if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal))
            {
                writer.WriteValue(value);
            }
            else if (JsonMember.DictionaryValueType(type) != null)
            {
                WriteDictionary((IDictionary)value, JsonMember.DictionaryValueType(type), hint);
            }
            else if (JsonMember.ItemType(type) != null)
            {
                Type itemType = JsonMember.ItemType(type);
                writer.WriteStartArray();
                foreach (object item in (IEnumerable)value)
                {
                    WriteValue(item, itemType);
                }
                writer.WriteEndArray();
            }
            else if (value is IEnumerable)
            {
                throw new NotSupportedException("Cannot write a collection of type " + type);
            }
            else
            {
                writer.WriteStartObject();
                WriteTypeHint(hint);
                foreach (JsonMember member in JsonMember.Of(type))
                {
                    writer.WritePropertyName(member.Name);
                    WriteValue(member.GetValue(value), member.Type);
                }
                writer.WriteEndObject();
            }
        }

        private void WriteDictionary(IDictionary values, Type valueType, Type hint)
        {
            writer.WriteStartObject();
            WriteTypeHint(hint);
            foreach (DictionaryEntry entry in values)
            {
                writer.WritePropertyName((string)entry.Key);
                WriteValue(entry.Value, valueType);
            }
            writer.WriteEndObject();
        }

        private void WriteTypeHint(Type hint)
        {
            if (hint != null)
            {
                writer.WritePropertyName(settings.TypeHintName);
                writer.WriteValue(JsonMember.TypeName(hint));
            }
        }
    }
}
