using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    // format the IgnoredUriJson
    // "url": The address of an exception management, in the RegEx format
    // "enable":	Logic value indicating permission (true – allow, false – deny)
    // {
    //     "url":"^https{0,1}://[a-zA-Z0-9\-\.]*\.domain\.com/",
    //     "enable":true
    // }
    internal class IgnoredUriConverter : JsonConverter
    {
        /// <summary>
        /// "enable" is always written as true. The stored value is never kept on the object.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var ignoredUri = (IgnoredUriJson)value;
            var jsonUri = JToken.FromObject(ignoredUri.Uri);
            var jsonIsEnabled = JToken.FromObject(true);

            var jsonRoot = new JObject();
            jsonRoot.Add("url", jsonUri);
            jsonRoot.Add("enable", jsonIsEnabled);

            jsonRoot.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Reads entries stored as plain strings, and objects of the form written above
            // by their "url" value.
            var token = JToken.Load(reader);
            var uri = token.Type == JTokenType.Object ? (string)token["url"] : token.ToObject<string>(serializer);
            return new IgnoredUriJson
            {
                Uri = uri,
                OriginalUri = uri
            };
        }

        public override bool CanConvert(System.Type objectType)
        {
            return typeof(IgnoredUriJson) == objectType;
        }
    }
}
