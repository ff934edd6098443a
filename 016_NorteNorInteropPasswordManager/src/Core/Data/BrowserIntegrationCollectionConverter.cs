/*
 * Newtonsoft converter for a sequence of BrowserIntegrationJson objects kept under a
 * "notifications" property of a wrapper JSON object. Writing serializes each item with the
 * caller's serializer and places the results under that property. Reading loads the wrapper object
 * and deserializes each entry under "notifications" back into an item, returning a read-only list.
 */
namespace NorteNor.Interop.PasswordManager.Core.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    internal class BrowserIntegrationCollectionConverter : JsonConverter
    {
        private const string propertyName = "notifications";

        public override void WriteJson(
            JsonWriter writer,
            object value,
            JsonSerializer serializer)
        {
            var jsonRoot = new JObject();
            // Items go through the passed serializer, so its settings and converters apply to each
            // one.
            var importProfiles = ((IEnumerable<BrowserIntegrationJson>)value).Select(p => JToken.FromObject(p, serializer));
            jsonRoot.Add(propertyName, new JObject(importProfiles));
            jsonRoot.WriteTo(writer);
        }

        public override object ReadJson(
            JsonReader reader,
            Type objectType,
            object existingValue,
            JsonSerializer serializer)
        {
            var jsonObject = JObject.Load(reader);

            // Each JProperty child of the "notifications" object becomes one item, in document
            // order; children of any other token type are skipped.
            var result = jsonObject[propertyName].Children<JProperty>().Select(p => p.ToObject<BrowserIntegrationJson>(serializer)).ToList().AsReadOnly();

            return result;
        }

        public override bool CanConvert(Type objectType)
        {
            // Any type assignable to IEnumerable<BrowserIntegrationJson>, such as an array or a
            // list of the item type, is routed to this converter.
            return typeof(IEnumerable<BrowserIntegrationJson>).IsAssignableFrom(objectType);
        }
    }
}
