using System;
using System.Linq;
using System.Threading.Tasks;
using EvdaTo;
using NorteNor.Interop.PasswordManager;
using Xunit;
using static Security.Tests.PasswordManager.PasswordManagerEngine;
using static Security.Tests.Wait;

namespace Security.Tests.PasswordManager
{
	[Collection("PasswordManager")]
	public class PasswordManagerProviderTests
	{
		public PasswordManagerProviderTests()
		{
			Reset();
		}

		[Fact]
		public void LoadProfiles_ReadsTheDashboardsProfilesAndGroups() => UiThread.Run(async () =>
		{
			var provider = await LoadedProvider();
			var mail = provider.Profiles.Single(p => p.Name == "Mail");
			Assert.Equal(2, provider.Profiles.Count);
			Assert.Equal("alice", mail.UserName);
			Assert.True(mail.IsWeb && mail.CanLaunch);
			Assert.Same(provider.Groups.Single(g => g.Name == "Work"), mail.Group);
			Assert.Equal("secret1", ((PasswordField)mail.Fields[1]).Value);
			Assert.Equal(new object[] { "old1" }, ((PasswordField)mail.Fields[1]).History);
		});

		[Fact]
		public void AddOperation_StoresACopyOfAProfile() => UiThread.Run(async () =>
		{
			var provider = await LoadedProvider();
			var copy = provider.Profiles.Single(p => p.Name == "Bank").Clone();
			using (var operation = await provider.GetAddOperation(copy))
			{
				copy.Name = "Bank 2";
				await operation.Commit();
			}

			Assert.Equal("bob", (string)Stored("Bank 2")["fields"][0]["value"]);
			await Until(() => provider.Profiles.Count == 3 && provider.Profiles.Any(p => p.Name == "Bank 2"));
			await Assert.ThrowsAsync<InvalidOperationException>(() => provider.GetAddOperation(provider.Profiles[0]));
		});

		[Fact]
		public void EditOperation_RollbackLeavesTheProfileAndCommitStoresTheChanges() => UiThread.Run(async () =>
		{
			var provider = await LoadedProvider();
			var mail = provider.Profiles.Single(p => p.Name == "Mail");
			using (var operation = await provider.GetEditOperation(mail))
			{
				mail.Name = "Other";
				mail.Group = null;
				operation.Rollback();
			}
			Assert.Equal("Mail", mail.Name);
			Assert.Equal("Work", mail.Group.Name);

			using (var operation = await provider.GetEditOperation(mail))
			{
				mail.Name = "Webmail";
				((PasswordField)mail.Fields[1]).Value = "changed";
				await operation.Commit();
			}
			Assert.Equal("changed", (string)Stored("Webmail")["fields"][1]["value"]);
			Assert.Null(Stored("Other"));
		});

		[Fact]
		public void RemoveOperation_RemovesTheProfileFromTheStoreAndTheCollection() => UiThread.Run(async () =>
		{
			var provider = await LoadedProvider();
			using (var operation = await provider.GetRemoveOperation(provider.Profiles.Single(p => p.Name == "Bank")))
			{
				await operation.Commit();
			}
			Assert.Null(Stored("Bank"));
			await Until(() => provider.Profiles.Select(p => p.Name).SequenceEqual(new[] { "Mail" }));
		});

		[Fact]
		public void EngineChange_IsMergedIntoTheCollectionsInPlace() => UiThread.Run(async () =>
		{
			var provider = await LoadedProvider();
			var mail = provider.Profiles.Single(p => p.Name == "Mail");
			lock (DSStore.Sync)
			{
				DSStore.Profiles[MailId]["profilename"] = "Mail (renamed)";
				DSStore.Profiles.Remove(BankId);
				DSStore.IgnoredUrls.Add("https://ads.example.com/");
			}
			DSStore.OnProfilesChanged();

			await Until(() => provider.Profiles.Count == 1 && mail.Name == "Mail (renamed)" && provider.IgnoredUris.Count == 1);
			Assert.Same(mail, provider.Profiles[0]);
		});

		[Fact]
		public void Settings_AreReadAndWritten() => UiThread.Run(async () =>
		{
			lock (DSStore.Sync)
			{
				DSStore.Settings["PwmPolicyMinimumPasswordLength"] = Newtonsoft.Json.Linq.JObject.Parse(@"{""type"":""i"",""show"":true,""enable"":true,""value"":12}");
			}
			var provider = Owned(new PasswordManagerProvider());
			await provider.Initialize();
			var length = provider.Settings.Single(s => s.Name == SettingsParameterName.PwmPolicyMinimumPasswordLength);
			Assert.Equal(12L, length.Value);
			Assert.Equal(false, provider.Settings.Single(s => s.Name == SettingsParameterName.PwmPolicyRequireSpecialCharacters).Value);

			using (var operation = await provider.GetEditOperation(length))
			{
				length.Value = 14;
				await operation.Commit();
			}
			Assert.Equal(14, (int)DSStore.Settings["PwmPolicyMinimumPasswordLength"]["value"]);
		});

		[Fact]
		public void IgnoredSite_IsAddedAndRemoved() => UiThread.Run(async () =>
		{
			var provider = Owned(new PasswordManagerProvider());
			await provider.Initialize();
			var site = DataObject.Factory.CreateNew<IgnoredUri>();
			site.Uri = "https://ads.example.com/";
			using (var operation = await provider.GetAddOperation(site))
			{
				await operation.Commit();
			}
			Assert.Contains("https://ads.example.com/", DSStore.IgnoredUrls);
			await Until(() => provider.IgnoredUris.Single().Uri == "https://ads.example.com/");
			await Unlocked();

			using (var operation = await provider.GetRemoveOperation(provider.IgnoredUris[0]))
			{
				await operation.Commit();
			}
			Assert.Empty(DSStore.IgnoredUrls);
			await Until(() => provider.IgnoredUris.Count == 0);
		});

		[Fact]
		public void Launch_LaunchesTheProfileThroughTheDashboard() => UiThread.Run(async () =>
		{
			var provider = await LoadedProvider();
			await provider.Profiles.Single(p => p.Name == "Bank").Launch();
			Assert.Equal(new[] { BankId }, DSStore.Launched);
		});

		[Fact]
		public void Operation_WhileTheManagerIsLocked_IsRefused() => UiThread.Run(async () =>
		{
			var provider = await LoadedProvider();
			using (await provider.GetEditOperation(provider.Profiles[0]))
			{
				await Assert.ThrowsAsync<PasswordManagerLockedException>(() => provider.GetEditOperation(provider.Profiles[1]));
			}
			using (var operation = await provider.GetEditOperation(provider.Profiles[1]))
			{
				operation.Rollback();
			}
		});

		[Fact]
		public void EngineFailure_ReachesTheCallerWithItsHResult() => UiThread.Run(async () =>
		{
			var provider = await LoadedProvider();
			var bank = provider.Profiles.Single(p => p.Name == "Bank");
			lock (DSStore.Sync)
			{
				DSStore.Profiles.Remove(BankId);
			}
			var error = await Assert.ThrowsAsync<PasswordManagerOperationException>(() => bank.Launch());
			Assert.Equal(unchecked((int)0x80070490), error.HResult);
		});

		[Fact]
		public void CustomAndUncreatableObjects_AreRefused() => UiThread.Run(async () =>
		{
			var provider = await LoadedProvider();
			Assert.Throws<InvalidOperationException>(() => DataObject.Factory.CreateNew<Profile>());
			await Assert.ThrowsAsync<InvalidOperationException>(() => provider.GetAddOperation(new Group { Name = "Home" }));
		});

		[Fact]
		public void BrowserIntegration_IsInstalledAndEdited() => UiThread.Run(async () =>
		{
			lock (DSStore.Sync)
			{
				DSStore.Notifications["chrome"] = Newtonsoft.Json.Linq.JObject.Parse(@"{""path"":""/opt/chrome/chrome"",""integration"":false,""shownotice"":true}");
			}
			var provider = Owned(new PasswordManagerProvider());
			await provider.Initialize();
			var chrome = provider.BrowserIntegrations.Single();
			Assert.Equal(BrowserType.Chrome, chrome.Browser);

			await provider.InstallExtension(BrowserType.Chrome);
			await Until(() => chrome.IsIntegrated);
			await Unlocked();

			using (var operation = await provider.GetEditOperation(chrome))
			{
				chrome.IsNotificationsEnabled = false;
				await operation.Commit();
			}
			Assert.False((bool)DSStore.Notifications["chrome"]["shownotice"]);
			Assert.True(chrome.IsIntegrated);
		});

		[Fact]
		public void Group_IsAddedAndRemovedFromItsProfiles() => UiThread.Run(async () =>
		{
			var provider = await LoadedProvider();
			var home = Group.CreateNew();
			home.Name = "Home";
			using (var operation = await provider.GetAddOperation(home))
			{
				await operation.Commit();
			}
			Assert.Contains("Home", DSStore.Groups);
			await Until(() => provider.Groups.Any(g => g.Name == "Home"));
			await Unlocked();

			var mail = provider.Profiles.Single(p => p.Name == "Mail");
			using (var operation = await provider.GetRemoveOperation(mail.Group))
			{
				await operation.Commit();
			}
			Assert.Null(mail.Group);
			Assert.Equal(string.Empty, (string)Stored("Mail")["groupname"]);
			Assert.DoesNotContain("Work", DSStore.Groups);
		});

		[Fact]
		public void CountsAndKioskUser_ComeFromTheEngine() => UiThread.Run(async () =>
		{
			lock (DSStore.Sync)
			{
				DSStore.Profiles[BankId]["iscompromised"] = true;
			}
			var provider = Owned(new PasswordManagerProvider());
			Assert.Throws<ArgumentOutOfRangeException>(() => provider.SetKioskUser(0));
			provider.SetKioskUser(5);

			Assert.Equal(1, await provider.GetCompromisedProfilesCount());
			Assert.False(await provider.IsProfilesEmpty());
			Assert.Equal(5u, DSStore.KioskUser);
			Assert.Throws<InvalidOperationException>(() => provider.SetKioskUser(6));
		});
	}
}
