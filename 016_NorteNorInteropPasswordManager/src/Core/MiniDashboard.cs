/*
 * Wraps a DPMiniDSLib.DPMiniDS core to list profiles and launch them. The constructor subscribes
 * the core to ServiceOperationManager and installs LaunchProfile as the shared launch action.
 * Dispose reverses both steps and calls MiniDSClosed. Errors are traced and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;

using PM = NorteNor.Interop.PasswordManager;
using C = NorteNor.Interop.PasswordManager.Core.Data;
using Newtonsoft.Json;

namespace NorteNor.Interop.PasswordManager.Core
{
	internal class MiniDashboard : IDisposable
	{
		private readonly DPMiniDSLib.DPMiniDS miniDashboardCore;
		private readonly JsonSerializerSettings serializerSettings;
		private bool disposedValue;

		public MiniDashboard()
			: this(new DPMiniDSLib.DPMiniDS())
		{ }

		public MiniDashboard(DPMiniDSLib.DPMiniDS miniDashboardCore)
		{
			if (miniDashboardCore == null)
				throw new ArgumentNullException("miniDashboardCore");

			this.miniDashboardCore = miniDashboardCore;
			// These converters let ResultList deserialize the query result into ProfileJson
			// objects.
			serializerSettings = new JsonSerializerSettings();
			serializerSettings.Converters.Add(new C.ProfileCollectionConverter());
			serializerSettings.Converters.Add(new C.WindowReferenceConverter());
			serializerSettings.Converters.Add(new C.ProfileConverter());
			serializerSettings.Converters.Add(new C.GroupCollectionConverter());

			ServiceOperationManager.Instance.Subscribe(miniDashboardCore);
			// The lambda captures this instance, so the shared launch action keeps it reachable
			// until Dispose clears it.
			ActionExtensions.SetLaunchAction((p) => LaunchProfile(p));
		}

		public async Task<IReadOnlyList<Profile>> GetProfiles()
		{
			try
			{
				CheckDisposed();
				IReadOnlyList<C.ProfileJson> profiles = await miniDashboardCore.GetAllQL().ResultList<C.ProfileJson>(serializerSettings);
				// ToList fixes the result as a snapshot, with each ProfileJson wrapped in a
				// ProfileMini.
				return profiles.Select(p => (Profile)new C.ProfileMini(p)).ToList().AsReadOnly();
			}
			catch (Exception ex)
			{
				DP.Trace.Error(ex);
				throw;
			}
		}

		public async Task LaunchProfile(Profile profile)
		{
			using (DP.Trace.Hdr(this))
			{
				// This check sits outside the try, so an ObjectDisposedException here is not
				// traced.
				CheckDisposed();
				try
				{
					if (profile == null)
						throw new ArgumentNullException("profile");

					// Only ProfileMini instances, as returned by GetProfiles, carry the Id that
					// LaunchQL needs.
					var miniProfile = profile as C.ProfileMini;
					if (miniProfile == null)
						throw new InvalidOperationException("Can not launch custom profile");

					await miniDashboardCore.LaunchQL(miniProfile.Id).Result();
				}
				catch (Exception ex)
				{
					DP.Trace.Error(ex);
					throw;
				}
			}
		}

		protected void CheckDisposed()
		{
			if (disposedValue)
				throw new ObjectDisposedException(GetType().ToString());
		}

		public void Dispose()
		{
			// Later calls do nothing because the flag is set once cleanup has run.
			if (!disposedValue)
			{
				miniDashboardCore.MiniDSClosed();
				ActionExtensions.SetLaunchAction(null);
				ServiceOperationManager.Instance.UnSubscribe(miniDashboardCore);
				disposedValue = true;
			}
		}
	}
}
