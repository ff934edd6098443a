/*
 * Converts a BrowserIntegrationJson to and from one JSON property, as in the format sketched
 * below. The property name identifies the browser and its value holds the remaining settings. The
 * mapping table turns BrowserType into that name when writing and turns the name back into
 * BrowserType when reading.
 */
using System;
using NorteNor.Interop.PasswordManager.Abstractions.Services.CredentialsManagement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    // format BrowserIntegrationJson
    // {
    //     "chrome": {
    //         "browser_path":"",
    //         "enable_extension": true,
    //         "enable_notification": true
    //     },
    //     "firefox": {
    //         "browser_path":"",
    //         "enable_extension": true,
    //         "enable_notification": true
    //     },
    //     "IE" : {
    //         "enable_extension": true,
    //         "enable_notification": true
    //     },
    //     "me" : {
    //         "browser_path":"",
    //         "enable_extension": true,
    //         "enable_notification": true
    //     }
    // }
    internal class BrowserIntegrationConverter : JsonConverter
    {
        /// <summary>
        /// Names are matched exactly and case-sensitively on read, so only these four strings are
        /// accepted; InternetExplorer uses "IE" here.
        /// </summary>
        private readonly EnumMapCollection<BrowserType> mapping = new EnumMapCollection<BrowserType>
        {
            {BrowserType.Chrome, "chrome"},
            {BrowserType.Firefox, "firefox"},
            {BrowserType.InternetExplorer, "IE"},
            {BrowserType.Edge, "me"}
        };

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var browserIntegration = (BrowserIntegrationJson)value;
            var jsonBrowserValue = JToken.FromObject(browserIntegration);
            // Chrome, for example, is written as "chrome": {...}; a BrowserType missing from the
            // mapping throws KeyNotFoundException.
            var jsonBrowser = new JProperty(mapping[browserIntegration.Browser], jsonBrowserValue);
            jsonBrowser.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Expects the reader to be positioned at a property name, so ReadFrom yields a
            // JProperty; other tokens fail the cast.
            var jsonProperty = (JProperty)JToken.ReadFrom(reader);

            // First is the property's value object, which holds the browser's settings.
            var res = jsonProperty.First.ToObject<BrowserIntegrationJson>();

            // Value initialization through ToObject cannot be done, so this replacement occurs
            res.Browser = mapping[jsonProperty.Name];

            return res;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(BrowserIntegrationJson) == objectType;
        }
    }
}
