/*
 * Base for operations that run as one block under the shared PasswordManagerLocker. Begin takes
 * the lock and runs BeginCore; then one call to Commit or Rollback ends the operation through
 * CommitCore or RollbackCore. Flags record the state, so calls made out of order throw, and
 * Dispose rolls back an operation that was started but not finished. Subclasses override only the
 * Core methods.
 */
namespace NorteNor.Interop.PasswordManager.Core.Operations
{
    using System;
    using System.Threading.Tasks;

    using global::NorteNor.Trace;

    // Провайдер операций, которые идут как единый блок
    // Например, смена пароля.
    internal abstract class PasswordManagerOperation : IPasswordManagerOperation
    {
        /// <summary>
        /// Set once CommitCore or RollbackCore succeeds; every public step checks it first.
        /// </summary>
        private bool isCompleted;

        /// <summary>
        /// Set only after BeginCore succeeds, so a failed Begin leaves the operation ready to be
        /// begun again.
        /// </summary>
        private bool isStarted;

        private bool isDisposed;

        public uint OperationHandle { get; internal set; }

        public void Begin()
        {
            using (DP.Trace.HdrWithHash(this, "Begin"))
            {
                this.CheckDisposed();
                this.CheckCompleted();

                if (this.isStarted)
                {
                    throw new InvalidOperationException("Operation already started");
                }

                // Lock throws PasswordManagerLockedException if the lock isn't free within its
                // timeout, leaving the operation unstarted. The returned scope is not kept, so the
                // lock stays held until Commit or Rollback calls Unlock.
                PasswordManagerLocker.Instance.Lock();

                if (this.isStarted)
                {
                    throw new InvalidOperationException("Operation already started");
                }

                try
                {
                    this.BeginCore();
                    this.isStarted = true;
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);

                    // A failed BeginCore gives the lock back so other operations aren't blocked.
                    PasswordManagerLocker.Instance.Unlock();

                    throw;
                }
            }
        }

        public async Task Commit()
        {
            using (DP.Trace.HdrWithHash(this, "Commit"))
            {
                try
                {
                    this.CheckDisposed();
                    this.CheckCompleted();

                    if (!this.isStarted)
                    {
                        throw new InvalidOperationException("Operation should be started via Begin() method.");
                    }

                    // The lock is released before CommitCore: the editors it calls take the same
                    // lock, which is not reentrant, around their engine call. If CommitCore throws,
                    // the operation stays open, so Rollback or Dispose is still needed to end it.
                    PasswordManagerLocker.Instance.Unlock();

                    await this.CommitCore();

                    // Any later Begin, Commit or Rollback throws.
                    this.isCompleted = true;
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }

        public void Rollback()
        {
            using (DP.Trace.HdrWithHash(this, "Rollback"))
            {
                try
                {
                    this.CheckDisposed();
                    this.CheckCompleted();

                    if (!this.isStarted)
                    {
                        throw new InvalidOperationException("Operation should be started via Begin() method.");
                    }

                    // RollbackCore runs while the lock is still held; if it throws, the lock stays
                    // taken and the operation stays started.
                    this.RollbackCore();

                    PasswordManagerLocker.Instance.Unlock();

                    this.isCompleted = true;
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }

        protected void CheckDisposed()
        {
            if (this.isDisposed)
            {
                throw new ObjectDisposedException(this.GetType().ToString());
            }
        }

        protected void CheckCompleted()
        {
            if (this.isCompleted)
            {
                throw new InvalidOperationException("Operation already completed.");
            }
        }

        protected virtual void BeginCore()
        {
        }

        /// <summary>
        /// The default commit does no work and returns a finished task; subclasses that do
        /// synchronous work return this after it.
        /// </summary>
        protected virtual Task CommitCore()
        {
            return Task.FromResult(0);
        }

        protected virtual void RollbackCore()
        {
        }

        private void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                if (disposing)
                {
                    // A started, unfinished operation is rolled back; if Rollback throws, the
                    // exception leaves Dispose before isDisposed is set.
                    if (!this.isCompleted && this.isStarted)
                    {
                        this.Rollback();
                    }
                }

                this.isDisposed = true;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
        }

        #endregion
    }
}
