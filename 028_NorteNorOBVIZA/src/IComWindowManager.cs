/*
 * Extends the Caliburn.Micro window manager with a settable native parent window handle.
 */
using System;
using System.Windows.Interop;

namespace NorteNor.OBVIZA
{
    public interface IComWindowManager: Caliburn.Micro.IWindowManager
    {
        IntPtr ParentHwnd { get; set; }
    }
}
