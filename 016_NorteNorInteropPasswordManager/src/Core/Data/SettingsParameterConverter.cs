/*
 * Converts one settings parameter to and from a single JSON property whose key is the name given
 * by the mapping table. Writing looks the key up by the enum Name. Reading looks the enum up by
 * the key, builds the value, then sets Name from that key. The Values parameter is handled
 * differently: its property holds the string list itself instead of a serialized parameter object.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace NorteNor.Interop.PasswordManager.Core.Data
{
	/// <summary>
	/// Standalone JSON serializer/deserializer for SettingsParameterJson class.
	/// <name>
	///		SETTING DATA
	/// </name>
	/// </summary>
	internal class SettingsParameterConverter : JsonConverter
	{
		/// <summary>
		/// Pairs each SettingsParameterName with its JSON key. Both WriteJson and ReadJson look
		/// names up here, so a new parameter needs an entry for both directions.
		/// </summary>
		private readonly EnumMapCollection<SettingsParameterName> mapping = new EnumMapCollection<SettingsParameterName>
		{
			{ SettingsParameterName.ShowTrainingPrompt, "show_training_prompt" },
			{ SettingsParameterName.UseStorageForCreds, "useGrabbingCreds" },
			{ SettingsParameterName.OpenCredentialsManager, "open_security_manager_qa" },
			{ SettingsParameterName.OTSQuickActionFinger, "ots_qa_finger" },
			{ SettingsParameterName.OTSQuickActionCtrl, "ots_qa_ctrl" },
			{ SettingsParameterName.OTSQuickActionShift, "ots_qa_shift" },
			{ SettingsParameterName.Values, "values" },
			{ SettingsParameterName.PwmPolicyCompromisedThresholdInDays, "PwmPolicyCompromisedThresholdInDays" },
			{ SettingsParameterName.PwmPolicyMinimumPasswordLength, "PwmPolicyMinimumPasswordLength" },
			{ SettingsParameterName.PwmPolicyRequireLowerCaseCharacters, "PwmPolicyRequireLowerCaseCharacters" },
			{ SettingsParameterName.PwmPolicyRequireNumericCharacters, "PwmPolicyRequireNumericCharacters" },
			{ SettingsParameterName.PwmPolicyRequireSpecialCharacters, "PwmPolicyRequireSpecialCharacters" },
			{ SettingsParameterName.PwmPolicyRequireUpperCaseCharacters, "PwmPolicyRequireUpperCaseCharacters" }
		};

		/// <summary>
		/// Converts SettingsParameterJson to JSON and writes to JsonWriter.
		/// </summary>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var parameter = (SettingsParameterJson)value;
			var json = JToken.FromObject(parameter);
			var propertyName = mapping[parameter.Name];
			// For Values the property holds parameter.Value itself; for every other name it holds
			// the whole serialized parameter object.
			var root = parameter.Name == SettingsParameterName.Values ?
				new JProperty(propertyName, parameter.Value) :
				new JProperty(propertyName, json);
			root.WriteTo(writer);
		}

		/// <summary>
		/// Reads JSON and converts to SettingsParameterJson.
		/// </summary>
		public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
		{
			var root = (JProperty)JToken.ReadFrom(reader);
			var name = mapping[root.Name];
			// Reading mirrors this. For "values": ["a","b"] the result is a new parameter whose
			// Value is the list ["a","b"]. Any other key deserializes its object. In both cases
			// Name is then set from the key, replacing whatever the object held.
			var result = name == SettingsParameterName.Values ?
				new SettingsParameterJson
				{ Value = root.First.ToObject<IEnumerable<string>>()} :
				root.First.ToObject<SettingsParameterJson>();
			result.Name = name;
			return result;
		}

		/// <summary>
		/// Determines whether the converter can convert. Returns true for SettingsParameterJson.
		/// </summary>
		public override bool CanConvert(System.Type objectType)
		{
			return typeof(SettingsParameterJson) == objectType;
		}
	}
}
