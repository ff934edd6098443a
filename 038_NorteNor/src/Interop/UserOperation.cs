/*
 * Wraps a COM user-operation object for one user and shares that user's enrolled-credential set
 * among every registered wrapper with the same full SAM name. A static dictionary maps that name
 * to a cache item that holds the credentials, weak references to registered wrappers, and a wait
 * on a named event; when the event fires, the item reloads the credentials through one live
 * wrapper and notifies the others if they changed. SetCredentialEnrollmentState writes the change
 * to COM, updates the item and signals the event. LoadEnrolledCredentials must run before
 * EnrolledCredentials or SetCredentialEnrollmentState, since both read the dictionary entry it
 * creates; Dispose unregisters the wrapper and the item removes itself once none remain.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using NorteNor.Interop.Core;
using RenvaRa;

namespace NorteNor.Interop
{
    internal sealed class UserOperation : IUserOperationCore, IUserOperation, IDisposable
    {
        /// <summary>
        /// Per-user shared state; every mutation runs under a lock on the item itself, and Monitor
        /// locks are reentrant, so the nested lock calls below do not deadlock.
        /// </summary>
        private class UserOperationCacheItem
        {
            private volatile EventWaitHandle eventWaitHandler;
            /// <summary>
            /// Weak references let a wrapper that is never disposed still be collected; dead or
            /// disposed entries are pruned whenever the list is walked.
            /// </summary>
            private readonly List<WeakReference<UserOperation>> userOperations;
            /// <summary>
            /// The registration is one-shot, so it must be renewed after each callback and around
            /// each self-signal.
            /// </summary>
            private volatile RegisteredWaitHandle registerWaitHandle;

            public String Name { get; }

            public CredentialTypes EnrolledCredentials { get; private set; }

            public UserOperationCacheItem(String name, CredentialTypes enrolledCredentials)
            {
                Name = name;
                EnrolledCredentials = enrolledCredentials;
                userOperations = new List<WeakReference<UserOperation>>();
            }

            /// <summary>
            /// Creates the named event on first use and registers a single wait on it with no
            /// timeout.
            /// </summary>
            private void StartTracking()
            {
                if (eventWaitHandler == null)
                {
                    eventWaitHandler = new EventWaitHandle(false, EventResetMode.ManualReset, eventNamePrefix + Name.Replace('\\', '0'));
                    AppDomain.CurrentDomain.ProcessExit += new EventHandler((s, e) =>
                    {
                        eventWaitHandler?.Dispose();
                    });
                }
                // executeOnlyOnce is true, so ReloadEnrolledCredentials runs at most once per
                // registration.
                registerWaitHandle = ThreadPool.RegisterWaitForSingleObject(eventWaitHandler, ReloadEnrolledCredentials, null, Timeout.InfiniteTimeSpan, true);
            }

            private void StopTracking()
            {
                registerWaitHandle.Unregister(null);
            }

            /// <summary>
            /// Runs on a thread-pool thread when the event is signalled; it uses the COM object of
            /// the first live wrapper, pruning dead entries it passes on the way.
            /// </summary>
            private void ReloadEnrolledCredentials(object state, bool timeout)
            {
                using (DP.Trace.Hdr<UserOperationCacheItem>("ReloadEnrolledCredentials"))
                lock (this)
                {
                    try
                    {
                        DP.Trace.Message("name: " + Name);
                        IDPUserOperationEx actualOperation = null;
                        // ToArray gives a copy, so entries can be removed from the list inside the
                        // loop.
                        foreach (var item in userOperations.ToArray())
                        {
                            UserOperation operation;
                            if (item.TryGetTarget(out operation) && !operation.disposed)
                            {
                                actualOperation = operation.userOperationCore;
                                break;
                            }
                            userOperations.Remove(item);
                        }
                        // If no live wrapper was found, every entry was removed, so the item
                        // deletes itself instead of reloading.
                        if (actualOperation == null && userOperations.Count == 0)
                        {
                            DP.Trace.Message("clear cache");
                            ClearCache();
                            return;
                        }
                        // actualOperation is non-null here, because a null result means the loop
                        // emptied the list and returned above.
                        DP.Trace.Message("userOperationCore.Operation: " + actualOperation.Operation);

                        DP.Trace.Message("userOperationCore.LoadEnrolledCredentials");
                        actualOperation.LoadEnrolledCredentials();
                        var enrolledCredentials = (CredentialTypes)actualOperation.EnrolledCredentials;
                        // Wrappers are notified only when the reloaded set differs from the cached
                        // one.
                        if (EnrolledCredentials != enrolledCredentials)
                        {
                            DP.Trace.Message("enrolledCredentials: " + enrolledCredentials);
                            EnrolledCredentials = enrolledCredentials;
                            RiseEnrolledCredentialChanged();
                        }
                        // Re-arms the one-shot wait so later signals are seen too.
                        StopTracking();
                        StartTracking();
                    }
                    catch (Exception ex)
                    {
                        DP.Trace.Error(ex);
                    }
                }
            }

            private void RiseEnrolledCredentialChanged()
            {
                lock (this)
                {
                    foreach (var item in userOperations.ToArray())
                    {
                        UserOperation operation;
                        if (item.TryGetTarget(out operation) && !operation.disposed)
                        {
                            operation.OnEnrolledCredentialsChanged(EnrolledCredentials);
                        }
                        else
                        {
                            userOperations.Remove(item);
                        }
                    }
                }
            }

            /// <summary>
            /// The first wrapper starts tracking; duplicates are not checked, and RemoveOperation
            /// drops every entry for the wrapper.
            /// </summary>
            public void AddOperation(UserOperation operation)
            {
                lock (this)
                {
                    if (userOperations.Count == 0)
                    {
                        StartTracking();
                    }
                    userOperations.Add(new WeakReference<UserOperation>(operation));
                }
            }

            public void RemoveOperation(UserOperation operation)
            {
                lock (this)
                {
                    foreach (var item in userOperations.ToArray())
                    {
                        UserOperation result;
                        // Dispose marks the wrapper disposed before calling this, so the disposing
                        // wrapper itself is removed through the else branch.
                        if (item.TryGetTarget(out result) && !result.disposed) 
                        {
                            if (result == operation)
                            {
                                userOperations.Remove(item);
                            }
                        }
                        else
                        {
                            userOperations.Remove(item);
                        }
                    }

                    // Removes the item only when the list has become empty.
                    ClearCache();
                }
            }

            /// <summary>
            /// The item's own wait is unregistered before the event is set, so this process does
            /// not reload a change it just made; it is re-armed after the reset, then local
            /// wrappers are notified directly.
            /// </summary>
            public void UpdateEnrolledCredentials(CredentialTypes enrolledCredentials)
            {
                lock (this)
                {
                    EnrolledCredentials = enrolledCredentials;
                    StopTracking();
                    eventWaitHandler.Set();
                    eventWaitHandler.Reset();
                    StartTracking();
                    RiseEnrolledCredentialChanged();
                }
            }

            /// <summary>
            /// Deletes the item from the shared dictionary, unregisters the wait and disposes the
            /// event, but only when no wrappers remain; a later LoadEnrolledCredentials builds a
            /// fresh item.
            /// </summary>
            private void ClearCache()
            {
                lock (this)
                {
                    if (userOperations.Count != 0)
                        return;

                    UserOperationCacheItem item;
                    userCache.TryRemove(Name, out item);
                    StopTracking();
                    eventWaitHandler.Dispose();
                    DP.Trace.Message("cache disposed");
                }
            }
        }

        /// <summary>
        /// Shared by all wrappers in the process and keyed by full SAM name.
        /// </summary>
        private static readonly ConcurrentDictionary<String, UserOperationCacheItem> userCache = new ConcurrentDictionary<String, UserOperationCacheItem>();

        private readonly IDPUserOperationEx userOperationCore;
        /// <summary>
        /// Read by the cache item to skip wrappers that are already disposed.
        /// </summary>
        private Boolean disposed = false;
        /// <summary>
        /// Key into userCache; stays null for a handle-attached wrapper until
        /// LoadEnrolledCredentials sets it.
        /// </summary>
        private String fullSamName;
        /// <summary>
        /// The "Global\" namespace makes the event visible across sessions.
        /// </summary>
        private const String eventNamePrefix = "Global\\EB3DE908-7D60-4278-A8D3-2EE2A9561A87";

        /// <summary>
        /// Explicit interface members are reachable only through a cast to IUserOperationCore,
        /// which the factory and extensions use.
        /// </summary>
        UInt32 IUserOperationCore.OperationHandle
        {
            get
            {
                CheckDisposed();
                return userOperationCore.Operation;
            }
        }

        IDPUserOperationEx IUserOperationCore.ComOperation
        {
            get
            {
                CheckDisposed();
                return userOperationCore;
            }
        }

        public IUserName UserName { get; private set; }

        public CredentialTypes[] AuthenticationPolicy
        {
            get
            {
                CheckDisposed();
                return CredentialTypesExtensions.ToCredentialTypes(userOperationCore.AuthenticationPolicy);
            }
        }

        public CredentialTypes EnrolledCredentials
        {
            get
            {
                CheckDisposed();
                // Reads the shared cache rather than the COM object, so changes made through other
                // wrappers for the same user are seen here; it throws if LoadEnrolledCredentials
                // has not created the entry.
                return userCache[fullSamName].EnrolledCredentials;
            }
        }

        public CredentialTypes VerifiedCredentials
        {
            get
            {
                CheckDisposed();
                return (CredentialTypes)userOperationCore.VerifiedCredentials;
            }
        }

        public Boolean IsOwner
        {
            get
            {
                CheckDisposed();
                return userOperationCore.IsOwner;
            }
        }

        /// <summary>
        /// The null check comes before the disposed check, so a null argument throws
        /// ArgumentNullException even on a disposed wrapper.
        /// </summary>
        public Boolean CanEnroll(IUserName userName)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }
            CheckDisposed();
            var name = userName.Validate();
            return userOperationCore.CanEnroll(name.OriginalUserName, (UInt32)name.OriginalUserNameType);
        }

        /// <summary>
        /// Empty initial handlers let both events be raised without null checks.
        /// </summary>
        public event EventHandler<CredentialsChangedEventArgs> VerifiedCredentialsChanged = (sender, e) => { };
        public event EventHandler<CredentialsChangedEventArgs> EnrolledCredentialsChanged = (sender, e) => { };

        /// <summary>
        /// Each instance wraps a fresh user-operation object (CLSID A69665E1-12F6-4538-9643-6D3BDAADCCA0).
        /// The public constructors then bind it to a user, a handle or another operation.
        /// </summary>
        private UserOperation()
        {
            userOperationCore = new DPUserOperation();
        }

        /// <summary>
        /// Credentials are not loaded here; callers must follow with LoadEnrolledCredentials to
        /// join the shared cache.
        /// </summary>
        public UserOperation(IUserName userName) : this()
        {
            using (DP.Trace.Hdr(this, ".ctor"))
            {
                var name = userName.Validate();
                userOperationCore.Create(name.OriginalUserName, (UInt32)name.OriginalUserNameType);
                UserName = userName;
                fullSamName = UserName.GetFullSamName();
                DP.Trace.Message("fullSamName: " + fullSamName);
                DP.Trace.Message("userOperationCore.Operation: " + userOperationCore.Operation);
            }
        }

        public UserOperation(UInt32 operationHandle, Boolean takeOwnership = false) : this()
        {
            using (DP.Trace.Hdr(this, ".ctor"))
            {
                // takeOwnership is passed to COM; Dispose later calls Destroy only if the COM
                // object reports IsOwner.
                userOperationCore.Attach(operationHandle, takeOwnership);

                var nameType = (UserNameType)userOperationCore.UserName.NameType;
                var userName = userOperationCore.UserName.UserName;
                var domain = userOperationCore.UserName.DomainName;
                if (nameType == UserNameType.SamUserName && !userName.StartsWith(domain + "\\"))
                {
                    userName = domain + "\\" + userName;
                }
                UserName = NorteNor.Interop.UserName.Parse(userName, nameType);

                DP.Trace.Message("operationHandle: " + operationHandle);
                DP.Trace.Message("takeOwnership: " + takeOwnership);
                DP.Trace.Message("userName: " + userName);
            }
        }

        /// <summary>
        /// Builds a new COM object from the source's COM operation and registers it in the cache;
        /// reading ComOperation throws if the source is already disposed.
        /// </summary>
        public static IUserOperation CreateFrom(IUserOperationCore userOperation)
        {
            var result = new UserOperation();
            result.userOperationCore.CreateFrom(userOperation.ComOperation);
            result.UserName = userOperation.UserName;
            result.fullSamName = result.UserName.GetFullSamName();
            result.LoadEnrolledCredentials();
            return result;
        }

        /// <summary>
        /// The key is recomputed from UserName; GetOrAdd runs the COM load only when the user has
        /// no entry yet, otherwise the cached set is reused. ConcurrentDictionary may run the
        /// factory more than once under a race, but it keeps only one item.
        /// </summary>
        public void LoadEnrolledCredentials()
        {
            using (DP.Trace.Hdr(this, "LoadEnrolledCredentials"))
            {
                CheckDisposed();
                fullSamName = UserName.GetFullSamName();
                DP.Trace.Message("Load credentials for " + fullSamName);
                var item = userCache.GetOrAdd(fullSamName, p =>
                {
                    userOperationCore.LoadEnrolledCredentials();
                    var enrolledCredentials = (CredentialTypes)userOperationCore.EnrolledCredentials;
                    DP.Trace.Message("Enrolled credentials loaded: " + enrolledCredentials);
                    return new UserOperationCacheItem(fullSamName, enrolledCredentials);
                });
                DP.Trace.Message("Enrolled credentials loaded from cache: " + item.EnrolledCredentials);
                item.AddOperation(this);
                // Raised even when nothing changed, so subscribers receive the current set at
                // registration time.
                OnEnrolledCredentialsChanged(item.EnrolledCredentials);
            }
        }

        public void ReleaseOwnership()
        {
            userOperationCore.ReleaseOwnership();
        }

        void IUserOperationCore.RaiseVerifiedCredentialsChanged(CredentialTypes credentialType)
        {
            DP.Trace.Message("Verified credential " + credentialType);
            VerifiedCredentialsChanged(this, new CredentialsChangedEventArgs(credentialType));
        }

        /// <summary>
        /// Writes the new state to COM first, then touches the cache only if the cached flag
        /// differs from the requested state.
        /// </summary>
        void IUserOperationCore.SetCredentialEnrollmentState(CredentialTypes credential, bool isEnrolled)
        {
            using (DP.Trace.Hdr(this, "SetCredentialEnrollmentState"))
            {
                CheckDisposed();
                DP.Trace.Message("SetCredentialEnrollmentState for operation: " + userOperationCore.Operation);
                DP.Trace.Message("credential: " + credential);
                DP.Trace.Message("isEnrolled: " + isEnrolled);
                userOperationCore.SetCredentialState((UInt64)credential, isEnrolled);
                var cacheItem = userCache[fullSamName];
                // HasFlag tests every bit of credential; for example, with A|B cached, enrolling B
                // again returns here.
                if (cacheItem.EnrolledCredentials.HasFlag(credential) == isEnrolled)
                {
                    return;
                }
                DP.Trace.Message("update cache");
                if (isEnrolled)
                {
                    // Example: cached A, enrolling B gives A|B; removing B from A|B gives A via &
                    // ~B.
                    cacheItem.UpdateEnrolledCredentials(cacheItem.EnrolledCredentials | credential);
                }
                else
                {
                    cacheItem.UpdateEnrolledCredentials(cacheItem.EnrolledCredentials & ~credential);
                }
            }
        }

        private void OnEnrolledCredentialsChanged(CredentialTypes credential)
        {
            EnrolledCredentialsChanged(this, new CredentialsChangedEventArgs(credential));
        }

        private void CheckDisposed()
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().Name, "Can not access to disposed user operation.");
        }

        /// <summary>
        /// The trace reads Operation even on a repeated call; the second Dispose(true) is a no-op.
        /// </summary>
        public void Dispose()
        {
            using (DP.Trace.Hdr(this, "Dispose"))
            {
                DP.Trace.Message("userOperationCore.Operation: " + userOperationCore.Operation);
                Dispose(true);
            }
        }

        /// <summary>
        /// Only the public Dispose calls this, always with disposing true.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (!disposed)
            {
                // Set before RemoveOperation so the cache item treats this wrapper as dead and
                // prunes it.
                disposed = true;
                if (disposing)
                {
                    UserOperationCacheItem cacheItem;
                    // A handle-attached wrapper that never loaded credentials has no key, so the
                    // cache is skipped.
                    if (fullSamName != null && userCache.TryGetValue(fullSamName, out cacheItem))
                    {
                        cacheItem.RemoveOperation(this);
                    }
                    // A non-owning attachment leaves the COM operation alive for its owner.
                    if (userOperationCore.IsOwner)
                    {
                        userOperationCore.Destroy();
                    }
                }
            }
        }
    }
}
