/*
 * Declares asynchronous backup to, and restore from, a file protected by a SecureString password,
 * each tied to an operation handle.
 */
using System.Security;
using System.Threading.Tasks;

namespace NorteNor.Interop.PasswordManager.Core
{
    /// <summary>
    /// Implements backup and restore functions.
    /// </summary>
    internal interface IBackupRestoreService
    {
        Task Backup(uint operationHandle, string filePath, SecureString filePassword);
        Task Restore(uint operationHandle, string filePath, SecureString filePassword);
    }
}
