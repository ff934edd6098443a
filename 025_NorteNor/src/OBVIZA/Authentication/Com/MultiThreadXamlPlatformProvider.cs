/*
 * Implements Caliburn.Micro's IPlatformProvider by forwarding each call to a XamlPlatformProvider
 * kept separately for each thread. Every member except InDesignMode first calls Initialize.
 * Initialize creates the calling thread's provider on first use and subscribes to that thread's
 * dispatcher ShutdownFinished. When the dispatcher finishes shutting down, the handler
 * unsubscribes and clears the field, so the next call builds a fresh provider. InDesignMode always
 * reports false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using Action = System.Action;

namespace NorteNor.OBVIZA.Authentication.Com
{
    internal class MultiThreadXamlPlatformProvider : IPlatformProvider
    {
        /// <summary>
        /// ThreadStatic gives each thread its own copy of the field, starting as null, so one
        /// thread never uses another thread's provider.
        /// </summary>
        [ThreadStatic]
        private static IPlatformProvider platformProvider;

        private static void Initialize()
        {
            if (platformProvider != null)
                return;

            platformProvider = new XamlPlatformProvider();
            // Subscribes only when a provider is created, so each provider gets one handler.
            Dispatcher.CurrentDispatcher.ShutdownFinished += OnShutdownFinished;
        }

        private static void OnShutdownFinished(Object sender, EventArgs e)
        {
            var dispatcher = (Dispatcher) sender;
            // Unsubscribing stops a later shutdown from reaching this handler again.
            dispatcher.ShutdownFinished -= OnShutdownFinished;
            platformProvider = null;
        }

        public void BeginOnUIThread(Action action)
        {
            Initialize();
            platformProvider.BeginOnUIThread(action);
        }

        public Task OnUIThreadAsync(Action action)
        {
            Initialize();
            return platformProvider.OnUIThreadAsync(action);
        }

        public void OnUIThread(Action action)
        {
            Initialize();
            platformProvider.OnUIThread(action);
        }

        public Object GetFirstNonGeneratedView(Object view)
        {
            Initialize();
            return platformProvider.GetFirstNonGeneratedView(view);
        }

        public void ExecuteOnFirstLoad(Object view, Action<Object> handler)
        {
            Initialize();
            platformProvider.ExecuteOnFirstLoad(view, handler);
        }

        public void ExecuteOnLayoutUpdated(Object view, Action<Object> handler)
        {
            Initialize();
            platformProvider.ExecuteOnLayoutUpdated(view, handler);
        }

        public Action GetViewCloseAction(Object viewModel, ICollection<Object> views, Boolean? dialogResult)
        {
            Initialize();
            return platformProvider.GetViewCloseAction(viewModel, views, dialogResult);
        }

        /// <summary>
        /// Explicit implementation that always returns false.
        /// </summary>
        Boolean IPlatformProvider.InDesignMode
        {
            get { return false; }
        }
    }
}
