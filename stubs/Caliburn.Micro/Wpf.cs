// Stand-in for the WPF part of Caliburn.Micro 3 (outside code, not served): plain view location,
// binding, windows and popups, the XAML platform provider, assembly list and bootstrapper.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    public static class AssemblySource
    {
        /// <summary>The assemblies searched for views.</summary>
        public static readonly IObservableCollection<Assembly> Instance = new BindableCollection<Assembly>();
    }

    public static class View
    {
        /// <summary>Marks a container that the framework made around a located view.</summary>
        public static readonly DependencyProperty IsGeneratedProperty =
            DependencyProperty.RegisterAttached("IsGenerated", typeof(bool), typeof(View), new PropertyMetadata(false));

        public static bool GetIsGenerated(DependencyObject d) { return (bool)d.GetValue(IsGeneratedProperty); }

        /// <summary>Shows the view of a view model inside a ContentControl: located, bound and set as its content.</summary>
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.RegisterAttached("Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static object GetModel(DependencyObject d) { return d.GetValue(ModelProperty); }

        public static void SetModel(DependencyObject d, object value) { d.SetValue(ModelProperty, value); }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ContentControl host)) return;
            if (e.NewValue == null)
            {
                host.Content = null;
                return;
            }

            var view = ViewLocator.LocateForModel(e.NewValue, host, null);
            ViewModelBinder.Bind(e.NewValue, view, null);
            host.Content = view;
        }

        public static void SetIsGenerated(DependencyObject d, bool value) { d.SetValue(IsGeneratedProperty, value); }
    }

    public static class ViewLocator
    {
        /// <summary>Finds the view type by name: "…ViewModel" becomes "…View", searched in the model's assembly and AssemblySource.</summary>
        public static Func<Type, DependencyObject, object, Type> LocateTypeForModelType = (modelType, displayLocation, context) =>
        {
            var viewName = modelType.FullName.Replace("ViewModel", "View");
            return new[] { modelType.Assembly }.Concat(AssemblySource.Instance)
                .Select(a => a.GetType(viewName, false))
                .FirstOrDefault(t => t != null);
        };

        public static Func<Type, DependencyObject, object, UIElement> LocateForModelType = (modelType, displayLocation, context) =>
        {
            var viewType = LocateTypeForModelType(modelType, displayLocation, context);
            if (viewType == null) return new TextBlock { Text = "Cannot find view for " + modelType + "." };
            return (UIElement)Activator.CreateInstance(viewType);
        };

        /// <summary>Reuses a view that the model already holds for the context, else locates one by type.</summary>
        public static Func<object, DependencyObject, object, UIElement> LocateForModel = (model, displayLocation, context) =>
        {
            if (model is IViewAware viewAware && viewAware.GetView(context) is UIElement view && !(view is Window))
            {
                return view;
            }

            return LocateForModelType(model.GetType(), displayLocation, context);
        };
    }

    public static class ViewModelBinder
    {
        /// <summary>Kept for the callers that switch conventions off; this stand-in applies none.</summary>
        public static bool ApplyConventionsByDefault = true;

        public static Action<object, DependencyObject, object> Bind = (viewModel, view, context) =>
        {
            var element = PlatformProvider.Current.GetFirstNonGeneratedView(view) as FrameworkElement ?? view as FrameworkElement;
            if (element != null)
            {
                Action.SetTargetWithoutContext(element, viewModel);
                element.DataContext = viewModel;
            }

            (viewModel as IViewAware)?.AttachView(view, context);
        };
    }

    /// <summary>Runs UI work on the dispatcher of the thread that created it and watches WPF views.</summary>
    public class XamlPlatformProvider : DefaultPlatformProvider
    {
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

        public override bool InDesignMode => System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject());

        public override void BeginOnUIThread(System.Action action) { dispatcher.BeginInvoke(action); }

        public override Task OnUIThreadAsync(System.Action action) { return dispatcher.InvokeAsync(action).Task; }

        public override void OnUIThread(System.Action action)
        {
            if (dispatcher.CheckAccess()) action();
            else dispatcher.Invoke(action);
        }

        public override object GetFirstNonGeneratedView(object view)
        {
            var dependencyObject = view as DependencyObject;
            if (dependencyObject == null || !View.GetIsGenerated(dependencyObject)) return view;
            if (dependencyObject is ContentControl contentControl) return contentControl.Content;
            if (dependencyObject is Popup popup) return popup.Child;
            return view;
        }

        public override void ExecuteOnFirstLoad(object view, Action<object> handler)
        {
            var element = view as FrameworkElement;
            if (element == null) return;
            if (element.IsLoaded)
            {
                handler(element);
                return;
            }

            RoutedEventHandler loaded = null;
            loaded = (s, e) =>
            {
                element.Loaded -= loaded;
                handler(element);
            };
            element.Loaded += loaded;
        }

        public override void ExecuteOnLayoutUpdated(object view, Action<object> handler)
        {
            var element = view as FrameworkElement;
            if (element == null) return;

            EventHandler updated = null;
            updated = (s, e) =>
            {
                element.LayoutUpdated -= updated;
                handler(element);
            };
            element.LayoutUpdated += updated;
        }

        public override System.Action GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            if ((viewModel as IChild)?.Parent is IConductor conductor) return () => conductor.CloseItem(viewModel);

            foreach (var view in views)
            {
                if (view is Window window)
                {
                    return () =>
                    {
                        if (dialogResult != null && System.Windows.Interop.ComponentDispatcher.IsThreadModal) window.DialogResult = dialogResult;
                        window.Close();
                    };
                }

                if (view is Popup popup) return () => popup.IsOpen = false;
            }

            return base.GetViewCloseAction(viewModel, views, dialogResult);
        }
    }

    public interface IWindowManager
    {
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);
        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
        void ShowPopup(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    /// <summary>Shows view models in windows and popups; the window's life follows the model's.</summary>
    public class WindowManager : IWindowManager
    {
        public virtual bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            return CreateWindow(rootModel, true, context, settings).ShowDialog();
        }

        public virtual void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = CreateWindow(rootModel, false, context, settings);
            if (Application.Current != null && Application.Current.MainWindow == null) Application.Current.MainWindow = window;
            window.Show();
        }

        public virtual void ShowPopup(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var popup = CreatePopup(rootModel, settings);
            popup.Child = ViewLocator.LocateForModel(rootModel, popup, context);
            ViewModelBinder.Bind(rootModel, popup.Child, context);
            popup.IsOpen = true;
        }

        protected virtual Popup CreatePopup(object rootModel, IDictionary<string, object> settings)
        {
            var popup = new Popup { Placement = PlacementMode.MousePoint, AllowsTransparency = true, StaysOpen = false };
            ApplySettings(popup, settings);
            return popup;
        }

        protected virtual Window CreateWindow(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            var view = EnsureWindow(rootModel, ViewLocator.LocateForModel(rootModel, null, context), isDialog);
            ViewModelBinder.Bind(rootModel, view, context);

            if (rootModel is IHaveDisplayName && BindingOperations.GetBinding(view, Window.TitleProperty) == null)
            {
                view.SetBinding(Window.TitleProperty, new Binding("DisplayName") { Mode = BindingMode.TwoWay });
            }

            ApplySettings(view, settings);
            new WindowConductor(rootModel, view);
            return view;
        }

        protected virtual Window EnsureWindow(object model, object view, bool isDialog)
        {
            var window = view as Window;
            if (window == null)
            {
                window = new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
                window.SetValue(View.IsGeneratedProperty, true);
            }

            var owner = InferOwnerOf(window);
            if (owner != null && isDialog)
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.Owner = owner;
            }
            else if (owner == null)
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            return window;
        }

        protected virtual Window InferOwnerOf(Window window)
        {
            var application = Application.Current;
            if (application == null) return null;
            var active = application.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? application.MainWindow;
            return active == window ? null : active;
        }

        /// <summary>Each setting names a property of the target and its value.</summary>
        protected bool ApplySettings(object target, IEnumerable<KeyValuePair<string, object>> settings)
        {
            if (settings == null) return false;
            var type = target.GetType();
            foreach (var pair in settings)
            {
                type.GetProperty(pair.Key)?.SetValue(target, pair.Value, null);
            }
            return true;
        }

        /// <summary>Activates the model with its window, asks its close guard when the window closes, and closes the window when the model closes.</summary>
        private class WindowConductor
        {
            private readonly object model;
            private readonly Window view;
            private bool deactivatingFromView;
            private bool deactivateFromViewModel;
            private bool actuallyClosing;

            public WindowConductor(object model, Window view)
            {
                this.model = model;
                this.view = view;

                (model as IActivate)?.Activate();
                if (model is IDeactivate deactivatable)
                {
                    view.Closed += Closed;
                    deactivatable.Deactivated += Deactivated;
                }

                if (model is IGuardClose) view.Closing += Closing;
            }

            private void Closed(object sender, EventArgs e)
            {
                view.Closed -= Closed;
                view.Closing -= Closing;
                if (deactivateFromViewModel) return;

                deactivatingFromView = true;
                ((IDeactivate)model).Deactivate(true);
                deactivatingFromView = false;
            }

            private void Deactivated(object sender, DeactivationEventArgs e)
            {
                if (!e.WasClosed) return;
                ((IDeactivate)model).Deactivated -= Deactivated;
                if (deactivatingFromView) return;

                deactivateFromViewModel = true;
                actuallyClosing = true;
                view.Close();
                actuallyClosing = false;
                deactivateFromViewModel = false;
            }

            private void Closing(object sender, System.ComponentModel.CancelEventArgs e)
            {
                if (e.Cancel || actuallyClosing)
                {
                    actuallyClosing = false;
                    return;
                }

                // The project's close guards answer at once (after their own dialog).
                var canCloseNow = false;
                ((IGuardClose)model).CanClose(canClose => canCloseNow = canClose);
                e.Cancel = !canCloseNow;
            }
        }
    }

    public abstract class BootstrapperBase
    {
        private readonly bool useApplication;
        private bool isInitialized;

        protected BootstrapperBase(bool useApplication = true)
        {
            this.useApplication = useApplication;
        }

        // Held as object, so that a bootstrapper's non-UI part loads where WPF is absent (Mono).
        private object application;

        protected Application Application
        {
            get { return (Application)application; }
            set { application = value; }
        }

        /// <summary>Sets up the platform, the assemblies, the container (Configure) and the service locator, once.</summary>
        public void Initialize()
        {
            if (isInitialized) return;
            isInitialized = true;

            PlatformProvider.Current = new XamlPlatformProvider();
            if (Execute.InDesignMode) return;

            foreach (var assembly in SelectAssemblies())
            {
                if (!AssemblySource.Instance.Contains(assembly)) AssemblySource.Instance.Add(assembly);
            }

            Configure();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;

            if (useApplication)
            {
                Application = Application.Current;
                PrepareApplication();
            }
        }

        protected virtual void PrepareApplication()
        {
            Application.Startup += OnStartup;
            Application.DispatcherUnhandledException += OnUnhandledException;
            Application.Exit += OnExit;
        }

        protected virtual void Configure() { }

        protected virtual IEnumerable<Assembly> SelectAssemblies()
        {
            return new[] { GetType().Assembly };
        }

        protected virtual object GetInstance(Type service, string key)
        {
            return Activator.CreateInstance(service);
        }

        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            return new[] { Activator.CreateInstance(service) };
        }

        protected virtual void BuildUp(object instance) { }

        protected virtual void OnStartup(object sender, StartupEventArgs e) { }

        protected virtual void OnExit(object sender, EventArgs e) { }

        protected virtual void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) { }

        protected void DisplayRootViewFor<TViewModel>(IDictionary<string, object> settings = null)
        {
            IoC.Get<IWindowManager>().ShowWindow(IoC.GetInstance(typeof(TViewModel), null), null, settings);
        }
    }
}
