using System.Runtime.InteropServices;


namespace AlleLio.GalraRo.WmiClassesStrongTyped.Win32_LogonSession
{
    /// <summary>
    /// Contains common Win32_LogonSessions properties.
    /// </summary>
    [ComVisibleAttribute(false)]
    public static class CProperties
    {
        /// <summary>
        /// Login type.
        /// </summary>
        public const string LogonType = "LogonType";


        #region Enumaration

        /// <summary>
        /// Enumeration values for the <code>LogonType</code> property.
        /// </summary>
        [ComVisibleAttribute(false)]
        public enum LogonTypeValue : uint
        {
            /// <summary>
            /// Local system.
            /// </summary>
            System = 0,
            /// <summary>
            /// Interactive.
            /// </summary>
            Interactive = 2,
            /// <summary>
            /// Network.
            /// </summary>
            Network = 3,
            /// <summary>
            /// Batch.
            /// </summary>
            Batch = 4,
            /// <summary>
            /// Service.
            /// </summary>
            Service = 5,
            /// <summary>
            /// Proxy.
            /// </summary>
            Proxy = 6,
            /// <summary>
            /// Unlock.
            /// </summary>
            Unlock = 7,
            /// <summary>
            /// Network clear text.
            /// </summary>
            NetworkClearText = 8,
            /// <summary>
            /// New credentials.
            /// </summary>
            NewCredentials = 9,
            /// <summary>
            /// Remote interactive.
            /// </summary>
            RemoteInteractive = 10,
            /// <summary>
            /// Cached interative.
            /// </summary>
            CachedInterative = 11,
            /// <summary>
            /// Cached remote interactive.
            /// </summary>
            CachedRemoteInteractive = 12,
            /// <summary>
            /// Cached unlock.
            /// </summary>
            CachedUnlock = 13,
            /// <summary>
            /// Not available.
            /// </summary>
            NotAvailable = 0xffffffff,
        }
        #endregion
    }
}
