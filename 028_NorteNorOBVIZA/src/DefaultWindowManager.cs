/*
 * Extends the Caliburn window manager in two ways. Popups can open at a shared placement target
 * and close in step with their view model. Created windows inherit title, icon, topmost state and
 * right-to-left layout. DefaultWindowTitle and DefaultPlacementTarget are set by the caller and
 * read each time a window or popup is made. A secondary window takes its title and icon from the
 * application's main window; otherwise the default title and a packaged icon are used.
 */
namespace NorteNor.OBVIZA
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using Caliburn.Micro;

    public class DefaultWindowManager : WindowManager
    {
        public string DefaultWindowTitle
        {
            get;
            set;
        }

        /// <summary>
        /// Used only when a popup's settings hold UseDefaultPlacementTarget set to true. A value
        /// that is not a UIElement leaves the popup with no placement target.
        /// </summary>
        public object DefaultPlacementTarget
        {
            get;
            set;
        }

        public override void ShowPopup(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            // settingsDictionary holds the popup built by the base class from the settings. The
            // located view becomes its content and is marked generated before the model is bound.
            var settingsDictionary = CreatePopup(rootModel, settings);
            var ui = ViewLocator.LocateForModel(rootModel, settingsDictionary, context);
            settingsDictionary.Child = ui;
            settingsDictionary.SetValue(View.IsGeneratedProperty, true);
            ViewModelBinder.Bind(rootModel, settingsDictionary, null);
            Caliburn.Micro.Action.SetTargetWithoutContext(ui, rootModel);
            if (settings != null)
            {
                if (settings.TryGetValue("UseDefaultPlacementTarget", out var value))
                {
                    // Only a boxed bool true passes. A string such as "true", or any other type,
                    // is ignored.
                    if (value as bool? == true)
                    {
                        settingsDictionary.PlacementTarget = DefaultPlacementTarget as UIElement;
                    }
                }
            }

            (rootModel as IActivate)?.Activate();
            // Links both directions: deactivating the model closes the popup, and closing the
            // popup by any means deactivates the model with close set to true.
            if (rootModel is IDeactivate deactivate)
            {
                deactivate.Deactivated += (s, args) =>
                {
                    settingsDictionary.IsOpen = false;
                };
                settingsDictionary.Closed += (s, args) =>
                {
                    deactivate.Deactivate(true);
                };
            }
            // The popup opens only after activation and event wiring are in place, and then
            // captures the mouse.
            settingsDictionary.IsOpen = true;
            settingsDictionary.CaptureMouse();
        }
        protected override Window CreateWindow(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            var window = base.CreateWindow(rootModel, isDialog, context, settings);
            ConfigureTitle(window, rootModel, DefaultWindowTitle);
            ConfigureIcon(window);
            // A window over a topmost owner is made topmost too, so it is not hidden behind its
            // owner.
            if (window.Owner != null && window.Owner.Topmost) window.Topmost = true;
            // Right-to-left layout follows the current UI culture of the calling thread.
            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft) window.FlowDirection = FlowDirection.RightToLeft;
            return window;
        }


        private static void ConfigureTitle(Window window, object rootModel, string defaultWindowTitle)
        {
            // Only a title equal to the model's ToString text is replaced. Any other title is
            // kept.
            if (window.Title != rootModel.ToString()) return;

            // Example: with the main window titled Setup, every other window gets Setup. The main
            // window itself falls through to DefaultWindowTitle when that is not empty.
            if (Application.Current != null && Application.Current.MainWindow != null && !Application.Current.MainWindow.Equals(window))
            {
                window.Title = Application.Current.MainWindow.Title;
                return;
            }

            if (!string.IsNullOrEmpty(defaultWindowTitle)) window.Title = defaultWindowTitle;
        }


        private static void ConfigureIcon(Window window)
        {
            if (window.Icon != null) return;

            if (Application.Current != null && Application.Current.MainWindow != null && !Application.Current.MainWindow.Equals(window))
            {
                window.Icon = Application.Current.MainWindow.Icon;
                return;
            }

            // Reached for the main window, or when no application main window exists. The icon is
            // loaded from Assets/App.ico inside the assembly named in the pack URI.
            var icon = new System.Windows.Media.Imaging.BitmapImage();
            icon.BeginInit();
            icon.UriSource = new Uri("pack://application:,,,/NorteNor.OBVIZA;component/Assets/App.ico", UriKind.Absolute);
            icon.EndInit();
            window.Icon = icon;
        }
    }
}
