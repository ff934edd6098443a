// Stand-in for the Windows Runtime's Windows.Foundation async types, as the .NET projection shows
// them: an operation runs as a task and reports to its Completed handler, at once if it has
// already finished.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public enum AsyncStatus { Started, Completed, Canceled, Error }

    public delegate void AsyncActionCompletedHandler(IAsyncAction asyncInfo, AsyncStatus asyncStatus);
    public delegate void AsyncOperationCompletedHandler<TResult>(IAsyncOperation<TResult> asyncInfo, AsyncStatus asyncStatus);
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncInfo
    {
        AsyncStatus Status { get; }
        Exception ErrorCode { get; }
    }

    public interface IAsyncAction : IAsyncInfo
    {
        AsyncActionCompletedHandler Completed { get; set; }
    }

    public interface IAsyncOperation<TResult> : IAsyncInfo
    {
        AsyncOperationCompletedHandler<TResult> Completed { get; set; }
        TResult GetResults();
    }

    /// <summary>An operation that runs <c>work</c> on the thread pool.</summary>
    internal sealed class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly Task<TResult> task;
        private AsyncOperationCompletedHandler<TResult> completed;
        private int reported;

        public AsyncOperation(Func<TResult> work)
        {
            task = Task.Run(work);
            task.ContinueWith(t => Report(), TaskContinuationOptions.ExecuteSynchronously);
        }

        public AsyncStatus Status => !task.IsCompleted ? AsyncStatus.Started
            : task.IsCanceled ? AsyncStatus.Canceled : task.IsFaulted ? AsyncStatus.Error : AsyncStatus.Completed;

        public Exception ErrorCode => task.Exception?.InnerException;

        public AsyncOperationCompletedHandler<TResult> Completed
        {
            get { return completed; }
            set
            {
                completed = value;
                Report();
            }
        }

        /// <summary>Calls the handler once, when both it and the result are there.</summary>
        private void Report()
        {
            var handler = completed;
            if (handler != null && task.IsCompleted && Interlocked.Exchange(ref reported, 1) == 0)
                handler(this, Status);
        }

        public TResult GetResults()
        {
            if (Status != AsyncStatus.Completed)
                throw new InvalidOperationException("The operation has not completed.");
            return task.Result;
        }
    }
}
