using System.Runtime.InteropServices;


namespace AlleLio.GalraRo.WmiClassesStrongTyped.Win32_ComputerSystem
{
    #region Properties
    /// <summary>
    /// Contains common Win32_ComputerSystem properties.
    /// </summary>
    [ComVisibleAttribute(false)]
    public static class CProperties
    {
        /// <summary>
        /// Computer Domain
        /// </summary>
        public const string DOMAIN = "Domain";
        /// <summary>
        /// Account Name
        /// </summary>
        public const string NAME = "Name";
    }
    #endregion


    #region Conditions
    /// <summary>
    /// Contains common Win32_ComputerSystem conditions.
    /// </summary>
    [ComVisibleAttribute(false)]
    public static class CWQLConditions
    {
        /// <summary>
        /// No condition
        /// </summary>
        public const string NO_CONDITION = "";
    }
    #endregion
}
