using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using EvdaTo;
using NorteNor.Interop.PasswordManager;
using PrireVia;
using Xunit;
using static Security.Tests.InteropCore.InteropStore;
using static Security.Tests.PasswordManager.PasswordManagerEngine;
using static Security.Tests.Wait;

namespace Security.Tests.PasswordManager
{
	[Collection("PasswordManager")]
	public class ImportAndBackupTests
	{
		public ImportAndBackupTests()
		{
			Reset();
			var chrome = new BrowserStore { Id = "chrome", Name = "Google Chrome", Path = "/opt/chrome/chrome", Password = "master" };
			chrome.Profiles["c1"] = Profile("Shop", "https://shop.example.com/", string.Empty, "carol", "pw3");
			chrome.Profiles["c2"] = Profile("News", "https://news.example.com/", string.Empty, "carol", "pw4");
			DpImporter.BrowserStores.Clear();
			DpImporter.BrowserStores.Add(chrome);
		}

		[Fact]
		public void Import_CopiesTheSelectedProfilesOfABrowser() => UiThread.Run(async () =>
		{
			var provider = await LoadedProvider();
			var importProvider = Owned(new ImportProvider());
			await importProvider.Initialize();
			var source = importProvider.ImportSources.Single();
			Assert.Equal(BrowserType.Chrome, source.Browser);

			using (var scope = await importProvider.GetImportScope(source))
			{
				Assert.True(scope.IsPasswordRequired);
				await scope.LoadImportProfiles(Secure("master"));
				scope.ImportProfiles.Single(p => p.Profile.Name == "Shop").IsSelected = true;
				await scope.Commit();
			}

			Assert.Equal("carol", (string)Stored("Shop")["fields"][0]["value"]);
			Assert.Null(Stored("News"));
			await Until(() => provider.Profiles.Any(p => p.Name == "Shop"));
		});

		[Fact]
		public void Import_WithoutOrWithAWrongPassword_Fails() => UiThread.Run(async () =>
		{
			var importProvider = Owned(new ImportProvider());
			await Assert.ThrowsAsync<InvalidOperationException>(() => importProvider.GetImportScope(new ImportSource()));
			await importProvider.Initialize();
			using (var scope = await importProvider.GetImportScope(importProvider.ImportSources[0]))
			{
				await Assert.ThrowsAsync<InvalidOperationException>(() => scope.LoadImportProfiles());
				var error = await Assert.ThrowsAsync<PasswordManagerOperationException>(() => scope.LoadImportProfiles(Secure("guess")));
				Assert.Equal(unchecked((int)0x8007052B), error.HResult);
			}
		});

		[Fact]
		public void BackupAndRestore_BringTheDataBack() => UiThread.Run(async () =>
		{
			var file = Path.GetTempFileName();
			try
			{
				var provider = await LoadedProvider();
				await provider.Backup(7, file, Secure("backup pw"));
				lock (DSStore.Sync)
				{
					DSStore.Profiles.Remove(BankId);
				}
				DSStore.OnProfilesChanged();
				await Until(() => provider.Profiles.Count == 1);

				await provider.Restore(7, file, Secure("backup pw"));

				Assert.NotNull(Stored("Bank"));
				await Until(() => provider.Profiles.Count == 2 && provider.Profiles.Any(p => p.Name == "Bank"));
			}
			finally
			{
				File.Delete(file);
			}
		});

		[Fact]
		public void Restore_WithAWrongPasswordOrNoHandle_IsRefused() => UiThread.Run(async () =>
		{
			var file = Path.GetTempFileName();
			try
			{
				var provider = await LoadedProvider();
				await provider.Backup(7, file, Secure("backup pw"));
				await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => provider.Backup(0, file, Secure("backup pw")));
				await Assert.ThrowsAsync<COMException>(() => provider.Restore(7, file, Secure("wrong")));
				Assert.NotNull(Stored("Bank"));
			}
			finally
			{
				File.Delete(file);
			}
		});
	}
}
