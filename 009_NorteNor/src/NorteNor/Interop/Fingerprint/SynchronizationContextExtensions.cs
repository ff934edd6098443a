using System;
using System.Threading;
using System.Threading.Tasks;

namespace NorteNor.Interop.Fingerprint
{
  /// <summary>
  /// Since asynchronous await continuations have been introduces, many asynchronous extentions have also been
  /// introduced that makes it simpler to specify continuations to happen on the UI context after an
  /// asynchronous await has completed (by using await if you need it to happen).
  /// </summary>
  internal static class SynchronizationContextExtensions
  {
    /// <summary>
    /// Provides an asynchronous post of an action.
    /// </summary>
    /// <param name="synchronizationContext">The source synchronization context.</param>
    /// <param name="action">The action to post.</param>
    /// <returns>A task that will resolve when the action has been posted.</returns>
    public static Task InvokeAsync(this SynchronizationContext synchronizationContext, Action action)
    {
      if (synchronizationContext == null)
        throw new ArgumentNullException("synchronizationContext");

      if (action == null)
        throw new ArgumentNullException("action");

      // The int result is a placeholder; only completion and exceptions matter.
      var tcs = new TaskCompletionSource<int>();
      synchronizationContext.Post(
        p =>
        {
          try
          {
            // An exception from the action goes to the returned task instead of the context; if
            // that task is never observed, the exception is lost.
            action();
            tcs.SetResult(0);
          }
          catch (Exception ex)
          {
            tcs.SetException(ex);
          }
        },
        null);

      return tcs.Task;
    }


    /// <summary>
    /// Provides an asynchronous post of an action.
    /// </summary>
    /// <param name="synchronizationContext">The source synchronization context.</param>
    /// <param name="asyncAction">
    /// The asynchronous action to post.
    /// Provided action must produce a synchronous action after this call has returned.
    /// </param>
    /// <returns>A task that will resolve when the action has been posted.</returns>
    public static Task InvokeAsync(this SynchronizationContext synchronizationContext, Func<Task> asyncAction)
    {
      if (synchronizationContext == null)
        throw new ArgumentNullException("synchronizationContext");

      if (asyncAction == null)
        throw new ArgumentNullException("asyncAction");

      var tcs = new TaskCompletionSource<int>();
      synchronizationContext.Post(
        async p =>
        {
          try
          {
            // Continuations after this await resume on the captured context if the posted code ran
            // with it as current.
            await asyncAction();
            tcs.SetResult(0);
          }
          catch (Exception ex)
          {
            tcs.SetException(ex);
          }
        },
        null);

      return tcs.Task;
    }


    /// <summary>
    /// Provides an asynchronous post of an action.
    /// </summary>
    /// <typeparam name="T">The result type of the asynchronous post.</typeparam>
    /// <param name="synchronizationContext">The source synchronization context.</param>
    /// <param name="asyncAction">The action to post.</param>
    /// <returns>A task that will resolve when the action has been posted and its result is retrieved.</returns>
    public static Task<T> InvokeAsync<T>(this SynchronizationContext synchronizationContext, Func<T> asyncAction)
    {
      if (synchronizationContext == null)
        throw new ArgumentNullException("synchronizationContext");

      if (asyncAction == null)
        throw new ArgumentNullException("asyncAction");

      var tcs = new TaskCompletionSource<T>();
      synchronizationContext.Post(
        p =>
        {
          try
          {
            // The function's result is passed through the task; exceptions fault the task rather
            // than reaching the caller of Post.
            var result = asyncAction();
            tcs.SetResult(result);
          }
          catch (Exception ex)
          {
            tcs.SetException(ex);
          }
        },
        null);

      return tcs.Task;
    }


    /// <summary>
    /// Provides an asynchronous post of an action.
    /// </summary>
    /// <typeparam name="T">The result type of the asynchronous post.</typeparam>
    /// <param name="synchronizationContext">The source synchronization context.</param>
    /// <param name="asyncAction">
    /// The asynchronous action to post.
    /// Provided action must produce a synchronous result after this call has returned.
    /// </param>
    /// <returns>A task that will resolve when the action has been posted and its result is retrieved.</returns>
    public static Task<T> InvokeAsync<T>(this SynchronizationContext synchronizationContext, Func<Task<T>> asyncAction)
    {
      if (synchronizationContext == null)
        throw new ArgumentNullException("synchronizationContext");

      if (asyncAction == null)
        throw new ArgumentNullException("asyncAction");

      var tcs = new TaskCompletionSource<T>();
      synchronizationContext.Post(
        async p =>
        {
          try
          {
            // Faults of the inner task surface here and are moved to the returned task.
            var result = await asyncAction();
            tcs.SetResult(result);
          }
          catch (Exception ex)
          {
            tcs.SetException(ex);
          }
        },
        null);

      return tcs.Task;
    }
  }
}
