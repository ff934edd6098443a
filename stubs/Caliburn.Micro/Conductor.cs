// Stand-in for Caliburn.Micro 3 (outside code, not served): conductors that own child screens,
// activate them with themselves and ask each child's close guard before closing it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Caliburn.Micro
{
    public class ActivationProcessedEventArgs : EventArgs
    {
        public object Item { get; set; }
        public bool Success { get; set; }
    }

    public interface IParent
    {
        System.Collections.IEnumerable GetChildren();
    }

    public interface IParent<out T> : IParent
    {
        new IEnumerable<T> GetChildren();
    }

    public interface IConductor : IParent
    {
        void ActivateItem(object item);
        void DeactivateItem(object item, bool close);
        event EventHandler<ActivationProcessedEventArgs> ActivationProcessed;
    }

    public interface ICloseStrategy<T>
    {
        /// <summary>Asks each item's close guard in turn; the callback gets whether all may close, and those that may.</summary>
        void Execute(IEnumerable<T> toClose, Action<bool, IEnumerable<T>> callback);
    }

    public class DefaultCloseStrategy<T> : ICloseStrategy<T>
    {
        public void Execute(IEnumerable<T> toClose, Action<bool, IEnumerable<T>> callback)
        {
            Evaluate(toClose.GetEnumerator(), true, new List<T>(), callback);
        }

        private static void Evaluate(IEnumerator<T> items, bool canCloseAll, List<T> closable, Action<bool, IEnumerable<T>> callback)
        {
            while (items.MoveNext())
            {
                var item = items.Current;
                if (item is IGuardClose guard)
                {
                    // The guard may answer later (after a dialog), so the rest continues from its callback.
                    guard.CanClose(canClose =>
                    {
                        if (canClose) closable.Add(item);
                        Evaluate(items, canCloseAll && canClose, closable, callback);
                    });
                    return;
                }

                closable.Add(item);
            }

            callback(canCloseAll, closable);
        }
    }

    public abstract class ConductorBase<T> : Screen, IConductor, IParent<T> where T : class
    {
        private ICloseStrategy<T> closeStrategy;

        public ICloseStrategy<T> CloseStrategy
        {
            get { return closeStrategy ?? (closeStrategy = new DefaultCloseStrategy<T>()); }
            set { closeStrategy = value; }
        }

        public event EventHandler<ActivationProcessedEventArgs> ActivationProcessed;

        void IConductor.ActivateItem(object item) { ActivateItem((T)item); }

        void IConductor.DeactivateItem(object item, bool close) { DeactivateItem((T)item, close); }

        System.Collections.IEnumerable IParent.GetChildren() { return GetChildren(); }

        public abstract IEnumerable<T> GetChildren();

        public abstract void ActivateItem(T item);

        public abstract void DeactivateItem(T item, bool close);

        protected virtual void OnActivationProcessed(T item, bool success)
        {
            if (item == null) return;
            ActivationProcessed?.Invoke(this, new ActivationProcessedEventArgs { Item = item, Success = success });
        }

        /// <summary>Makes this conductor the item's parent.</summary>
        protected virtual T EnsureItem(T newItem)
        {
            if (newItem is IChild child && child.Parent != this) child.Parent = this;
            return newItem;
        }
    }

    public abstract class ConductorBaseWithActiveItem<T> : ConductorBase<T> where T : class
    {
        private T activeItem;

        public T ActiveItem
        {
            get { return activeItem; }
            set { ActivateItem(value); }
        }

        /// <summary>Deactivates (or closes) the old item, then activates the new one if this conductor is active.</summary>
        protected virtual void ChangeActiveItem(T newItem, bool closePrevious)
        {
            activeItem.TryDeactivate(closePrevious);
            newItem = EnsureItem(newItem);
            if (IsActive) newItem.TryActivate();
            activeItem = newItem;
            NotifyOfPropertyChange(nameof(ActiveItem));
            OnActivationProcessed(activeItem, true);
        }
    }

    /// <summary>Conducts one item at a time; switching first asks the old item's close guard.</summary>
    public partial class Conductor<T> : ConductorBaseWithActiveItem<T> where T : class
    {
        public override void ActivateItem(T item)
        {
            if (item != null && item.Equals(ActiveItem))
            {
                if (IsActive) item.TryActivate();
                OnActivationProcessed(item, true);
                return;
            }

            CloseStrategy.Execute(new[] { ActiveItem }, (canClose, items) =>
            {
                if (canClose) ChangeActiveItem(item, true);
                else OnActivationProcessed(item, false);
            });
        }

        public override void DeactivateItem(T item, bool close)
        {
            if (item == null || !item.Equals(ActiveItem)) return;

            CloseStrategy.Execute(new[] { ActiveItem }, (canClose, items) =>
            {
                if (canClose) ChangeActiveItem(null, close);
            });
        }

        public override void CanClose(Action<bool> callback)
        {
            CloseStrategy.Execute(new[] { ActiveItem }, (canClose, items) => callback(canClose));
        }

        protected override void OnActivate() { ActiveItem.TryActivate(); }

        protected override void OnDeactivate(bool close) { ActiveItem.TryDeactivate(close); }

        public override IEnumerable<T> GetChildren()
        {
            return ActiveItem == null ? new T[0] : new[] { ActiveItem };
        }

        public partial class Collection
        {
            /// <summary>Keeps a list of items of which one is active.</summary>
            public class OneActive : ConductorBaseWithActiveItem<T>
            {
                public OneActive()
                {
                    Items.CollectionChanged += (s, e) => CollectionConductor.Update(this, Items, e);
                }

                public BindableCollection<T> Items { get; } = new BindableCollection<T>();

                public override IEnumerable<T> GetChildren() { return Items; }

                public override void ActivateItem(T item)
                {
                    if (item != null && item.Equals(ActiveItem))
                    {
                        if (IsActive) item.TryActivate();
                        OnActivationProcessed(item, true);
                        return;
                    }

                    ChangeActiveItem(item, false);
                }

                public override void DeactivateItem(T item, bool close)
                {
                    CollectionConductor.DeactivateItem(CloseStrategy, item, close, CloseItemCore);
                }

                private void CloseItemCore(T item)
                {
                    if (item.Equals(ActiveItem)) ChangeActiveItem(NextItem(Items.IndexOf(item)), true);
                    else item.TryDeactivate(true);
                    Items.Remove(item);
                }

                /// <summary>The item before the closed one, or the one after it when it was first.</summary>
                private T NextItem(int index)
                {
                    if (index > 0) return Items[index - 1];
                    return Items.Count > 1 ? Items[1] : null;
                }

                public override void CanClose(Action<bool> callback)
                {
                    CollectionConductor.CanClose(CloseStrategy, Items, CloseItemCore, callback);
                }

                protected override void OnActivate() { ActiveItem.TryActivate(); }

                protected override void OnDeactivate(bool close)
                {
                    if (!close)
                    {
                        ActiveItem.TryDeactivate(false);
                        return;
                    }

                    foreach (var item in Items.ToList()) item.TryDeactivate(true);
                    Items.Clear();
                }

                protected override T EnsureItem(T newItem)
                {
                    if (newItem != null && !Items.Contains(newItem)) Items.Add(newItem);
                    return base.EnsureItem(newItem);
                }
            }

            /// <summary>Keeps a list of items that are all active with the conductor.</summary>
            public class AllActive : ConductorBase<T>
            {
                public AllActive()
                {
                    Items.CollectionChanged += (s, e) => CollectionConductor.Update(this, Items, e);
                }

                public BindableCollection<T> Items { get; } = new BindableCollection<T>();

                public override IEnumerable<T> GetChildren() { return Items; }

                public override void ActivateItem(T item)
                {
                    if (item == null) return;

                    item = EnsureItem(item);
                    if (IsActive) item.TryActivate();
                    OnActivationProcessed(item, true);
                }

                public override void DeactivateItem(T item, bool close)
                {
                    CollectionConductor.DeactivateItem(CloseStrategy, item, close, CloseItemCore);
                }

                private void CloseItemCore(T item)
                {
                    item.TryDeactivate(true);
                    Items.Remove(item);
                }

                public override void CanClose(Action<bool> callback)
                {
                    CollectionConductor.CanClose(CloseStrategy, Items, CloseItemCore, callback);
                }

                protected override void OnActivate()
                {
                    foreach (var item in Items.ToList()) item.TryActivate();
                }

                protected override void OnDeactivate(bool close)
                {
                    foreach (var item in Items.ToList()) item.TryDeactivate(close);
                    if (close) Items.Clear();
                }

                protected override T EnsureItem(T newItem)
                {
                    if (!Items.Contains(newItem)) Items.Add(newItem);
                    return base.EnsureItem(newItem);
                }
            }
        }
    }

    internal static class CollectionConductor
    {
        /// <summary>Deactivates the item, or closes it once its close guard agrees.</summary>
        public static void DeactivateItem<T>(ICloseStrategy<T> closeStrategy, T item, bool close, Action<T> closeItem) where T : class
        {
            if (item == null) return;

            if (!close)
            {
                item.TryDeactivate(false);
                return;
            }

            closeStrategy.Execute(new[] { item }, (canClose, closable) =>
            {
                if (canClose) closeItem(item);
            });
        }

        /// <summary>Asks every item; when some refuse, the items that agreed are closed anyway and the others stay.</summary>
        public static void CanClose<T>(ICloseStrategy<T> closeStrategy, IList<T> items, Action<T> closeItem, Action<bool> callback)
        {
            closeStrategy.Execute(items.ToList(), (canClose, closable) =>
            {
                if (!canClose)
                {
                    foreach (var item in closable.ToList()) closeItem(item);
                }
                callback(canClose);
            });
        }

        /// <summary>Items added to a conductor's list get it as their parent; removed ones lose it.</summary>
        public static void Update<T>(object conductor, IEnumerable<T> items, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (var child in items.OfType<IChild>()) child.Parent = conductor;
                return;
            }

            if (e.OldItems != null)
            {
                foreach (var child in e.OldItems.OfType<IChild>())
                {
                    if (child.Parent == conductor) child.Parent = null;
                }
            }

            if (e.NewItems != null)
            {
                foreach (var child in e.NewItems.OfType<IChild>()) child.Parent = conductor;
            }
        }
    }
}
