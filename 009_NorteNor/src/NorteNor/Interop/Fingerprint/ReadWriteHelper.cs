/*
 * Wraps a ReaderWriterLockSlim, recursive by default, and hands out IDisposable scopes meant for
 * using blocks. Read and write scopes enter the lock when created and exit it when disposed. The
 * dispose scope marks the helper disposed, waits up to three seconds for the write lock, and on
 * disposal releases and then disposes the lock. After that, every Get method returns a scope that
 * does nothing.
 */
using System;
using System.Threading;

namespace NorteNor.Interop.Fingerprint
{
	internal class ReadWriteHelper : IDisposable
	{
		private class ReadScope : IDisposable
		{
			private readonly ReaderWriterLockSlim locker;

			public ReadScope(ReaderWriterLockSlim locker)
			{
				this.locker = locker;
				locker.EnterReadLock();
			}

			public void Dispose()
			{
				locker.ExitReadLock();
			}
		}

		private class WriteScope : IDisposable
		{
			private readonly ReaderWriterLockSlim locker;

			public WriteScope(ReaderWriterLockSlim locker)
			{
				this.locker = locker;
				locker.EnterWriteLock();
			}

			public void Dispose()
			{
				locker.ExitWriteLock();
			}
		}

		private class FakeScope : IDisposable
		{
			public void Dispose()
			{
			}
		}

		private class DisposeScope : IDisposable
		{
			private readonly ReaderWriterLockSlim locker;

			public DisposeScope(ReaderWriterLockSlim locker)
			{
				this.locker = locker;
				// If the write lock is not obtained within three seconds, this throws
				// LockRecursionException. The helper is already marked disposed by then, so later
				// requests get no-op scopes.
				if (!locker.TryEnterWriteLock(TimeSpan.FromSeconds(3)))
				{
					throw new LockRecursionException();
				}
			}

			public void Dispose()
			{
				locker.ExitWriteLock();
				locker.Dispose();
			}
		}

		private readonly ReaderWriterLockSlim locker;

		public ReadWriteHelper() : this(true) {}
		public ReadWriteHelper(bool supportRecursion)
		{
			locker = new ReaderWriterLockSlim(supportRecursion ? LockRecursionPolicy.SupportsRecursion : LockRecursionPolicy.NoRecursion);
		}

		private readonly object syncObject = new object();

		public IDisposable GetReadScope()
		{
			lock (syncObject)
			{
				if (disposed)
				{
					return new FakeScope();
				}
			}
			return new ReadScope(locker);
		}

		public IDisposable GetWriteScope()
		{
			lock (syncObject)
			{
				if (disposed)
				{
					return new FakeScope();
				}
			}
			return new WriteScope(locker);
		}

		public IDisposable GetDisposeScope()
		{
			lock (syncObject)
			{
				if (disposed)
				{
					return new FakeScope();
				}
				// The flag is set before the write lock is awaited, so any GetReadScope or
				// GetWriteScope call from now on returns a FakeScope.
				disposed = true;
			}
			return new DisposeScope(locker);
		}

		/// <summary>
		/// Disposes the lock directly without acquiring it, and does nothing if a dispose scope has
		/// already marked the helper disposed.
		/// </summary>
		public void Dispose()
		{
			lock (syncObject)
			{
				if (disposed)
				{
					return;
				}
				disposed = true;
				locker.Dispose();
			}
		}

		private bool disposed;
	}
}
