// Stand-in for the engine's quick-launch COM server DPMiniDSLib.DPMiniDS, created as a .NET class:
// lists the launchable profiles of the engine stand-in's store and launches them.
using System;
using System.Linq;
using EvdaTo;
using Newtonsoft.Json.Linq;

namespace DPMiniDSLib
{
	public delegate void _IDPMiniDSEvents_OnOperationCompletedEventHandler(ulong operationId, string data);

	public delegate void _IDPMiniDSEvents_OnOperationFailedEventHandler(ulong operationId, string error);

	public class DPMiniDS
	{
		public event _IDPMiniDSEvents_OnOperationCompletedEventHandler OnOperationCompleted;

		public event _IDPMiniDSEvents_OnOperationFailedEventHandler OnOperationFailed;

		/// <summary>
		/// The quick-launch list: {"quicklinks": {id: profile}} of the profiles that can be launched.
		/// </summary>
		public ulong GetAllQL()
		{
			return Answer(() => DSStore.ProfilesJson("quicklinks",
				DSStore.Profiles.Where(p => p.Value["canbelaunched"]?.Value<bool>() != false)));
		}

		public ulong LaunchQL(string id)
		{
			return Answer(() => DSDashboard.Launch(id));
		}

		/// <summary>
		/// Tells the engine that the quick-launch list was closed; it holds nothing for it.
		/// </summary>
		public void MiniDSClosed()
		{
		}

		private ulong Answer(Func<string> work)
		{
			return DSStore.Answer(work, (id, data) => OnOperationCompleted?.Invoke(id, data), (id, error) => OnOperationFailed?.Invoke(id, error));
		}
	}
}
