// Stand-in for the JSON library's missing part: the base of the converters that write a type as a dictionary of values.
using System;
using System.Collections.Generic;

namespace JsonFx.Json
{
    /// <summary>
    /// Writes values of the types it accepts as a JSON object built from the dictionary that
    /// WriteJson returns, and rebuilds them in ReadJson from the same dictionary read back.
    /// </summary>
    public abstract class JsonConverter
    {
        public abstract bool CanConvert(Type type);

        /// <summary>
        /// The dictionary holds what the JSON object held: long, double, bool, string or null,
        /// nested objects as Dictionary&lt;string, object&gt; and arrays as object[].
        /// </summary>
        public abstract object ReadJson(Type type, Dictionary<string, object> values);

        public abstract Dictionary<string, object> WriteJson(Type type, object value);

        /// <summary>
        /// The first converter in the list that accepts the type, or null.
        /// </summary>
        internal static JsonConverter Find(List<JsonConverter> converters, Type type)
        {
            foreach (JsonConverter converter in converters)
            {
                if (converter.CanConvert(type))
                {
                    return converter;
                }
            }
            return null;
        }
    }
}
