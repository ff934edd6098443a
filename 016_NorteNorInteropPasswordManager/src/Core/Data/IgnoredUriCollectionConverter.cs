/*
 * Reads and writes the ignored-URL list as an object holding one "ignoredurls" array.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    internal class IgnoredUriCollectionConverter : JsonConverter
    {
        private const string propertyName = "ignoredurls";

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var ignoredUris = (IEnumerable<IgnoredUriJson>)value;
            var jsonRoot = new JObject();
            // Each element is written by the JsonConverter attribute on IgnoredUriJson.
            jsonRoot.Add(propertyName, JToken.FromObject(ignoredUris));
            jsonRoot.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jsonRecords = JObject.Load(reader)[propertyName];
            // Reading also uses that attribute for each element, so both plain strings and url
            // objects are accepted; the result is exposed as IReadOnlyList.
            return jsonRecords.ToObject<IReadOnlyList<IgnoredUriJson>>();
        }

        public override bool CanConvert(System.Type objectType)
        {
            return typeof(IEnumerable<IgnoredUriJson>).IsAssignableFrom(objectType);
        }
    }
}
