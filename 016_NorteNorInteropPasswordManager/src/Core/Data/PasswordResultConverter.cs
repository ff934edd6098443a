using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace NorteNor.Interop.PasswordManager.Core.Data
{
	/// <summary>
	/// Standalone JSON serializer/deserializer for PasswordResultJson class.
	/// The optional envelope for request XMLs:
	/// <result>
	///		JSON OBJECT
	/// </result>
	/// </summary>
	internal class PasswordResultConverter : JsonConverter
	{
		private const string propertyName = "result";

		/// <summary>
		/// Converts PasswordResultJson to JSON and writes to JsonWriter.
		/// </summary>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// Converts result to JSON object.
			var json = JToken.FromObject(value);
			// Wraps the result once, producing {"result":{...}}.
			var root = new JObject();
			root.Add(propertyName, json);
			json = root;
			json.WriteTo(writer);
		}

		/// <summary>
		/// Reads JSON and converts to PasswordResultJson.
		/// </summary>
		public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
		{
			// An empty root has no values and yields null.
			var json = JToken.ReadFrom(reader);
			// "result" is empty. It should be handled separately. Return null.
			if (!json.HasValues)
				return null;
			// A non-empty root that lacks "result" fails here rather than returning null.
			return json[propertyName].ToObject<PasswordResultJson>();
		}

		/// <summary>
		/// Determines whether the converter can convert. Returns true for PasswordResultJson.
		/// </summary>
		public override bool CanConvert(System.Type objectType)
		{
			// Exact type match only; subclasses are not converted.
			return typeof(PasswordResultJson) == objectType;
		}
	}
}
