/*
 * Creates a COM object through the Windows elevation moniker, so it runs with administrator rights
 * in a separate process after a UAC prompt owned by the main window. The class and interface ids
 * come from the GuidAttribute on the two type arguments. The returned proxy is freed with
 * ReleaseObject.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace NorteNor.OBVIZA
{
    public static class ElevatedMoniker
    {
        private const uint CLSCTX_LOCAL_SERVER = 4;

        /// <summary>
        /// With PreserveSig set to false, a failing HRESULT from the call surfaces as an exception
        /// instead of a return code.
        /// </summary>
        [DllImport("ole32.dll", ExactSpelling = true, PreserveSig = false, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Interface)]
        internal static extern object CoGetObject(string pszName, [In] ref BIND_OPTS3 pBindOptions, [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);

        public static TInterface CreateObject<TInterface, TClass>() where TClass : TInterface
        {
            GuidAttribute interfaceGuidAttribute = typeof(TInterface).GetCustomAttributes(typeof(GuidAttribute), false).OfType<GuidAttribute>().FirstOrDefault();
            GuidAttribute classGuidAttribute = typeof(TClass).GetCustomAttributes(typeof(GuidAttribute), false).OfType<GuidAttribute>().FirstOrDefault();
            if (interfaceGuidAttribute == null)
            {
                throw new ArgumentException("Type must contain GuidAttribute.", nameof(TInterface));
            }
            if (classGuidAttribute == null)
            {
                throw new ArgumentException("Type must contain GuidAttribute.", nameof(TClass));
            }

            Guid classGuid = new Guid(classGuidAttribute.Value);
            Guid interfaceGuid = new Guid(interfaceGuidAttribute.Value);

            IntPtr windowHandle = IntPtr.Zero;
            // The main window handle must be read on the UI thread. Caliburn's OnUIThread runs the
            // action before returning, so windowHandle is already set when the bind options use
            // it.
            Caliburn.Micro.Execute.OnUIThread(() => windowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle);

            var bindOptions = new BIND_OPTS3();
            bindOptions.cbStruct = (uint)Marshal.SizeOf(bindOptions);
            bindOptions.hwnd = windowHandle;
            bindOptions.dwClassContext = CLSCTX_LOCAL_SERVER;
            // The moniker names the class to create elevated, with the braces supplied by the "B"
            // format.
            return (TInterface)CoGetObject("Elevation:Administrator!new:" + classGuid.ToString("B"), ref bindOptions, interfaceGuid);
        }

        public static void ReleaseObject(object obj)
        {
            Marshal.ReleaseComObject(obj);
        }

        #region Nested types

        /// <summary>
        /// Field order mirrors the native BIND_OPTS3 layout, and cbStruct must be set to its
        /// marshaled size before the call.
        /// </summary>
        internal struct BIND_OPTS3
        {
            internal uint cbStruct;
            internal uint grfFlags;
            internal uint grfMode;
            internal uint dwTickCountDeadline;
            internal uint dwTrackFlags;
            internal uint dwClassContext;
            internal uint locale;
            private object pServerInfo;
            internal IntPtr hwnd;
        }
        #endregion
    }
}
