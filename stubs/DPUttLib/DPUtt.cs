// Stand-in for the engine's form-capture COM server DPUttLib.DPUtt, created as a .NET class. The
// browser extension's request to edit or add a captured profile comes in through the static
// RequestEditProfile, which plays the browser and reaches every connected client; the client's
// answers are stored in the engine stand-in's store (EvdaTo.DSStore).
using System;
using System.Collections.Generic;
using System.Linq;
using EvdaTo;
using Newtonsoft.Json.Linq;

namespace DPUttLib
{
	public delegate void _IDPUttEvents_OnEditProfileEventHandler(string profileJson, bool isNew);

	public delegate void _IDPUttEvents_OnSelectProfileEventHandler(string profileNames);

	public delegate void _IDPUttEvents_OnChangePasswordEventHandler(string profileJson, string policy);

	public delegate void _IDPUttEvents_OnShowIconSettingsEventHandler(string settingsJson);

	public class DPUtt
	{
		private static readonly List<DPUtt> connected = new List<DPUtt>();

		public DPUtt()
		{
			lock (connected)
			{
				connected.Add(this);
			}
		}

		public event _IDPUttEvents_OnEditProfileEventHandler OnEditProfile;

		public event _IDPUttEvents_OnSelectProfileEventHandler OnSelectProfile;

		public event _IDPUttEvents_OnChangePasswordEventHandler OnChangePassword;

		public event _IDPUttEvents_OnShowIconSettingsEventHandler OnShowIconSettings;

		/// <summary>Id of the field highlighted on the page (-1 for none).</summary>
		public static int HighlightedField { get; private set; } = -1;

		/// <summary>Whether the last request was cancelled.</summary>
		public static bool IsCancelled { get; private set; }

		public static void RequestEditProfile(string profileJson, bool isNew)
		{
			Request(utt => utt.OnEditProfile?.Invoke(profileJson, isNew));
		}

		/// <summary>
		/// Stores {"show_training_prompt": value} as the engine's setting.
		/// </summary>
		public void SettingsUpdated(string settingsJson)
		{
			lock (DSStore.Sync)
			{
				foreach (var setting in JObject.Parse(settingsJson).Properties())
				{
					DSStore.Settings[setting.Name] = new JObject(new JProperty("type", "b"), new JProperty("show", true),
						new JProperty("enable", true), new JProperty("value", setting.Value));
				}
			}
			DSStore.OnSettingsChanged();
		}

		/// <summary>The pick answers a browser's request; no browser here reads it.</summary>
		public void ProfileSelected(string profileName)
		{
		}

		/// <summary>
		/// Stores the profiles ({"dsprofiles": {id: profile}, ...}) captured or changed in the browser.
		/// </summary>
		public void CommitChanges(string profilesJson)
		{
			lock (DSStore.Sync)
			{
				foreach (var profile in ((JObject)JObject.Parse(profilesJson)["dsprofiles"]).Properties())
				{
					DSStore.PutProfile(profile.Name, (JObject)profile.Value, DSStore.Profiles.ContainsKey(profile.Name));
				}
			}
			IsCancelled = false;
		}

		/// <summary>
		/// Policy text ("mix=0;minlen=8;maxlen=16") to {"pswpolicy": {"current": {...}}}.
		/// </summary>
		public void GetPolicyTextToPolicy(string policyText, out string policyJson)
		{
			var current = new JObject(new JProperty("mix", 0), new JProperty("minlen", 1), new JProperty("maxlen", 127));
			foreach (var pair in policyText.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=')))
			{
				current[pair[0].Trim()] = JToken.Parse(pair[1]);
			}
			policyJson = new JObject(new JProperty("pswpolicy", new JObject(new JProperty("current", current)))).ToString();
		}

		public void GetPolicyToPolicyText(string policyJson, out string policyText)
		{
			policyText = string.Join(";", ((JObject)JObject.Parse(policyJson)["pswpolicy"]["current"]).Properties()
				.Where(p => p.Value is JValue).Select(p => p.Name + "=" + p.Value.ToString(Newtonsoft.Json.Formatting.None)));
		}

		/// <summary>
		/// Checks the length of each password field's value against the field's policy:
		/// {"result": {isvalid, fields: [{index, isvalid, explain}]}}.
		/// </summary>
		public void ValidateProfile(string profileJson, out string result)
		{
			var fields = new JArray();
			foreach (var field in ((JObject)JObject.Parse(profileJson)["dsprofiles"]).Properties()
				.SelectMany(p => p.Value["fields"]).Where(f => (string)f["type"] == "p"))
			{
				string policyJson;
				GetPolicyTextToPolicy((string)field["policy"] ?? string.Empty, out policyJson);
				var policy = JObject.Parse(policyJson)["pswpolicy"]["current"];
				var length = ((string)field["value"] ?? string.Empty).Length;
				var isValid = length >= (int)policy["minlen"] && length <= (int)policy["maxlen"];
				fields.Add(new JObject(new JProperty("index", field["index"]), new JProperty("isvalid", isValid),
					new JProperty("explain", isValid ? string.Empty : "The password must have " + policy["minlen"] + " to " + policy["maxlen"] + " characters.")));
			}
			result = new JObject(new JProperty("result", new JObject(
				new JProperty("isvalid", fields.All(f => (bool)f["isvalid"])), new JProperty("fields", fields)))).ToString();
		}

		public void HighlightField(int fieldId)
		{
			HighlightedField = fieldId;
		}

		public void CancelOperation()
		{
			IsCancelled = true;
		}

		private static void Request(Action<DPUtt> raise)
		{
			DPUtt[] clients;
			lock (connected)
			{
				clients = connected.ToArray();
			}
			foreach (var client in clients)
			{
				raise(client);
			}
		}
	}
}
