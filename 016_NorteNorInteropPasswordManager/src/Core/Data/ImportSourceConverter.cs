/*
 * Converts ImportSourceJson objects, filling Browser on read by looking up the Id string in the
 * mapping table.
 */
using System;
using NorteNor.Interop.PasswordManager.Abstractions.Services.CredentialsManagement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    internal class ImportSourceConverter : JsonConverter
    {
        /// <summary>
        /// Keys are matched exactly, so Id "ie" maps to InternetExplorer but "IE" does not.
        /// </summary>
        private readonly EnumMapCollection<BrowserType> mapping = new EnumMapCollection<BrowserType>
        {
            {BrowserType.Chrome, "chrome"},
            {BrowserType.Firefox, "firefox"},
            {BrowserType.InternetExplorer, "ie"},
            {BrowserType.Edge, "me"}
        };

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var source = (ImportSourceJson)value;
            // Writes the object's own serialized properties; the mapping is not used when writing.
            JObject.FromObject(source).WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jObject = (JObject)JToken.ReadFrom(reader);
            // An Id outside the four mapped strings makes the lookup below throw
            // KeyNotFoundException, and a null Id throws ArgumentNullException.
            var source = jObject.ToObject<ImportSourceJson>();

            // Value initialization through ToObject cannot be done, so this replacement occurs
            source.Browser = mapping[source.Id];

            return source;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(ImportSourceJson) == objectType;
        }
    }
}
