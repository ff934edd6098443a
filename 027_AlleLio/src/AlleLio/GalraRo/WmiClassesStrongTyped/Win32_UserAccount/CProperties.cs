using System.Runtime.InteropServices;


namespace AlleLio.GalraRo.WmiClassesStrongTyped.Win32_UserAccount
{
    /// <summary>
    /// Contains common Win32_UserAccount properties.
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
        /// User name in "Firstname Lastname" format
        /// </summary>
        public const string FULLNAME = "FullName";
        /// <summary>
        /// Account Domain
        /// </summary>
        public const string DOMAIN = "Domain";
    }

    /// <summary>
    /// Contains common Win32_UserAccount conditions.
    /// </summary>
    [ComVisibleAttribute(false)]
    public static class CWQLConditions
    {
        /// <summary>
        /// Local user accounts
        /// </summary>
        public const string LOCAL_ACCOUNT_ONLY = "LocalAccount = TRUE";
        /// <summary>
        /// No condition
        /// </summary>
        public const string NO_CONDITION = "";
    }
}
