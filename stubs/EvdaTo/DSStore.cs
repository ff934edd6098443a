// Stand-in for the password-manager engine's store (the native "agent" behind the EvdaTo, DPMiniDSLib,
// DPUttLib, PrireVia and backup COM servers). It keeps the user's profiles, groups, ignored sites,
// browser states and settings in memory for this process, in the engine's JSON shapes, and answers
// calls the way the engine does: an operation id at once, the result or the error later through the
// server's OnOperationCompleted / OnOperationFailed events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace EvdaTo
{
	public static class DSStore
	{
		public static readonly object Sync = new object();

		/// <summary>Profile bodies by profile id.</summary>
		public static readonly Dictionary<string, JObject> Profiles = new Dictionary<string, JObject>();

		public static readonly List<string> Groups = new List<string>();

		public static readonly List<string> IgnoredUrls = new List<string>();

		/// <summary>Browser states ({path, integration, shownotice}) by browser key.</summary>
		public static readonly Dictionary<string, JObject> Notifications = new Dictionary<string, JObject>();

		/// <summary>Settings ({type, show, enable, value}) by setting name.</summary>
		public static readonly Dictionary<string, JObject> Settings = new Dictionary<string, JObject>();

		/// <summary>Operation handle of the user identified in kiosk mode (0 for none).</summary>
		public static uint KioskUser;

		/// <summary>Ids of the profiles launched, in order.</summary>
		public static readonly List<string> Launched = new List<string>();

		private static long lastOperationId;

		public static event Action ProfilesChanged;

		public static event Action SettingsChanged;

		public static event Action BrIntegrationUpdate;

		public static void Clear()
		{
			lock (Sync)
			{
				Profiles.Clear();
				Groups.Clear();
				IgnoredUrls.Clear();
				Notifications.Clear();
				Settings.Clear();
				Launched.Clear();
				KioskUser = 0;
			}
		}

		/// <summary>
		/// Runs an engine call: returns its operation id; the work runs on another thread and its
		/// result or error is handed to the server's events.
		/// </summary>
		public static ulong Answer(Func<string> work, Action<ulong, string> completed, Action<ulong, string> failed)
		{
			return Answer(NextOperationId(), work, completed, failed);
		}

		public static ulong NextOperationId()
		{
			return (ulong)Interlocked.Increment(ref lastOperationId);
		}

		/// <summary>
		/// Answers an operation whose id was handed out before.
		/// </summary>
		public static ulong Answer(ulong id, Func<string> work, Action<ulong, string> completed, Action<ulong, string> failed)
		{
			ThreadPool.QueueUserWorkItem(_ =>
			{
				string result;
				try
				{
					lock (Sync)
					{
						result = work();
					}
				}
				catch (Exception ex)
				{
					failed(id, ex.Message);
					return;
				}
				completed(id, result);
			});
			return id;
		}

		public static void OnProfilesChanged()
		{
			Raise(ProfilesChanged);
		}

		public static void OnSettingsChanged()
		{
			Raise(SettingsChanged);
		}

		public static void OnBrIntegrationUpdate()
		{
			Raise(BrIntegrationUpdate);
		}

		private static void Raise(Action handler)
		{
			handler?.Invoke();
		}

		/// <summary>
		/// Stores a profile body under its id (a new id when it has none or an unknown id is not
		/// allowed) and keeps its group in the group list.
		/// </summary>
		public static string PutProfile(string id, JObject body, bool mustExist)
		{
			if (mustExist && (id == null || !Profiles.ContainsKey(id)))
			{
				throw new InvalidOperationException("0x80070490: profile " + id + " not found.");
			}
			if (string.IsNullOrEmpty(id) || (!mustExist && Profiles.ContainsKey(id)))
			{
				id = Guid.NewGuid().ToString("B");
			}
			Profiles[id] = body;
			var group = (string)body["groupname"];
			if (!string.IsNullOrWhiteSpace(group) && !Groups.Contains(group))
			{
				Groups.Add(group);
			}
			OnProfilesChanged();
			return id;
		}

		/// <summary>
		/// The {"dsprofiles": {id: profile}} answer for the given profiles.
		/// </summary>
		public static string ProfilesJson(string container, IEnumerable<KeyValuePair<string, JObject>> profiles)
		{
			var list = new JObject();
			foreach (var profile in profiles)
			{
				list.Add(profile.Key, profile.Value.DeepClone());
			}
			return new JObject(new JProperty(container, list)).ToString();
		}

		/// <summary>
		/// Reads a request that is a JSON value, or one or more "name": value pairs without braces.
		/// </summary>
		public static JToken ParseRequest(string json)
		{
			try
			{
				return JToken.Parse(json);
			}
			catch (Newtonsoft.Json.JsonReaderException)
			{
				return JObject.Parse("{" + json + "}");
			}
		}

		/// <summary>
		/// The whole store as one JSON object (the password manager's backup data).
		/// </summary>
		public static JObject Export()
		{
			lock (Sync)
			{
				return new JObject(
					new JProperty("profiles", JObject.FromObject(Profiles)),
					new JProperty("groups", new JArray(Groups)),
					new JProperty("ignoredurls", new JArray(IgnoredUrls)),
					new JProperty("notifications", JObject.FromObject(Notifications)),
					new JProperty("settings", JObject.FromObject(Settings)));
			}
		}

		public static void Import(JObject data)
		{
			lock (Sync)
			{
				Profiles.Clear();
				Groups.Clear();
				IgnoredUrls.Clear();
				Notifications.Clear();
				Settings.Clear();
				foreach (var p in ((JObject)data["profiles"]).Properties())
				{
					Profiles[p.Name] = (JObject)p.Value;
				}
				Groups.AddRange(data["groups"].Values<string>());
				IgnoredUrls.AddRange(data["ignoredurls"].Values<string>());
				foreach (var p in ((JObject)data["notifications"]).Properties())
				{
					Notifications[p.Name] = (JObject)p.Value;
				}
				foreach (var p in ((JObject)data["settings"]).Properties())
				{
					Settings[p.Name] = (JObject)p.Value;
				}
			}
			OnProfilesChanged();
			OnSettingsChanged();
		}
	}
}
