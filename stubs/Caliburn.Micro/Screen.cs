// Stand-in for Caliburn.Micro 3 (outside code, not served): the synchronous screen lifecycle
// (initialize, activate, deactivate, close guard, close) that the project's view models override.
using System;
using System.Collections.Generic;

namespace Caliburn.Micro
{
    public interface IHaveDisplayName
    {
        string DisplayName { get; set; }
    }

    public class ActivationEventArgs : EventArgs
    {
        public bool WasInitialized { get; set; }
    }

    public class DeactivationEventArgs : EventArgs
    {
        public bool WasClosed { get; set; }
    }

    public class ViewAttachedEventArgs : EventArgs
    {
        public object View { get; set; }
        public object Context { get; set; }
    }

    public interface IActivate
    {
        bool IsActive { get; }
        void Activate();
        event EventHandler<ActivationEventArgs> Activated;
    }

    public interface IDeactivate
    {
        event EventHandler<DeactivationEventArgs> AttemptingDeactivation;
        void Deactivate(bool close);
        event EventHandler<DeactivationEventArgs> Deactivated;
    }

    public interface IGuardClose
    {
        void CanClose(Action<bool> callback);
    }

    public interface IClose
    {
        void TryClose(bool? dialogResult = null);
    }

    public interface IChild
    {
        object Parent { get; set; }
    }

    public interface IViewAware
    {
        void AttachView(object view, object context = null);
        object GetView(object context = null);
        event EventHandler<ViewAttachedEventArgs> ViewAttached;
    }

    public interface IScreen : IHaveDisplayName, IActivate, IDeactivate, IGuardClose, IClose, System.ComponentModel.INotifyPropertyChanged
    {
    }

    /// <summary>Keeps the views bound to a view model, one per context.</summary>
    public class ViewAware : PropertyChangedBase, IViewAware
    {
        public static readonly object DefaultContext = new object();

        protected IDictionary<object, object> Views { get; } = new Dictionary<object, object>();

        public event EventHandler<ViewAttachedEventArgs> ViewAttached;

        public virtual void AttachView(object view, object context = null)
        {
            Views[context ?? DefaultContext] = view;
            var platform = PlatformProvider.Current;
            var nonGeneratedView = platform.GetFirstNonGeneratedView(view);
            platform.ExecuteOnFirstLoad(nonGeneratedView, OnViewLoaded);
            OnViewAttached(nonGeneratedView, context);
            ViewAttached?.Invoke(this, new ViewAttachedEventArgs { View = nonGeneratedView, Context = context });
            var activatable = this as IActivate;
            if (activatable == null || activatable.IsActive) platform.ExecuteOnLayoutUpdated(nonGeneratedView, OnViewReady);
            else activatable.Activated += (s, e) => platform.ExecuteOnLayoutUpdated(nonGeneratedView, OnViewReady);
        }

        protected virtual void OnViewAttached(object view, object context) { }

        protected virtual void OnViewLoaded(object view) { }

        protected virtual void OnViewReady(object view) { }

        public virtual object GetView(object context = null)
        {
            Views.TryGetValue(context ?? DefaultContext, out var view);
            return view;
        }
    }

    public class Screen : ViewAware, IScreen, IChild
    {
        private bool isActive;
        private bool isInitialized;
        private object parent;
        private string displayName;

        public Screen()
        {
            displayName = GetType().FullName;
        }

        public virtual object Parent
        {
            get { return parent; }
            set { parent = value; NotifyOfPropertyChange(nameof(Parent)); }
        }

        public virtual string DisplayName
        {
            get { return displayName; }
            set { displayName = value; NotifyOfPropertyChange(nameof(DisplayName)); }
        }

        public bool IsActive
        {
            get { return isActive; }
            private set { isActive = value; NotifyOfPropertyChange(nameof(IsActive)); }
        }

        public bool IsInitialized
        {
            get { return isInitialized; }
            private set { isInitialized = value; NotifyOfPropertyChange(nameof(IsInitialized)); }
        }

        public event EventHandler<ActivationEventArgs> Activated;
        public event EventHandler<DeactivationEventArgs> AttemptingDeactivation;
        public event EventHandler<DeactivationEventArgs> Deactivated;

        /// <summary>Initializes on the first activation only; activating an active screen does nothing.</summary>
        void IActivate.Activate()
        {
            if (IsActive) return;

            var initialized = false;
            if (!IsInitialized)
            {
                IsInitialized = initialized = true;
                OnInitialize();
            }

            IsActive = true;
            OnActivate();
            Activated?.Invoke(this, new ActivationEventArgs { WasInitialized = initialized });
        }

        /// <summary>Deactivates an active screen; close also ends an initialized one and forgets its views.</summary>
        void IDeactivate.Deactivate(bool close)
        {
            if (!IsActive && !(IsInitialized && close)) return;

            AttemptingDeactivation?.Invoke(this, new DeactivationEventArgs { WasClosed = close });
            IsActive = false;
            OnDeactivate(close);
            Deactivated?.Invoke(this, new DeactivationEventArgs { WasClosed = close });
            if (close) Views.Clear();
        }

        protected virtual void OnInitialize() { }

        protected virtual void OnActivate() { }

        protected virtual void OnDeactivate(bool close) { }

        /// <summary>The close guard: says yes unless a screen overrides it.</summary>
        public virtual void CanClose(Action<bool> callback)
        {
            callback(true);
        }

        /// <summary>Asks the parent conductor, or else the view, to close this screen.</summary>
        public virtual void TryClose(bool? dialogResult = null)
        {
            PlatformProvider.Current.GetViewCloseAction(this, Views.Values, dialogResult).OnUIThread();
        }
    }

    public static class ScreenExtensions
    {
        public static void TryActivate(this object potentialActivatable)
        {
            (potentialActivatable as IActivate)?.Activate();
        }

        public static void TryDeactivate(this object potentialDeactivatable, bool close)
        {
            (potentialDeactivatable as IDeactivate)?.Deactivate(close);
        }

        public static void CloseItem(this IConductor conductor, object item)
        {
            conductor.DeactivateItem(item, true);
        }

        /// <summary>The child is activated whenever the parent is.</summary>
        public static void ActivateWith(this IActivate child, IActivate parent)
        {
            EventHandler<ActivationEventArgs> handler = (s, e) => child.Activate();
            parent.Activated += handler;
            var parentDeactivate = parent as IDeactivate;
            if (parentDeactivate != null)
            {
                EventHandler<DeactivationEventArgs> unhook = null;
                unhook = (s, e) =>
                {
                    if (!e.WasClosed) return;
                    parent.Activated -= handler;
                    parentDeactivate.Deactivated -= unhook;
                };
                parentDeactivate.Deactivated += unhook;
            }
        }

        /// <summary>The child is deactivated (and closed) whenever the parent is.</summary>
        public static void DeactivateWith(this IDeactivate child, IDeactivate parent)
        {
            EventHandler<DeactivationEventArgs> handler = null;
            handler = (s, e) =>
            {
                child.Deactivate(e.WasClosed);
                if (e.WasClosed) parent.Deactivated -= handler;
            };
            parent.Deactivated += handler;
        }

        /// <summary>Ties the child's activation and deactivation to the parent's.</summary>
        public static TChild ConductWith<TChild, TParent>(this TChild child, TParent parent)
            where TChild : IActivate, IDeactivate
            where TParent : IActivate, IDeactivate
        {
            child.ActivateWith(parent);
            child.DeactivateWith(parent);
            return child;
        }
    }
}
