// Stand-in for the JSON library's missing part: the options of JsonWriter.
using System.Collections.Generic;

namespace JsonFx.Json
{
    public class JsonWriterSettings
    {
        internal readonly List<JsonConverter> Converters = new List<JsonConverter>();

        /// <summary>
        /// Name of the property, written first in an object, that holds the object's type when it
        /// is not the declared type of the place it is written to. Null or empty: no type hints.
        /// </summary>
        public string TypeHintName { get; set; }

        public void AddTypeConverter(JsonConverter converter)
        {
            Converters.Add(converter);
        }
    }
}
