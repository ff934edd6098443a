using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    /// <summary>
    /// Translates information from 'references' section from JSON objects retrieved from a profile object.
    /// </summary>
    /// <remarks>
    /// JSON example '"references":[{"c5e19082-3d5c-499b-bbdf-140c8b30a616":{}]'.
    /// The data transfer object <see cref="WindowsReferencePrivate"/> requires few properties to build full object.
    /// All missed values are assessed in this translator.
    /// </remarks>
    internal class WindowReferenceConverter : JsonConverter
    {
        #region Implementations

        /// <summary>
        /// Writes the reference as a single property keyed by its Name, holding the serialized
        /// fields.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var windowsReference = (WindowsReferencePrivate)value;            
            var jsonValue = JToken.FromObject(windowsReference);
            var result = new JProperty(windowsReference.Name, jsonValue);
            result.WriteTo(writer);
        }

        /// <summary>
        /// Expects the reader to be positioned on one property. The property name becomes Name,
        /// since Name is not part of the JSON body.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            var item = (JProperty)JToken.ReadFrom(reader);
            // First is the property's value object; a reader not on a JProperty fails the cast
            // above.
            var windowsReference = item.First.ToObject<WindowsReferencePrivate>();
            windowsReference.Name = item.Name;
            
            return windowsReference;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof (WindowsReferencePrivate) == objectType;
        }

        #endregion
    }
}
