using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace NorteNor.Interop.PasswordManager.Core.Data
{
	/// <summary>
	/// Standalone JSON serializer/deserializer for ProfileJson class.
	/// Adds or overrides the profile group.
	/// The required envelope for request XMLs:
	/// <id>
	///		PROFILE DATA
	/// </id>
	/// </summary>
	internal class ProfileConverter : JsonConverter
	{
		/// <summary>
		/// Converts ProfileJson to JSON and writes to JsonWriter.
		/// </summary>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var profile = (ProfileJson)value;
			var json = JToken.FromObject(profile);
			// Writes a property named by the id, so it must sit inside an object, as the
			// collection converter provides.
			var root = new JProperty(profile.Id, json);
			root.WriteTo(writer);
		}

		/// <summary>
		/// Reads JSON and converts to ProfileJson.
		/// </summary>
		public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
		{
			// Expects a property token, as produced when a collection's children are read; a bare
			// object fails the cast.
			var root = (JProperty)JToken.ReadFrom(reader);
			var result = root.First.ToObject<ProfileJson>();
			// The id lives only in the property name, so it is restored after deserialising the
			// body.
			result.Id = root.Name;
			return result;
		}

		/// <summary>
		/// Determines whether the converter can convert. Returns true for ProfileJson.
		/// </summary>
		public override bool CanConvert(System.Type objectType)
		{
			return typeof(ProfileJson).IsAssignableFrom(objectType);
		}
	}
}
