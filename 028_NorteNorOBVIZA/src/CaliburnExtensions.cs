/*
 * Replaces the framework's default action invocation. The new one marks routed events handled,
 * invokes the target method with bound parameters, and refuses to start a method again while a
 * Task it returned is still running. EnableActionMessageExtensions must be called once at startup
 * to install InvokeAction. Non-task results follow the coroutine path: a single IResult or a
 * sequence of them becomes an enumerator and runs with the action's source, view and target.
 */
using Caliburn.Micro;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace NorteNor.OBVIZA
{
    public static class CaliburnExtensions
    {
        /// <summary>
        /// Methods whose returned Task has not finished. They are keyed by MethodInfo alone, so a
        /// pending call blocks the same method on any target.
        /// </summary>
        private static readonly List<MethodInfo> executingMethods = new List<MethodInfo>();
   
        public static void EnableActionMessageExtensions()
        {
            ActionMessage.InvokeAction = InvokeAction;
        }

        private static async void InvokeAction(ActionExecutionContext context)
        {
            {
                // The event is marked handled before the duplicate check, so it stops routing even
                // when the call is skipped.
                if (context.EventArgs is RoutedEventArgs routedEventArgs)
                {
                    routedEventArgs.Handled = true;
                }
            }
            // A second trigger of a method still awaiting its Task returns here without invoking
            // it.
            if (executingMethods.Contains(context.Method))
            {
                return;
            }
            var parameterInfo = context.Method.GetParameters();
            var parameters = MessageBinder.DetermineParameters(context, parameterInfo);
            var methodResult = context.Method.Invoke(context.Target, parameters);
            if (methodResult is System.Threading.Tasks.Task task)
            {
                try
                {
                    // Added only after Invoke has returned the task. Removed in finally, so a
                    // faulted or cancelled task still frees the method for the next call.
                    executingMethods.Add(context.Method);
                    await task;
                }
                finally
                {
                    executingMethods.Remove(context.Method);
                }
            }
            else
            {
                // Wrapping a single IResult in a one-element array lets the next two checks turn
                // it into an enumerator, like any IEnumerable of IResult.
                if (methodResult is IResult result)
                {
                    methodResult = new IResult[]
                    {
                    result
                    };
                }
                if (methodResult is IEnumerable<IResult> enumerable)
                {
                    methodResult = enumerable.GetEnumerator();
                }
                if (methodResult is IEnumerator<IResult> enumerator)
                {
                    Coroutine.BeginExecute(enumerator, new CoroutineExecutionContext
                    {
                        Source = context.Source,
                        View = context.View,
                        Target = context.Target
                    });
                }
            }
        }
    }
}
