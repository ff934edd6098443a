/*
 * Newtonsoft converter that stores a sequence of ImportSourceJson objects as a JSON array under an
 * "importers" property of a wrapper object, for example
 * {"importers":[{"id":...,"name":...,"url":...}]}. Writing serializes each item with the caller's
 * serializer. Reading loads the wrapper and deserializes every child of the array into a read-only
 * list.
 */
namespace NorteNor.Interop.PasswordManager.Core.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    internal class ImportSourceCollectionConverter : JsonConverter
    {
        private const string propertyName = "importers";

        public override void WriteJson(
            JsonWriter writer,
            object value,
            JsonSerializer serializer)
        {
            var importSources = ((IEnumerable<ImportSourceJson>)value).Select(p => JToken.FromObject(p, serializer));
            var jsonRoot = new JObject();

            jsonRoot.Add(propertyName, new JArray(importSources));
            jsonRoot.WriteTo(writer);
        }

        public override object ReadJson(
            JsonReader reader,
            Type objectType,
            object existingValue,
            JsonSerializer serializer)
        {
            var jsonObject = JObject.Load(reader);

            // Every child token of "importers" becomes one item, in document order; an empty array
            // gives an empty list.
            return jsonObject[propertyName].Children().Select(p => p.ToObject<ImportSourceJson>(serializer)).ToList().AsReadOnly();
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(IEnumerable<ImportSourceJson>).IsAssignableFrom(objectType);
        }
    }
}
