/*
 * Backs up and restores one plugin's data through a COM helper, given a caller-supplied operation
 * handle, file path and password. The constructor looks up the plugin's path in the registry under
 * the fixed plugin id and refuses to build the service if none is found. Backup hands that id and
 * path to the helper in one step. Restore first reads the backup file's plugin list with one
 * helper instance, checks it contains this id, and only then asks that same instance to restore.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;
using NorteNor.Interop.PasswordManager.Properties;
using Microsoft.Win32;

namespace NorteNor.Interop.PasswordManager.Core
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class BackupRestoreService : IBackupRestoreService
    {
        /// <summary>
        /// Serves as the registry subkey name, the single id passed to the helper, and the id
        /// required in a backup file.
        /// </summary>
        private const string pluginId = "{42F9948B-B690-4325-A073-63A8BF31FF32}";
        private const string backupRestoreRegistryKey = @"SOFTWARE\NorteNor\DPPT\Plugins\UIElements\BackupRestore\";

        private readonly string pluginPath;

        public BackupRestoreService()
        {
            // The key constant ends with a backslash, so appending the id gives the full subkey
            // path; the default value (empty name) holds the plugin path.
            using (var registryKey = Registry.LocalMachine.OpenSubKey(backupRestoreRegistryKey + pluginId))
            {
                // A missing key or a non-string value leaves the path null, which the check below
                // turns into an exception.
                this.pluginPath = registryKey?.GetValue(string.Empty) as string;
            }

            if (string.IsNullOrEmpty(this.pluginPath))
            {
                throw new InvalidOperationException("Cannot find Backup Restore plugin");
            }
        }

        public async Task Backup(uint operationHandle, string filePath, SecureString filePassword)
        {
            // Null is checked before empty, so null gets ArgumentNullException and "" gets
            // ArgumentException.
            if (operationHandle == default(uint))
            {
                throw new ArgumentOutOfRangeException(nameof(operationHandle));
            }

            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            if (filePassword == null)
            {
                throw new ArgumentNullException(nameof(filePassword));
            }

            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException($"{nameof(filePath)} cannot be empty");
            }
            
            var provider = new DPBackupRestoreHelperLib.DPBackupRestore();
            // Ids and paths are matched by array position; Task.Run keeps the blocking COM call
            // off the caller's thread.
            await Task.Run(() => provider.BackupPlugins(new[] { pluginId }, new[] { this.pluginPath }, filePath, filePassword.ToUnicodeString(), operationHandle));
        }

        public async Task Restore(uint operationHandle, string filePath, SecureString filePassword)
        {
            if (operationHandle == default(uint))
            {
                throw new ArgumentOutOfRangeException(nameof(operationHandle));
            }

            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            if (filePassword == null)
            {
                throw new ArgumentNullException(nameof(filePassword));
            }

            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException($"{nameof(filePath)} cannot be empty");
            }

            // Needs a value because it is read after the lambda, whose out assignment does not
            // count as definite assignment; the other two are never read.
            object guids = null;
            object names;
            object installed;
            
            var provider = new DPBackupRestoreHelperLib.DPBackupRestore();
            await Task.Run(() => provider.ReadBackupFile(filePath, filePassword.ToUnicodeString(), out guids, out names, out installed));

            if (guids == null)
            {
                throw new COMException(Resources.BackupRestoreService_CanNotRestore);
            }

            // Any result not typed as string[] gives the same can-not-restore error as null.
            var guidsArray = guids as string[];
            if (guidsArray == null)
            {
                throw new COMException(Resources.BackupRestoreService_CanNotRestore);
            }
            // Matching ignores case, so the id in other letter case still counts; a missing id
            // gives the no-data error instead.
            if (!guidsArray.Any(p => p.Equals(pluginId, StringComparison.OrdinalIgnoreCase)))
            {
                throw new COMException(Resources.BackupRestoreService_NoData);
            }

            await Task.Run(() => provider.RestorePlugins(new[] { pluginId }));
        }
    }
}
