using System;
using System.Threading;
using System.Threading.Tasks;

namespace NorteNor.Interop.PasswordManager
{
	internal class SynchronizationContextHelper
	{
		private SynchronizationContext synchronizationContext;

		public void CaptureContext()
		{
			// With no ambient context, a default SynchronizationContext is used, and it posts work
			// to the thread pool.
			this.synchronizationContext = SynchronizationContext.Current ?? new SynchronizationContext();
		}

		public void Invoke(Action action)
		{
			CheckContext();

			// Post does not wait, and an exception thrown by the action is not returned to the
			// caller.
			this.synchronizationContext.Post(p =>
			{
				action();
			}, null);
		}

		public Task InvokeAsync(Action action)
		{
			CheckContext();
			var tcs = new TaskCompletionSource<int>();

			this.synchronizationContext.Post(p =>
			{
				try
				{
					action();
					tcs.SetResult(0);
				}
				catch (Exception e)
				{
					tcs.SetException(e);
				}
			}, null);

			return tcs.Task;
		}

		public Task InvokeAsync(Func<Task> asyncAction)
		{
			CheckContext();
			var tcs = new TaskCompletionSource<int>();

			// This async lambda compiles to async void; the try/catch routes every failure to the
			// task.
			this.synchronizationContext.Post(async p =>
			{
				try
				{
					await asyncAction();
					tcs.SetResult(0);
				}
				catch (Exception e)
				{
					tcs.SetException(e);
				}
			}, null);

			return tcs.Task;
		}

		/// <summary>
		/// The delegate is synchronous despite its name; its result completes the task on the
		/// captured context.
		/// </summary>
		public Task<T> InvokeAsync<T>(Func<T> asyncAction)
		{
			CheckContext();
			var tcs = new TaskCompletionSource<T>();

			this.synchronizationContext.Post(p =>
			{
				try
				{
					var result = asyncAction();
					tcs.SetResult(result);
				}
				catch (Exception e)
				{
					tcs.SetException(e);
				}
			}, null);

			return tcs.Task;
		}

		public Task<T> InvokeAsync<T>(Func<Task<T>> asyncAction)
		{
			CheckContext();
			var tcs = new TaskCompletionSource<T>();

			this.synchronizationContext.Post(async p =>
			{
				try
				{
					var result = await asyncAction();
					tcs.SetResult(result);
				}
				catch (Exception e)
				{
					tcs.SetException(e);
				}
			}, null);

			return tcs.Task;
		}

		private void CheckContext()
		{
			if (this.synchronizationContext == null)
			{
				throw new InvalidOperationException("Synchronization context does not captured. " +
				                                    "You should capture synchronization context using CaptureContext().");
			}
		}
	}
}
