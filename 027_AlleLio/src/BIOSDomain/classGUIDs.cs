/*
 * Holds fixed GUID strings for plugin, domain and token interfaces, along with class identifiers
 * carrying matching names. They are bare hex groups without braces, and callers only read these
 * constants.
 */
namespace BIOSDomain
{
    /// <summary>
    /// Because these are const, each value is copied into every referencing assembly at compile
    /// time, so changing one means rebuilding those assemblies too.
    /// </summary>
    public class classGUIDs 
    {
        #region Interface GUIDs

        public const string sIPTPluginCATid = "F2D5ADE7-CB50-4f2e-A748-4EC26AB92298";
        public const string sIPTPlugin = "8D0620AC-20FC-4440-9753-325EF5D3F276";
        public const string sIPTDomainPolicyManager = "7732725E-BBF9-4247-AC17-745EB6C659EC";
        public const string sIPTDomainActivator = "32BF9B6D-334C-4e5c-92DD-06CD08BC5193";

        public const string sIPTDomainTokenConfigurator = "821C3D28-AF17-493F-AF7D-5D1A4D5A26FF";

        public const string sIPTAuthentication = "A2002D70-F1D1-445d-A3F1-57C60DED8C9B";

        public const string sIPTTokenConfigManager = "EB90351C-AF43-4b6d-B84F-AA11D9AAC4DD";

        #endregion

        #region Class GUIDs

        /// <summary>
        /// Each class constant has an interface constant above with the same name suffix, except
        /// sIPTPluginCATid, which has no class counterpart.
        /// </summary>
        public const string scoClassIPTPlugin = "435A8EDC-4F06-4b7e-93C4-D1F5E08AAAB9";
        public const string scoClassIPTDomainPolicyManager = "B1BE251A-C666-47bb-9611-A3B99D5AB386";

        public const string scoClassIPTDomainActivator = "28B5AA19-9F29-4ab7-907A-8E80F5174632";
        public const string scoClassIPTDomainTokenConfigurator = "C10890D3-E785-40ef-9283-0D9A551F58F3";
        public const string scoClassIPTAuthentication = "8955A428-2507-4b86-A9B9-E6911D8CEDBE";
        public const string scoClassIPTTokenConfigManager = "F33E9E0C-2464-49c9-B4EC-E09E60BAFC00";

        #endregion
    }
}
