// Stand-in for the JSON library's missing part: reads what JsonWriter wrote back into objects (tokens by Newtonsoft.Json).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json.Linq;

namespace JsonFx.Json
{
    /// <summary>
    /// Builds objects with their parameterless constructor (public or not) and fills the mapped
    /// members present in the JSON; members absent keep what the constructor gave them.
    /// </summary>
    public class JsonReader
    {
        private readonly TextReader input;
        private readonly JsonReaderSettings settings;

        public JsonReader(TextReader input, JsonReaderSettings settings)
        {
            this.input = input;
            this.settings = settings ?? new JsonReaderSettings();
        }

        public T Deserialize<T>()
        {
            Newtonsoft.Json.JsonTextReader reader = new Newtonsoft.Json.JsonTextReader(input);
            reader.CloseInput = false;
            reader.DateParseHandling = Newtonsoft.Json.DateParseHandling.None;
            reader.FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Double;
            JToken token = JToken.ReadFrom(reader);
            object value = ReadValue(token, typeof(T), true);
            return value == null ? default(T) : (T)value;
        }

        private object ReadValue(JToken token, Type type, bool useTypeHint)
        {
            if (token.Type == JTokenType.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;

            JObject obj = token as JObject;
            JToken hint;
            if (obj != null && useTypeHint && !string.IsNullOrEmpty(settings.TypeHintName)
                && obj.TryGetValue(settings.TypeHintName, out hint))
            {
                type = HintedType((string)hint, type);
            }

            JsonConverter converter = JsonConverter.Find(settings.Converters, type);
            if (converter != null)
            {
                return converter.ReadJson(type, ToDictionary(Expect<JObject>(token, type)));
            }
            if (type == typeof(object))
            {
                return ToPlain(token);
            }
            if (type == typeof(string))
            {
                return Convert.ToString(Expect<JValue>(token, type).Value, CultureInfo.InvariantCulture);
            }
            if (type.IsEnum)
            {
                object number = Expect<JValue>(token, type).Value;
                if (number is string)
                {
                    return Enum.Parse(type, (string)number, true);
                }
                return Enum.ToObject(type, Convert.ChangeType(number, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture));
            }
            if (type == typeof(float))
            {
                return ToSingle(Convert.ToDouble(Expect<JValue>(token, type).Value, CultureInfo.InvariantCulture));
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return Convert.ChangeType(Expect<JValue>(token, type).Value, type, CultureInfo.InvariantCulture);
            }

            Type valueType = JsonMember.DictionaryValueType(type);
            if (valueType != null)
            {
                IDictionary dictionary = (IDictionary)Activator.CreateInstance(type, true);
                foreach (JProperty property in Expect<JObject>(token, type).Properties())
                {
                    if (property.Name != settings.TypeHintName)
                    {
                        dictionary.Add(property.Name, ReadValue(property.Value, valueType, true));
                    }
                }
                return dictionary;
            }

            Type itemType = JsonMember.ItemType(type);
            if (itemType != null)
            {
                JArray items = Expect<JArray>(token, type);
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(itemType, items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        array.SetValue(ReadValue(items[i], itemType, settings.TypeHintArrays), i);
                    }
                    return array;
                }
                IList list = (IList)Activator.CreateInstance(type, true);
                foreach (JToken item in items)
                {
                    list.Add(ReadValue(item, itemType, settings.TypeHintArrays));
                }
                return list;
            }

            JObject values = Expect<JObject>(token, type);
            object result = Activator.CreateInstance(type, true);
            foreach (JsonMember member in JsonMember.Of(type))
            {
                JToken value;
                if (values.TryGetValue(member.Name, out value))
                {
                    member.SetValue(result, ReadValue(value, member.Type, true));
                }
            }
            return result;
        }

        private Type HintedType(string name, Type declaredType)
        {
            Type type = JsonMember.FindType(name);
            if (type == null)
            {
                throw new InvalidDataException("Unknown type hint " + name);
            }
            if (!declaredType.IsAssignableFrom(type))
            {
                throw new InvalidDataException("Type hint " + name + " is not a " + declaredType);
            }
            return type;
        }

        private static T Expect<T>(JToken token, Type type) where T : JToken
        {
            T found = token as T;
            if (found == null)
            {
                throw new InvalidDataException("Cannot read " + token.Type + " at " + token.Path + " as " + type);
            }
            return found;
        }

        /// <summary>
        /// A float is written in its shortest form and read as a double. Narrowing that double
        /// can land on the neighbour of the float written, when the text lies near the midpoint
        /// of two floats; so the float whose shortest form gives the same double is taken.
        /// </summary>
        private static float ToSingle(double number)
        {
            float nearest = (float)number;
            foreach (float candidate in new float[] { nearest, MathF.BitDecrement(nearest), MathF.BitIncrement(nearest) })
            {
                if (double.Parse(candidate.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture) == number)
                {
                    return candidate;
                }
            }
            return nearest;
        }

        private Dictionary<string, object> ToDictionary(JObject obj)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (JProperty property in obj.Properties())
            {
                if (property.Name != settings.TypeHintName)
                {
                    values.Add(property.Name, ToPlain(property.Value));
                }
            }
            return values;
        }

        private object ToPlain(JToken token)
        {
            if (token is JObject)
            {
                return ToDictionary((JObject)token);
            }
            if (token is JArray)
            {
                JArray items = (JArray)token;
                object[] array = new object[items.Count];
                for (int i = 0; i < items.Count; i++)
                {
                    array[i] = ToPlain(items[i]);
                }
                return array;
            }
            return ((JValue)token).Value;
        }
    }
}
