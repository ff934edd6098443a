using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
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
	/// The console's UI thread: one thread running the posted work in order, on which the password
	/// manager raises its changes and the tests run.
	/// </summary>
	internal sealed class UiThread : SynchronizationContext
	{
		private static readonly UiThread instance = new UiThread();
		private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		private readonly List<IDisposable> owned = new List<IDisposable>();
		private int lastRun;

		private UiThread()
		{
			new Thread(() =>
			{
				SetSynchronizationContext(this);
				foreach (var action in queue.GetConsumingEnumerable())
				{
					action();
					lastRun = Environment.TickCount;
				}
			}) { IsBackground = true }.Start();
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			queue.Add(() => d(state));
		}

		/// <summary>
		/// Keeps an object of the test until the work the test started has come to rest.
		/// </summary>
		public static T Own<T>(T disposable) where T : IDisposable
		{
			instance.owned.Add(disposable);
			return disposable;
		}

		/// <summary>
		/// Runs a test on the UI thread, lets the work it started there come to rest, then disposes
		/// the test's objects.
		/// </summary>
		public static void Run(Func<Task> test)
		{
			var started = new TaskCompletionSource<Task>();
			instance.Post(_ => started.SetResult(test()), null);
			try
			{
				started.Task.Result.GetAwaiter().GetResult();
			}
			finally
			{
				for (var i = 0; i < 50 && (instance.queue.Count > 0 || Environment.TickCount - instance.lastRun < 300); i++)
				{
					Thread.Sleep(100);
				}
				var disposed = new TaskCompletionSource<int>();
				instance.Post(_ =>
				{
					instance.owned.ForEach(o => o.Dispose());
					instance.owned.Clear();
					disposed.SetResult(0);
				}, null);
				disposed.Task.Wait();
			}
		}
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
		/// Waits until the password manager's process-wide lock is free (the reload that an engine
		/// change started holds it until done).
		/// </summary>
		public static Task Unlocked()
		{
			return Task.Run(() =>
			{
				using (var locker = new EventWaitHandle(true, EventResetMode.AutoReset, "NorteNor.DDP.PasswordManager_4646405C-3E67-42EE-9F40-2AB9EF0B9C47"))
				{
					Assert.True(locker.WaitOne(TimeSpan.FromSeconds(10)));
					locker.Set();
				}
			});
		}

		public static T Owned<T>(T disposable) where T : IDisposable
		{
			return UiThread.Own(disposable);
		}

		public static async Task<PasswordManagerProvider> LoadedProvider()
		{
			var provider = Owned(new PasswordManagerProvider());
			await provider.LoadProfiles();
			return provider;
		}

		private static T Also<T>(this T value, Action<T> action)
		{
			action(value);
			return value;
		}
	}
}
