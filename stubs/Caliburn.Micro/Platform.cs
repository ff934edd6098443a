// Stand-in for Caliburn.Micro 3 (outside code, not served): the platform provider seam, UI-thread
// helpers, the service locator, the event aggregator and coroutines, as far as the project calls them.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Caliburn.Micro
{
    public interface IPlatformProvider
    {
        bool InDesignMode { get; }
        void BeginOnUIThread(System.Action action);
        Task OnUIThreadAsync(System.Action action);
        void OnUIThread(System.Action action);
        object GetFirstNonGeneratedView(object view);
        void ExecuteOnFirstLoad(object view, Action<object> handler);
        void ExecuteOnLayoutUpdated(object view, Action<object> handler);
        System.Action GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult);
    }

    /// <summary>Runs everything on the calling thread; views are not watched.</summary>
    public class DefaultPlatformProvider : IPlatformProvider
    {
        public virtual bool InDesignMode => false;

        public virtual void BeginOnUIThread(System.Action action) { action(); }

        public virtual Task OnUIThreadAsync(System.Action action) { return Task.Run(action); }

        public virtual void OnUIThread(System.Action action) { action(); }

        public virtual object GetFirstNonGeneratedView(object view) { return view; }

        public virtual void ExecuteOnFirstLoad(object view, Action<object> handler) { }

        public virtual void ExecuteOnLayoutUpdated(object view, Action<object> handler) { }

        /// <summary>A conducted view model is closed by its conductor; otherwise the first view with a Close method is closed.</summary>
        public virtual System.Action GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            if ((viewModel as IChild)?.Parent is IConductor conductor) return () => conductor.CloseItem(viewModel);

            foreach (var view in views)
            {
                var close = view.GetType().GetMethod("Close", Type.EmptyTypes);
                if (close != null) return () => close.Invoke(view, null);
            }

            return () => { };
        }
    }

    public static class PlatformProvider
    {
        public static IPlatformProvider Current { get; set; } = new DefaultPlatformProvider();
    }

    public static class Execute
    {
        public static bool InDesignMode => PlatformProvider.Current.InDesignMode;

        public static void BeginOnUIThread(this System.Action action) { PlatformProvider.Current.BeginOnUIThread(action); }

        public static Task OnUIThreadAsync(this System.Action action) { return PlatformProvider.Current.OnUIThreadAsync(action); }

        public static void OnUIThread(this System.Action action) { PlatformProvider.Current.OnUIThread(action); }
    }

    /// <summary>The service locator that the bootstrapper fills in.</summary>
    public static class IoC
    {
        public static Func<Type, string, object> GetInstance = (service, key) => throw new InvalidOperationException("IoC is not initialized.");

        public static Func<Type, IEnumerable<object>> GetAllInstances = service => throw new InvalidOperationException("IoC is not initialized.");

        public static Action<object> BuildUp = instance => { };

        public static T Get<T>(string key = null) { return (T)GetInstance(typeof(T), key); }
    }

    /// <summary>Registered by the hosts as a service; nothing in the project publishes through it.</summary>
    public interface IEventAggregator
    {
    }

    public class EventAggregator : IEventAggregator
    {
    }

    public class ResultCompletionEventArgs : EventArgs
    {
        public Exception Error { get; set; }
        public bool WasCancelled { get; set; }
    }

    public class CoroutineExecutionContext
    {
        public object Source { get; set; }
        public object View { get; set; }
        public object Target { get; set; }
    }

    public interface IResult
    {
        void Execute(CoroutineExecutionContext context);
        event EventHandler<ResultCompletionEventArgs> Completed;
    }

    public static class Coroutine
    {
        /// <summary>Runs the results one after another; an error or a cancel stops the rest.</summary>
        public static void BeginExecute(IEnumerator<IResult> coroutine, CoroutineExecutionContext context = null, EventHandler<ResultCompletionEventArgs> callback = null)
        {
            if (!coroutine.MoveNext())
            {
                callback?.Invoke(null, new ResultCompletionEventArgs());
                return;
            }

            var result = coroutine.Current;
            EventHandler<ResultCompletionEventArgs> completed = null;
            completed = (s, e) =>
            {
                result.Completed -= completed;
                if (e.Error != null || e.WasCancelled) callback?.Invoke(null, e);
                else BeginExecute(coroutine, context, callback);
            };
            result.Completed += completed;
            result.Execute(context ?? new CoroutineExecutionContext());
        }
    }
}
