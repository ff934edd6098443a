using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace NorteNor.Interop.PasswordManager.Core.Data
{
	/// <summary>
	/// Standalone JSON serializer/deserializer for ProfileJson collection class.
	/// The required envelope for request XMLs:
	/// <dsprofiles>
	///		<profile id=”xyz”>
	///			PROFILE DATA
	///		</profile>
	///	</dsprofiles>
	/// </summary>
	internal class ProfileCollectionConverter : JsonConverter
	{
		/// <summary>
		/// Container name used when writing; reading also accepts "quicklinks" and "uttprofile".
		/// </summary>
		private const string propertyName = "dsprofiles";
		private const string uttProfilePropertyName = "uttprofile";
		private const string UttProfilePropertyDataHandle = "datah";
		private readonly HashSet<string> propertyNamesForRead = new HashSet<string>
		{
			propertyName,
			"quicklinks",
			uttProfilePropertyName
		};

		/// <summary>
		/// Converts IEnumerable&lt;ProfileJson&gt; to JSON and writes to JsonWriter.
		/// </summary>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// Converts profile collection into a JSON object of profile properties.
			var profilesValue = new JObject(((System.Collections.Generic.IEnumerable<ProfileJson>)value).Select(p => JToken.FromObject(p, serializer)));
			var json = new JObject();
			json.Add(propertyName, profilesValue);
			json.WriteTo(writer);
		}

		/// <summary>
		/// Reads JSON and converts to IEnumerable&lt;ProfileJson&gt;.
		/// </summary>
		public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
		{
			var root = JObject.Load(reader);
			// The first matching property in document order wins if several are present.
			var profileProperty = root.Children<JProperty>().FirstOrDefault(p => propertyNamesForRead.Contains(p.Name));
			// Returns an empty collection if root not contains profile container.
			if (profileProperty == null)
				return ToTargetType(new List<ProfileJson>(), objectType);
			System.Collections.Generic.List<ProfileJson> value;
			// "uttprofile" holds one profile object directly, not a map keyed by id.
			if (profileProperty.Name == uttProfilePropertyName)
				value = new List<ProfileJson> { profileProperty.First.ToObject<ProfileJson>() };
			else
				value = profileProperty
					.First
					.Children<JProperty>()
					.Select(p => p.ToObject<ProfileJson>(serializer))
					.ToList();
			// A missing or JSON null "references" gives every profile an empty list instead of
			// null.
			var referencesProperty = root["references"];
			if (referencesProperty != null
                && referencesProperty.Type != JTokenType.Null)
			{
				// Converts references JObject collection into List<WindowsReferencePrivate> object.
				var references = new List<WindowsReferencePrivate>();
				var managed = referencesProperty["managed"];
				if (managed != null)
				{
					// The "readonly" entry is a flag, not a reference, so it is skipped.
					var managedValue = managed
						.Children<JProperty>()
						.Where(p => p.Name != "readonly")
						.Select(p => p.ToObject<WindowsReferencePrivate>(serializer)).ToArray();
					// Only managed references get the flag; personal ones keep their default.
					foreach (WindowsReferencePrivate uwr in managedValue)
						uwr.IsManaged = true;
					references.AddRange(managedValue);
				}
				var personal = referencesProperty["personal"];
				if (personal != null)
				{
					var personalValue = personal.Children<JProperty>()
						.Where(p => p.Name != "readonly")
						.Select(p => p.ToObject<WindowsReferencePrivate>(serializer)).ToArray();
					references.AddRange(personalValue);
				}
				// Copies the references collection to each profile.
				foreach (var profile in value)
					profile.References = references.AsReadOnly();
			}
			else
			{
				foreach (var profile in value)
					profile.References = new List<WindowsReferencePrivate>().AsReadOnly();
			}

			// A handle that is missing, blank or not an integer leaves OperationHandle unchanged.
			var dataHandleProperty = root[UttProfilePropertyDataHandle];
			if (dataHandleProperty != null)
			{
				var dataHandleValue = dataHandleProperty.ToObject<string>();
				if (!string.IsNullOrWhiteSpace(dataHandleValue) && int.TryParse(dataHandleValue, out var handle))
				{
					foreach (var profile in value)
						profile.OperationHandle = (uint)handle;
				}
			}

			return ToTargetType(value, objectType);
		}

		/// <summary>
		/// Returns the profiles as an array, a read-only collection or a list, matching the requested type.
		/// </summary>
		private static object ToTargetType(List<ProfileJson> value, System.Type objectType)
		{
			if (objectType.IsArray)
				return value.ToArray();
			if (objectType.IsAssignableFrom(typeof(System.Collections.ObjectModel.ReadOnlyCollection<ProfileJson>)))
				return value.AsReadOnly();
			return value;
		}

		/// <summary>
		/// Determines whether the converter can convert. Returns true for IEnumerable&lt;ProfileJson&gt;.
		/// </summary>
		public override bool CanConvert(System.Type objectType)
		{
			// Matches List, arrays and any other IEnumerable of ProfileJson.
			return typeof(System.Collections.Generic.IEnumerable<ProfileJson>).IsAssignableFrom(objectType);
		}
	}
}
