using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DPUttLib;
using EvdaTo;
using NorteNor.Interop.PasswordManager;
using Xunit;
using static Security.Tests.PasswordManager.PasswordManagerEngine;
using static Security.Tests.Wait;

namespace Security.Tests.PasswordManager
{
	[Collection("PasswordManager")]
	public class PasswordManagerActionsProviderTests
	{
		// One provider for the process: every one listens to the form capture's requests.
		private static readonly Lazy<PasswordManagerActionsProvider> actions = new Lazy<PasswordManagerActionsProvider>(() =>
		{
			var provider = new PasswordManagerActionsProvider();
			provider.Initialize<Handler>();
			return provider;
		});

		public PasswordManagerActionsProviderTests()
		{
			Reset();
			Handler.Error = null;
		}

		[Fact]
		public void ShowProfiles_ShowsTheQuickLaunchListAndLaunchesFromIt() => UiThread.Run(async () =>
		{
			IReadOnlyList<Profile> shown = null;
			Handler.Show = profiles =>
			{
				shown = profiles;
				profiles.Single(p => p.Name == "Mail").Launch();
			};

			actions.Value.ShowProfiles();

			await Until(() => DSStore.Launched.Contains(MailId));
			Assert.Equal(new[] { "Bank", "Mail" }, shown.Select(p => p.Name).OrderBy(n => n));
		});

		[Fact]
		public void CapturedProfile_IsAddedThroughTheHandler_AndAnEditRolledBackIsCancelled() => UiThread.Run(async () =>
		{
			var captured = Profile("Forum", "https://forum.example.com/", string.Empty, "dave", "pw5");
			Handler.Add = (operation, profile) =>
			{
				profile.Fields[1].Highlight(true);
				((TextField)profile.Fields[0]).Value = "dave2";
				operation.Commit().Wait();
			};
			actions.Value.ToString();
			DPUtt.RequestEditProfile(DSStore.ProfilesJson("dsprofiles", new Dictionary<string, Newtonsoft.Json.Linq.JObject> { ["{forum}"] = captured }), true);

			await Until(() => Stored("Forum") != null);
			Assert.Equal("dave2", (string)Stored("Forum")["fields"][0]["value"]);
			Assert.Equal(2, DPUtt.HighlightedField);

			Handler.Edit = (operation, profile) =>
			{
				profile.Name = "Forum 2";
				operation.Rollback();
			};
			DPUtt.RequestEditProfile(DSStore.ProfilesJson("dsprofiles", DSStore.Profiles.Where(p => p.Key == "{forum}")), false);
			await Until(() => DPUtt.IsCancelled);
			Assert.Null(Stored("Forum 2"));
		});

		[Fact]
		public void UnreadableRequest_IsShownAsAnError() => UiThread.Run(async () =>
		{
			actions.Value.ToString();
			DPUtt.RequestEditProfile("{\"dsprofiles\":{}}", true);
			await Until(() => Handler.Error is InvalidOperationException);
		});

		public class Handler : IPasswordManagerActionsHandler
		{
			public static Action<IReadOnlyList<Profile>> Show;
			public static Action<IPasswordManagerOperation, Profile> Add;
			public static Action<IPasswordManagerOperation, Profile> Edit;
			public static Exception Error;

			public void ShowProfiles(IReadOnlyList<Profile> profiles)
			{
				Show(profiles);
			}

			public void ShowError(Exception exception)
			{
				Error = exception;
			}

			public void AddProfile(IPasswordManagerOperation operation, Profile profile)
			{
				Add(operation, profile);
			}

			public void EditProfile(IPasswordManagerOperation operation, Profile profile)
			{
				Edit(operation, profile);
			}
		}
	}
}
