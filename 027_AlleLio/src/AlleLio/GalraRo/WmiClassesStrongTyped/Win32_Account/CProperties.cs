using System.Runtime.InteropServices;


namespace AlleLio.GalraRo.WmiClassesStrongTyped.Win32_Account
{
    /// <summary>
    /// Contains common Win32_Account properties.
    /// </summary>
    [ComVisibleAttribute(false)]
    public static class CProperties
    {
        /// <summary>
        /// Account Name
        /// </summary>
        public const string NAME = "Name";
        /// <summary>
        /// SID
        /// </summary>
        public const string SID = "SID";
        /// <summary>
        /// Account Domain
        /// </summary>
        public const string DOMAIN = "Domain";
    }
}
