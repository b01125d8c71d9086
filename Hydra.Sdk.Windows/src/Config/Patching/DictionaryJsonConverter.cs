/*
 * Turns any JSON value into plain dictionaries, lists and scalars by recursion. ReadValue switches
 * on the current token, and ReadObject and ReadArray each advance the reader to their closing
 * token, calling ReadValue for every member. Each call therefore leaves the reader on the last
 * token of the value it read, which is where the enclosing loop expects it. Writing is not
 * supported.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Hydra.Sdk.Common
{
    /// <summary>
    /// Reads JSON into plain values: objects become IDictionary&lt;string, object&gt;, arrays
    /// List&lt;object&gt;, everything else the reader's CLR value. A key ending in "[]" may repeat:
    /// its value is a List&lt;object&gt; holding every occurrence in order.
    /// </summary>
    public class DictionaryJsonConverter : JsonConverter
    {
        /// <summary>
        /// With CanWrite false, Json.NET serializes with its default behaviour and never calls
        /// WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            // Only the exact interface type matches, so a member declared as Dictionary<string,
            // object> is not read by this converter.
            return objectType == typeof(IDictionary<string, object>);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return ReadValue(reader);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        private static object ReadValue(JsonReader reader)
        {
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    return ReadObject(reader);
                case JsonToken.StartArray:
                    return ReadArray(reader);
                default:
                    // Scalars give the reader's value, so a JSON null gives null.
                    return reader.Value;
            }
        }

        private static IDictionary<string, object> ReadObject(JsonReader reader)
        {
            var result = new Dictionary<string, object>();

            // Read moves onto the next property name or onto EndObject, so an empty object gives
            // an empty dictionary.
            while (reader.Read() && reader.TokenType != JsonToken.EndObject)
            {
                var key = (string)reader.Value;
                // Steps from the property name onto the value's first token, which is where
                // ReadValue expects the reader.
                reader.Read();
                var value = ReadValue(reader);

                // The key is kept with its "[]", so "a[]": 1 then "a[]": 2 gives "a[]" -> [1, 2],
                // while a repeated plain key keeps its last value.
                if (key.EndsWith("[]"))
                {
                    if (!result.TryGetValue(key, out var occurrences))
                    {
                        occurrences = new List<object>();
                        result.Add(key, occurrences);
                    }

                    ((List<object>)occurrences).Add(value);
                }
                else
                {
                    result[key] = value;
                }
            }

            return result;
        }

        private static List<object> ReadArray(JsonReader reader)
        {
            var result = new List<object>();

            while (reader.Read() && reader.TokenType != JsonToken.EndArray)
            {
                result.Add(ReadValue(reader));
            }

            return result;
        }
    }
}
