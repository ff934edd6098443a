using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvdaTo;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using NorteNor.Interop.PasswordManager;
using Xunit;

namespace Security.Tests.PasswordManager
{
	[CollectionDefinition("PasswordManager", DisableParallelization = true)]
	public class PasswordManagerCollection
	{
	}

	/// <summary>
	/// Sets the engine stand-in's store up for a test: the backup plugin's registry entry, and a
	/// store holding the profiles "Mail" (group Work) and "Bank".
	/// </summary>
	internal static class PasswordManagerEngine
	{
		public const string MailId = "{11111111-0000-0000-0000-000000000001}";
		public const string BankId = "{11111111-0000-0000-0000-000000000002}";

		public static void Reset()
		{
			using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\NorteNor\DPPT\Plugins\UIElements\BackupRestore\{42F9948B-B690-4325-A073-63A8BF31FF32}"))
			{
				key.SetValue(string.Empty, "PasswordManagerBackup.dll");
			}
			DSStore.Clear();
			lock (DSStore.Sync)
			{
				DSStore.Profiles[MailId] = Profile("Mail", "https://mail.example.com/login", "Work", "alice", "secret1");
				DSStore.Profiles[BankId] = Profile("Bank", "https://bank.example.com/", string.Empty, "bob", "secret2");
				DSStore.Groups.Add("Work");
			}
		}

		public static JObject Profile(string name, string location, string group, string user, string password)
		{
			return JObject.Parse(@"{""profilename"":"""" ,""auxurl"":"""",""groupname"":"""",""canbelaunched"":true,""fields"":[
				{""index"":""1"",""type"":""t"",""disp"":""User"",""value"":"""",""accid"":1},
				{""index"":""2"",""type"":""p"",""disp"":""Password"",""value"":"""",""accid"":2,""hist"":[""old1""]}]}")
				.Also(p =>
				{
					p["profilename"] = name;
					p["auxurl"] = location;
					p["groupname"] = group;
					p["fields"][0]["value"] = user;
					p["fields"][1]["value"] = password;
				});
		}

		public static JObject Stored(string name)
		{
			lock (DSStore.Sync)
			{
				return DSStore.Profiles.Values.SingleOrDefault(p => (string)p["profilename"] == name);
			}
		}

		/// <summary>
		/// Waits for a change that the engine's events bring in on other threads.
		/// </summary>
		public static async Task Until(Func<bool> condition)
		{
			for (var i = 0; i < 200 && !Holds(condition); i++)
			{
				await Task.Delay(50);
			}
			Assert.True(Holds(condition));
		}

		public static async Task<PasswordManagerProvider> LoadedProvider()
		{
			var provider = new PasswordManagerProvider();
			await provider.LoadProfiles();
			return provider;
		}

		private static bool Holds(Func<bool> condition)
		{
			try
			{
				return condition();
			}
			catch (InvalidOperationException)
			{
				return false;
			}
		}

		private static T Also<T>(this T value, Action<T> action)
		{
			action(value);
			return value;
		}
	}
}
