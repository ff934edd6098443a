using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace NorteNor.Interop.PasswordManager.Core.Data
{
	/// <summary>
	/// Standalone JSON serializer/deserializer for PasswordPolicyJson class.
	/// The required envelope for request XMLs:
	/// <pswpolicy>
	///		<current>
	///			JSON OBJECT
	///		</current>
	///	</pswpolicy>
	/// </summary>
	internal class PasswordPolicyConverter : JsonConverter
	{
		private const string policyPropertyName = "pswpolicy";
		private const string currentPropertyName = "current";

		/// <summary>
		/// Converts PasswordPolicyJson to JSON and writes to JsonWriter.
		/// </summary>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// Converts policy to JSON object.
			var json = JToken.FromObject(value);
			// The policy is nested twice, so the written shape is {"pswpolicy":{"current":{...}}}.
			var current = new JObject();
			current.Add(currentPropertyName, json);
			var root = new JObject();
			root.Add(policyPropertyName, current);
			json = root;
			json.WriteTo(writer);
		}

		/// <summary>
		/// Reads JSON and converts to PasswordPolicyJson.
		/// </summary>
		public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
		{
			// An empty object or array has no values and yields null instead of a policy.
			var json = JToken.ReadFrom(reader);
			// "pswpolicy" is empty. It should be handled separately. Return null.
			if (!json.HasValues)
				return null;
			// A non-empty root without both "pswpolicy" and "current" fails here rather than
			// returning null.
			return json[policyPropertyName][currentPropertyName].ToObject<PasswordPolicyJson>();
		}

		/// <summary>
		/// Determines whether the converter can convert. Returns true for PasswordPolicyJson.
		/// </summary>
		public override bool CanConvert(System.Type objectType)
		{
			// Exact type match only, so subclasses of PasswordPolicyJson are not handled by this
			// converter.
			return typeof(PasswordPolicyJson) == objectType;
		}
	}
}
