/*
 * Cross-process lock built on a named auto-reset event that starts signaled: a successful wait
 * takes the lock and resets the event, and Unlock sets it again. Lock and LockAsync return a scope
 * whose Dispose unlocks. A process-exit handler releases a lock this instance still holds. The
 * static constructor creates one shared instance.
 */
namespace NorteNor.Interop.PasswordManager.Core
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using global::NorteNor.Trace;

    internal class PasswordManagerLocker : IDisposable
    {
        /// <summary>
        /// Milliseconds that Lock waits before giving up.
        /// </summary>
        private const int defaultTimeout = 100;

        private const string mutexName = "NorteNor.DDP.PasswordManager_4646405C-3E67-42EE-9F40-2AB9EF0B9C47";

        private readonly EventWaitHandle eventWaitHandle;

        /// <summary>
        /// Records whether this instance last took the lock, for the exit handler; Lock itself
        /// never reads it.
        /// </summary>
        private bool isLocked;

        static PasswordManagerLocker()
        {
            Instance = new PasswordManagerLocker();
        }

        public PasswordManagerLocker()
        {
            // With the initial state set to signaled, the first waiter on a newly created event
            // gets the lock at once; opening an event that already exists keeps that event's
            // current state.
            this.eventWaitHandle = new EventWaitHandle(true, EventResetMode.AutoReset, mutexName);

            EventHandler onProcessExit = (s, e) =>
                {
                    if (this.isLocked)
                    {
                        this.Unlock();
                    }

                    DP.Trace.Message("Free locker.");
                };

            AppDomain.CurrentDomain.ProcessExit += onProcessExit;
        }

        public static PasswordManagerLocker Instance { get; internal set; }

        public IDisposable Lock()
        {
            using (DP.Trace.HdrWithHash(this, "Lock"))
            {
                // Not reentrant: a second Lock while the lock is held, even from the same thread,
                // waits 100 ms and then throws.
                if (this.eventWaitHandle.WaitOne(TimeSpan.FromMilliseconds(defaultTimeout)))
                {
                    this.isLocked = true;
                    return new LockedScope(this);
                }

                DP.Trace.Error("Already locked");
                throw new PasswordManagerLockedException();
            }
        }

        public Task<IDisposable> LockAsync()
        {
            return LockAsync(TimeSpan.FromSeconds(1));
        }

        public async Task<IDisposable> LockAsync(TimeSpan timeout)
        {
            using (DP.Trace.HdrWithHash(this, "LockAsync"))
            {
                // The wait runs on a pool thread so the caller's thread isn't blocked; the
                // parameterless overload waits one second.
                if (await Task.Run(() => this.eventWaitHandle.WaitOne(timeout)))
                {
                    this.isLocked = true;
                    return new LockedScope(this);
                }

                DP.Trace.Error("Already locked");
                throw new PasswordManagerLockedException();
            }
        }

        public void Unlock()
        {
            using (DP.Trace.Hdr(this, "Unlock"))
            {
                // Sets the event whether or not this instance holds the lock.
                this.eventWaitHandle.Set();
                this.isLocked = false;
            }
        }

        public void Dispose()
        {
            this.eventWaitHandle.Dispose();
        }

        // IDisposable that unlocks locker automatically
        private class LockedScope : IDisposable
        {
            private readonly PasswordManagerLocker locker;

            public LockedScope(PasswordManagerLocker locker)
            {
                this.locker = locker;
            }

            public void Dispose()
            {
                using (DP.Trace.Hdr(this, "Dispose"))
                {
                    this.locker.Unlock();
                }
            }
        }
    }
}
