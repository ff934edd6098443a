/*
 * Turns completion and failure events from server objects into awaitable results keyed by
 * operation id. A call that starts server work returns an id; Invoke gives a task for that id, and
 * the event handlers complete it with the result string or with an exception. The event and Invoke
 * may arrive in either order. Entries live in one dictionary that is locked for each lookup.
 */
namespace NorteNor.Interop.PasswordManager.Core
{
    using System.Collections.Generic;
    using System.Security.Authentication;
    using System.Threading.Tasks;

    using global::NorteNor.Trace;
    using global::NorteNor.Interop.PasswordManager.Properties;

    internal class ServiceOperationManager
    {
        /// <summary>
        /// Substring looked for in a failure message to raise AuthenticationException instead of a
        /// plain operation error.
        /// </summary>
        public const string LogonFailed = "0x800704c7";
        /// <summary>
        /// Substring that marks a failure as a nested call.
        /// </summary>
        public const string NestedCall = "NestedCall";

        private static readonly ServiceOperationManager instance = new ServiceOperationManager();
        /// <summary>
        /// Holds an entry for each operation id that only one side, an event or Invoke, has reached
        /// so far.
        /// </summary>
        private readonly Dictionary<ulong, ServiceOperationManagerItem> results =
            new Dictionary<ulong, ServiceOperationManagerItem>();

        public static ServiceOperationManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Both sides call this: the first caller for an id creates and stores an entry, and the
        /// second caller finds it and removes it. For example, Invoke first stores a fresh entry
        /// and marks it requested; the later completion event finds it requested, removes it and
        /// sets its result. If completion comes first, it stores an entry with a set result, and
        /// the later Invoke finds that entry, removes it and awaits an already finished task.
        /// </summary>
        private ServiceOperationManagerItem ProcessResultItem(ulong operationId, bool removeItem)
        {
            ServiceOperationManagerItem item;

            lock (this.results)
            {
                if (this.results.TryGetValue(operationId, out item))
                {
                    if (item.IsResultRequested || removeItem || item.TaskSource.Task.IsCompleted)
                    {
                        this.results.Remove(operationId);
                    }
                }
                else
                {
                    item = new ServiceOperationManagerItem();
                    this.results[operationId] = item;
                }
            }

            return item;
        }

        /// <summary>
        /// Attaches the manager to a server's operation events; each server raises them for the
        /// operation ids its calls returned.
        /// </summary>
        public void Subscribe(EvdaTo.DSDashboard server)
        {
            server.OnOperationCompleted += this.OnOperationCompleted;
            server.OnOperationFailed += this.OnOperationFailed;
        }

        public void Subscribe(DPMiniDSLib.DPMiniDS server)
        {
            server.OnOperationCompleted += this.OnOperationCompleted;
            server.OnOperationFailed += this.OnOperationFailed;
        }

        public void Subscribe(PrireVia.DpImporter server)
        {
            server.OnOperationCompleted += this.OnOperationCompleted;
            server.OnOperationFailed += this.OnOperationFailed;
        }

        public void UnSubscribe(EvdaTo.DSDashboard server)
        {
            server.OnOperationCompleted -= this.OnOperationCompleted;
            server.OnOperationFailed -= this.OnOperationFailed;
        }

        public void UnSubscribe(DPMiniDSLib.DPMiniDS server)
        {
            server.OnOperationCompleted -= this.OnOperationCompleted;
            server.OnOperationFailed -= this.OnOperationFailed;
        }

        public void UnSubscribe(PrireVia.DpImporter server)
        {
            server.OnOperationCompleted -= this.OnOperationCompleted;
            server.OnOperationFailed -= this.OnOperationFailed;
        }

        private void OnOperationCompleted(ulong operationId, string data)
        {
            // TrySetResult ignores a second completion of the same entry.
            this.ProcessResultItem(operationId, false).TaskSource.TrySetResult(data);
        }

        private void OnOperationFailed(ulong operationId, string error)
        {
            using (DP.Trace.Hdr(this, "OnOperationFailed"))
            {
                System.Exception exception;

                // A null or empty message gives a generic operation exception, one containing
                // LogonFailed gives AuthenticationException, one containing NestedCall gives the
                // localized nested-call message, and any other message keeps the server's text.
                if (string.IsNullOrEmpty(error))
                {
                    exception = new PasswordManagerOperationException();
                }
                else if (error.Contains(LogonFailed))
                {
                    // 0x800704c7 - Cancelled by user.
                    // http://msdn.microsoft.com/en-us/library/windows/desktop/ms681383(v=vs.85).aspx
                    exception = new AuthenticationException(error);
                }
                else if (error.Contains(NestedCall))
                {
                    exception = new PasswordManagerOperationException(Resources.PasswordManager_NestedCall);
                }
                else
                {
                    exception = new PasswordManagerOperationException(error);
                }

                // The failure is stored in the entry's task, so the awaiting Invoke rethrows it.
                var item = this.ProcessResultItem(operationId, false);
                DP.Trace.Error(exception);
                item.TaskSource.TrySetException(exception);
            }
        }

        public async Task<string> Invoke(ulong operationId)
        {
            var item = this.ProcessResultItem(operationId, true);
            // Set after the lookup, so an event arriving later removes the entry as it completes
            // it.
            item.IsResultRequested = true;
            return await item.TaskSource.Task;
        }

        private class ServiceOperationManagerItem
        {
            public ServiceOperationManagerItem()
            {
                this.TaskSource = new TaskCompletionSource<string>();
            }

            public bool IsResultRequested { get; set; }

            public TaskCompletionSource<string> TaskSource { get; private set; }
        }
    }
}
