/*
 * Reads and writes a collection of groups as an object holding one "unusedgrnames" array. Each
 * element goes through the given serializer, so GroupConverter writes each group as its bare name
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    internal class GroupCollectionConverter : JsonConverter
    {
        private const string propertyName = "unusedgrnames";

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var groups = (IEnumerable<GroupJson>)value;
            var jsonGroups = groups.Select(p => JToken.FromObject(p, serializer));
            var jsonRoot = new JObject();
            jsonRoot.Add(propertyName, new JArray(jsonGroups));
            jsonRoot.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var groups = JObject.Load(reader)[propertyName];
            // An empty array yields an empty read-only list; otherwise each element becomes a
            // GroupJson, so ["Work"] gives one group named Work.
            return !groups.HasValues
                ? (object)(new List<GroupJson>().AsReadOnly())
                : groups.Children().Select(p => p.ToObject<GroupJson>(serializer)).ToList().AsReadOnly();
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(IEnumerable<GroupJson>).IsAssignableFrom(objectType);
        }
    }
}
