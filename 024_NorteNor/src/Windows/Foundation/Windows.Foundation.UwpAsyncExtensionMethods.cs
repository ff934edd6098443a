/*
 * Lets WinRT IAsyncAction and IAsyncOperation values be awaited by bridging their Completed
 * callback to a TaskCompletionSource and returning that task's awaiter. A completed operation
 * passes its result through, an error passes the operation's ErrorCode exception, and cancellation
 * cancels the task.
 */
namespace Windows.Foundation
{
    public static class UwpAsyncExtensionMethods
    {
        #region IAsyncAction

        public static System.Runtime.CompilerServices.TaskAwaiter GetAwaiter(this IAsyncAction operation)
        {
            var tcs = new System.Threading.Tasks.TaskCompletionSource<int>();
            // Assigning Completed sets the operation's completion handler. The switch reads
            // op.Status and handles only the three terminal statuses.
            operation.Completed = (IAsyncAction op, AsyncStatus status) =>
            {
                switch (op.Status)
                {
                    case AsyncStatus.Completed:
                        // The int result exists only to satisfy the source; the cast to Task below
                        // discards it.
                        tcs.SetResult(1);
                        break;

                    case AsyncStatus.Error:
                        tcs.SetException(op.ErrorCode);
                        break;

                    case AsyncStatus.Canceled:
                        tcs.SetCanceled();
                        break;
                }
            };
            return ((System.Threading.Tasks.Task)tcs.Task).GetAwaiter();
        }

        #endregion

        #region IAsyncOperation

        public static System.Runtime.CompilerServices.TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> operation)
        {
            var tcs = new System.Threading.Tasks.TaskCompletionSource<TResult>();
            operation.Completed = (IAsyncOperation<TResult> op, AsyncStatus status) =>
            {
                switch (op.Status)
                {
                    case AsyncStatus.Completed:
                        // GetResults is read only after a Completed status, when the result is
                        // available.
                        tcs.SetResult(op.GetResults());
                        break;

                    case AsyncStatus.Error:
                        tcs.SetException(op.ErrorCode);
                        break;

                    case AsyncStatus.Canceled:
                        tcs.SetCanceled();
                        break;
                }
            };
            return tcs.Task.GetAwaiter();
        }

        #endregion
    }
}
