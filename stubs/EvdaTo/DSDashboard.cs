// Stand-in for the engine's dashboard COM server EvdaTo.DSDashboard (CLSID 28B9894A-8B6A-4A5B-B650-8B67B50BDD45),
// created as a .NET class. It works on the in-memory store (DSStore) from the JSON requests the client
// sends and answers through the operation events; the store's change events are passed on.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;

namespace EvdaTo
{
	public delegate void _IRalbeNiaEvents_ProfilesChangedEventHandler();

	public delegate void _IRalbeNiaEvents_OnSettingsChangedEventHandler();

	public delegate void _IRalbeNiaEvents_OnBrIntegrationUpdateEventHandler();

	public delegate void _IRalbeNiaEvents_OnOperationCompletedEventHandler(ulong operationId, string data);

	public delegate void _IRalbeNiaEvents_OnOperationFailedEventHandler(ulong operationId, string error);

	[Guid("28B9894A-8B6A-4A5B-B650-8B67B50BDD45")]
	public class DSDashboard
	{
		public DSDashboard()
		{
			DSStore.ProfilesChanged += () => ProfilesChanged?.Invoke();
			DSStore.SettingsChanged += () => OnSettingsChanged?.Invoke();
			DSStore.BrIntegrationUpdate += () => OnBrIntegrationUpdate?.Invoke();
		}

		public event _IRalbeNiaEvents_ProfilesChangedEventHandler ProfilesChanged;

		public event _IRalbeNiaEvents_OnSettingsChangedEventHandler OnSettingsChanged;

		public event _IRalbeNiaEvents_OnBrIntegrationUpdateEventHandler OnBrIntegrationUpdate;

		public event _IRalbeNiaEvents_OnOperationCompletedEventHandler OnOperationCompleted;

		public event _IRalbeNiaEvents_OnOperationFailedEventHandler OnOperationFailed;

		public ulong GetAllProfilesInfo()
		{
			return Answer(() => DSStore.ProfilesJson("dsprofiles", DSStore.Profiles));
		}

		/// <summary>
		/// The profiles without their fields.
		/// </summary>
		public ulong GetAllProfileHeaders()
		{
			return Answer(() => DSStore.ProfilesJson("dsprofiles", DSStore.Profiles.ToDictionary(
				p => p.Key, p => new JObject(p.Value.Properties().Where(i => i.Name != "fields")))));
		}

		public ulong GetProfile(string id)
		{
			return Answer(() => Found(id) ? DSStore.ProfilesJson("dsprofiles", DSStore.Profiles.Where(p => p.Key == id)) : null);
		}

		/// <summary>
		/// A new, not yet stored profile made from the given one.
		/// </summary>
		public ulong GetNewProfile(string id)
		{
			return Answer(() => Found(id) ? DSStore.ProfilesJson("dsprofiles", DSStore.Profiles.Where(p => p.Key == id)
				.ToDictionary(p => Guid.NewGuid().ToString("B"), p => p.Value)) : null);
		}

		public ulong Add(string json)
		{
			return Answer(() => Edit(json, true));
		}

		public ulong Update(string json)
		{
			return Answer(() => Edit(json, false));
		}

		/// <summary>
		/// Removes the profile (sent without its id, found by name and location), group or ignored site.
		/// </summary>
		public ulong Remove(string json)
		{
			return Answer(() =>
			{
				var request = DSStore.ParseRequest(json);
				if (request.Type == JTokenType.String)
				{
					var name = (string)request;
					DSStore.Groups.Remove(name);
					foreach (var profile in DSStore.Profiles.Values.Where(p => (string)p["groupname"] == name))
					{
						profile["groupname"] = string.Empty;
					}
				}
				else if (request["url"] != null)
				{
					DSStore.IgnoredUrls.Remove((string)request["url"]);
				}
				else
				{
					var id = DSStore.Profiles.First(p => (string)p.Value["profilename"] == (string)request["profilename"]
						&& (string)p.Value["auxurl"] == (string)request["auxurl"]).Key;
					DSStore.Profiles.Remove(id);
				}
				DSStore.OnProfilesChanged();
				return "{}";
			});
		}

		public ulong GetUnusedGroups()
		{
			return Answer(() => new JObject(new JProperty("unusedgrnames", new JArray(DSStore.Groups))).ToString());
		}

		public ulong GetIgnoredUrls()
		{
			return Answer(() => new JObject(new JProperty("ignoredurls", new JArray(DSStore.IgnoredUrls))).ToString());
		}

		public ulong GetNotifications()
		{
			return Answer(() => Notifications(DSStore.Notifications.Keys.ToArray()));
		}

		/// <summary>
		/// Stores browser states ("browser": {...}) or installs a browser's extension
		/// ({"installExtenstion": "browser"}).
		/// </summary>
		public ulong PerformNotificationAction(string json)
		{
			return Answer(() =>
			{
				var request = (JObject)DSStore.ParseRequest(json);
				var install = (string)request["installExtenstion"];
				if (install != null)
				{
					if (!DSStore.Notifications.ContainsKey(install))
					{
						DSStore.Notifications[install] = new JObject(new JProperty("path", string.Empty), new JProperty("shownotice", true));
					}
					DSStore.Notifications[install]["integration"] = true;
					DSStore.OnBrIntegrationUpdate();
					return Notifications(install);
				}
				foreach (var browser in request.Properties())
				{
					DSStore.Notifications[browser.Name] = (JObject)browser.Value;
				}
				DSStore.OnBrIntegrationUpdate();
				return Notifications(request.Properties().Select(p => p.Name).ToArray());
			});
		}

		/// <summary>
		/// Answers the requested settings ({"settings": {name: default}}) with the stored values.
		/// </summary>
		public ulong GetSettings(string json)
		{
			return Answer(() =>
			{
				var settings = new JObject();
				foreach (var setting in ((JObject)JObject.Parse(json)["settings"]).Properties())
				{
					JObject stored;
					settings.Add(setting.Name, DSStore.Settings.TryGetValue(setting.Name, out stored) ? stored : setting.Value);
				}
				return new JObject(new JProperty("settings", settings)).ToString();
			});
		}

		public ulong SetSettings(string json)
		{
			return Answer(() =>
			{
				var request = (JObject)DSStore.ParseRequest(json);
				foreach (var setting in request.Properties())
				{
					DSStore.Settings[setting.Name] = (JObject)setting.Value;
				}
				DSStore.OnSettingsChanged();
				return new JObject(new JProperty("settings", request)).ToString();
			});
		}

		public ulong LaunchQL(string id)
		{
			return Answer(() => Launch(id));
		}

		/// <summary>
		/// The engine authenticates the user before the password manager page is first shown; the
		/// stand-in has no user prompt and accepts.
		/// </summary>
		public ulong OnFirstShowPmPage()
		{
			return Answer(() => "{}");
		}

		/// <summary>
		/// The user identified by the given operation handle (kiosk mode) becomes the store's user.
		/// </summary>
		public ulong KioskUserIdentified2(uint operationHandle)
		{
			return Answer(() =>
			{
				DSStore.KioskUser = operationHandle;
				return "{}";
			});
		}

		/// <summary>
		/// Launches a stored profile that can be launched: the engine opens its location and logs in;
		/// the stand-in records it in <see cref="DSStore.Launched"/>.
		/// </summary>
		public static string Launch(string id)
		{
			if (Found(id) && DSStore.Profiles[id]["canbelaunched"]?.Value<bool>() == false)
			{
				throw new InvalidOperationException("0x80004005: profile " + id + " can not be launched.");
			}
			DSStore.Launched.Add(id);
			return "{}";
		}

		private static bool Found(string id)
		{
			if (id == null || !DSStore.Profiles.ContainsKey(id))
			{
				throw new InvalidOperationException("0x80070490: profile " + id + " not found.");
			}
			return true;
		}

		private static string Edit(string json, bool isAdd)
		{
			var request = DSStore.ParseRequest(json);
			if (request.Type == JTokenType.String)
			{
				// A group: the request holds its name only.
				if (!DSStore.Groups.Contains((string)request))
				{
					DSStore.Groups.Add((string)request);
				}
				DSStore.OnProfilesChanged();
				return new JObject(new JProperty("unusedgrnames", new JArray(request))).ToString();
			}
			if (request["url"] != null)
			{
				if (!DSStore.IgnoredUrls.Contains((string)request["url"]))
				{
					DSStore.IgnoredUrls.Add((string)request["url"]);
				}
				DSStore.OnProfilesChanged();
				return new JObject(new JProperty("ignoredurls", new JArray(request["url"]))).ToString();
			}
			var profile = ((JObject)request).Properties().Single();
			var id = DSStore.PutProfile(profile.Name, (JObject)profile.Value, !isAdd);
			return DSStore.ProfilesJson("dsprofiles", DSStore.Profiles.Where(p => p.Key == id));
		}

		private static string Notifications(params string[] browsers)
		{
			return new JObject(new JProperty("notifications", new JObject(browsers.Select(b => new JProperty(b, DSStore.Notifications[b]))))).ToString();
		}

		private ulong Answer(Func<string> work)
		{
			return DSStore.Answer(work, (id, data) => OnOperationCompleted?.Invoke(id, data), (id, error) => OnOperationFailed?.Invoke(id, error));
		}
	}
}
