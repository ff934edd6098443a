// Stand-in for the backup/restore helper COM server DPBackupRestoreHelperLib.DPBackupRestore, created
// as a .NET class. It backs plugins up to one file protected by a password and restores them; the only
// plugin here is the password manager, whose data is the engine stand-in's store (EvdaTo.DSStore).
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using EvdaTo;
using Newtonsoft.Json.Linq;

namespace DPBackupRestoreHelperLib
{
	[Guid("3E900FB2-3CD7-4B8A-B05E-E8C49B74AC68")]
	public class DPBackupRestore
	{
		private JArray readPlugins;

		/// <summary>
		/// Writes the plugins' data to the file, encrypted with a key made from the password.
		/// </summary>
		public void BackupPlugins(string[] pluginIds, string[] pluginPaths, string filePath, string password, uint operationHandle)
		{
			var plugins = new JArray(pluginIds.Select((id, i) => new JObject(
				new JProperty("id", id),
				new JProperty("name", Path.GetFileNameWithoutExtension(pluginPaths[i])),
				new JProperty("data", DSStore.Export()))));
			var salt = new byte[16];
			using (var random = RandomNumberGenerator.Create())
			{
				random.GetBytes(salt);
			}
			using (var aes = CreateAes(password, salt))
			using (var file = File.Create(filePath))
			{
				file.Write(salt, 0, salt.Length);
				file.Write(aes.IV, 0, aes.IV.Length);
				using (var crypto = new CryptoStream(file, aes.CreateEncryptor(), CryptoStreamMode.Write))
				{
					var data = Encoding.UTF8.GetBytes(plugins.ToString());
					crypto.Write(data, 0, data.Length);
				}
			}
		}

		/// <summary>
		/// Reads a backup file: the ids, names and installed state of its plugins; all three stay
		/// null when the file can not be read with the password.
		/// </summary>
		public void ReadBackupFile(string filePath, string password, out object guids, out object names, out object installed)
		{
			guids = names = installed = null;
			try
			{
				var content = File.ReadAllBytes(filePath);
				using (var aes = CreateAes(password, content.Take(16).ToArray()))
				{
					aes.IV = content.Skip(16).Take(16).ToArray();
					var data = aes.CreateDecryptor().TransformFinalBlock(content, 32, content.Length - 32);
					readPlugins = JArray.Parse(Encoding.UTF8.GetString(data));
				}
			}
			catch (Exception ex) when (ex is CryptographicException || ex is Newtonsoft.Json.JsonException || ex is IOException)
			{
				return;
			}
			guids = readPlugins.Select(p => (string)p["id"]).ToArray();
			names = readPlugins.Select(p => (string)p["name"]).ToArray();
			installed = readPlugins.Select(p => true).ToArray();
		}

		/// <summary>
		/// Restores the given plugins from the file read last.
		/// </summary>
		public void RestorePlugins(string[] pluginIds)
		{
			foreach (var plugin in readPlugins.Where(p => pluginIds.Contains((string)p["id"])))
			{
				DSStore.Import((JObject)plugin["data"]);
			}
		}

		private static Aes CreateAes(string password, byte[] salt)
		{
			var aes = Aes.Create();
			using (var key = new Rfc2898DeriveBytes(password, salt, 10000))
			{
				aes.Key = key.GetBytes(32);
			}
			return aes;
		}
	}
}
