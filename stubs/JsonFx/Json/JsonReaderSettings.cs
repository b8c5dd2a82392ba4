// Stand-in for the JSON library's missing part: the options of JsonReader.
using System.Collections.Generic;

namespace JsonFx.Json
{
    public class JsonReaderSettings
    {
        internal readonly List<JsonConverter> Converters = new List<JsonConverter>();

        /// <summary>
        /// Name of the property that holds an object's type (see JsonWriterSettings.TypeHintName).
        /// Null or empty: type hints are not read.
        /// </summary>
        public string TypeHintName { get; set; }

        /// <summary>
        /// Whether the items of arrays and lists follow their type hints too. When false, they are
        /// read as the declared item type.
        /// </summary>
        public bool TypeHintArrays { get; set; }

        public void AddTypeConverter(JsonConverter converter)
        {
            Converters.Add(converter);
        }
    }
}
