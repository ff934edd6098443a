using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace NorteNor.Interop.PasswordManager.Core.Data
{
	/// <summary>
	/// Standalone JSON serializer/deserializer for SettingsParameterJson collection.
	/// The required envelope for request XMLs:
	/// <settings>
	///		<param>
	///			SETTING DATA
	///		</param>
	/// </settings>
	/// </summary>
	internal class SettingsParameterCollectionConverter : JsonConverter
	{
		private const string propertyName = "settings";

		/// <summary>
		/// Converts IEnumerable&lt;SettingsParameterJson&gt; to JSON and writes to JsonWriter.
		/// </summary>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var parameters = ((System.Collections.Generic.IEnumerable<SettingsParameterJson>)value).Select(p => JToken.FromObject(p, serializer));
			var json = new JObject();
			// Each parameter writes itself as a named property, so they combine into one object.
			json.Add(propertyName, new JObject(parameters));
			json.WriteTo(writer);
		}

		/// <summary>
		/// Reads JSON and converts to IEnumerable&lt;SettingsParameterJson&gt;.
		/// </summary>
		public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
		{
			var json = JObject.Load(reader);
			// Fails when "settings" is absent; an empty object yields an empty list.
			return json[propertyName].Children<JProperty>().Select(p => p.ToObject<SettingsParameterJson>(serializer)).ToList().AsReadOnly();
		}

		/// <summary>
		/// Determines whether the converter can convert. Returns true for IEnumerable&lt;SettingsParameterJson&gt;.
		/// </summary>
		public override bool CanConvert(System.Type objectType)
		{
			return typeof(System.Collections.Generic.IEnumerable<SettingsParameterJson>).IsAssignableFrom(objectType);
		}
	}
}
