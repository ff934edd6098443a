// Stand-in for the engine's browser importer COM server PrireVia.DpImporter, created as a .NET class.
// The browsers' own password stores are outside code too: they are kept in BrowserStores (filled by
// whoever plays the browser). An import reads a store's profiles, asking for the store's password
// when it has one, and copies the chosen profiles into the engine stand-in's store.
using System;
using System.Collections.Generic;
using System.Linq;
using EvdaTo;
using Newtonsoft.Json.Linq;

namespace PrireVia
{
	public delegate void _IDpImporterEvents_OnPasswordRequestedEventHandler();

	public delegate void _IDpImporterEvents_OnOperationCompletedEventHandler(ulong operationId, string data);

	public delegate void _IDpImporterEvents_OnOperationFailedEventHandler(ulong operationId, string error);

	/// <summary>
	/// A browser's password store: id ("chrome", "firefox", "ie", "me"), name, path, password
	/// (null when it has none) and its profiles by id.
	/// </summary>
	public class BrowserStore
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string Path { get; set; }
		public string Password { get; set; }
		public Dictionary<string, JObject> Profiles { get; } = new Dictionary<string, JObject>();
	}

	public class DpImporter
	{
		public static readonly List<BrowserStore> BrowserStores = new List<BrowserStore>();

		private BrowserStore importing;
		private ulong passwordOperationId;

		public event _IDpImporterEvents_OnPasswordRequestedEventHandler OnPasswordRequested;

		public event _IDpImporterEvents_OnOperationCompletedEventHandler OnOperationCompleted;

		public event _IDpImporterEvents_OnOperationFailedEventHandler OnOperationFailed;

		/// <summary>
		/// The browsers that can be imported from: {"importers": [{id, name, url}]}.
		/// </summary>
		public string ImporterTypes()
		{
			return new JObject(new JProperty("importers", new JArray(BrowserStores.Select(b =>
				new JObject(new JProperty("id", b.Id), new JProperty("name", b.Name), new JProperty("url", b.Path)))))).ToString();
		}

		/// <summary>
		/// Reads the profiles of a browser; a store with a password asks for it first
		/// (OnPasswordRequested) and is read once SendPassword gives it.
		/// </summary>
		public ulong GetProfiles(string id)
		{
			importing = BrowserStores.First(b => b.Id == id);
			if (importing.Password == null)
			{
				return Answer(DSStore.NextOperationId(), ReadProfiles);
			}
			passwordOperationId = DSStore.NextOperationId();
			OnPasswordRequested?.Invoke();
			return passwordOperationId;
		}

		public void SendPassword(string password)
		{
			var store = importing;
			Answer(passwordOperationId, () => password == store.Password ? ReadProfiles() : null);
		}

		/// <summary>
		/// Copies the chosen profiles ({"profileids": [...]}) into the engine's store.
		/// </summary>
		public ulong CompleteImport(string json)
		{
			var store = importing;
			return Answer(DSStore.NextOperationId(), () =>
			{
				foreach (var id in JObject.Parse(json)["profileids"].Values<string>())
				{
					DSStore.PutProfile(null, (JObject)store.Profiles[id].DeepClone(), false);
				}
				importing = null;
				return "{}";
			});
		}

		public void CancelImport()
		{
			importing = null;
		}

		private string ReadProfiles()
		{
			return DSStore.ProfilesJson("dsprofiles", importing.Profiles);
		}

		private ulong Answer(ulong operationId, Func<string> work)
		{
			return DSStore.Answer(operationId, () =>
			{
				var result = work();
				if (result == null)
				{
					throw new UnauthorizedAccessException("0x8007052B: wrong password.");
				}
				return result;
			}, (id, data) => OnOperationCompleted?.Invoke(id, data), (id, error) => OnOperationFailed?.Invoke(id, error));
		}
	}
}
