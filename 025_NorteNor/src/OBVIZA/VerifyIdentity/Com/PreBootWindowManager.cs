/*
 * Window manager whose windows are never visible to the user. CreateWindow locates and binds the
 * view as usual. It then makes the window transparent at zero opacity, borderless, left off the
 * taskbar and not activated. Each window closes itself on its first ContentRendered.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using Caliburn.Micro;
using NorteNor.OBVIZA.VerifyIdentity;
using NorteNor.Interop.Core;
using NorteNor.Interop.OBVIZA;
using WindowState = System.Windows.WindowState;

namespace NorteNor.OBVIZA.VerifyIdentity.Com
{
    internal class PreBootWindowManager : WindowManager, IComWindowManager
    {
        public IntPtr ParentHwnd
        {
            get;
            set;
        }

        protected override Window CreateWindow(Object rootModel, Boolean isDialog, Object context, IDictionary<String, Object> settings)
        {
            var view = EnsureWindow(rootModel, ViewLocator.LocateForModel(rootModel, null, context), isDialog);
            ViewModelBinder.Bind(rootModel, view, context);

            view.AllowsTransparency = true;
            view.Opacity = 0;
            view.ShowInTaskbar = false;
            view.ShowActivated = false;
            view.WindowStyle = WindowStyle.None;
            // Closing right after the first render lets binding and loading run before the window
            // goes away.
            view.ContentRendered += (s, args) => ((Window) s).Close();
            return view;
        }
    }
}
