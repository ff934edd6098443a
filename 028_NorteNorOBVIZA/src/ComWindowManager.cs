namespace NorteNor.OBVIZA
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Interop;

    /// <summary>
    /// The window manager of the COM entry points: the windows it creates are owned by the
    /// caller's window (ParentHwnd), so they stay modal to a host that is no WPF application.
    /// </summary>
    public class ComWindowManager : DefaultWindowManager, IComWindowManager
    {
        public IntPtr ParentHwnd { get; set; }

        /// <summary>Whether a splash screen covers the time until a window has drawn its content (the first, slow start).</summary>
        public bool ShowSplashScreen { get; set; } = true;

        protected override Window CreateWindow(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            var window = base.CreateWindow(rootModel, isDialog, context, settings);
            if (ParentHwnd != IntPtr.Zero)
            {
                new WindowInteropHelper(window).Owner = ParentHwnd;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            if (ShowSplashScreen)
            {
                var splashScreen = new SplashScreen(typeof(ComWindowManager).Assembly, "Assets/App.ico");
                splashScreen.Show(false);
                window.ContentRendered += (s, e) => splashScreen.Close(TimeSpan.Zero);
            }

            return window;
        }
    }
}
