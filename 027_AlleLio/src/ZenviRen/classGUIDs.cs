namespace ZenviRen
{
    /// <summary>
    /// Being const, these values are copied into every assembly that uses them, so a change takes
    /// effect only once those callers are rebuilt. Interface and class identifiers are kept as
    /// separate constants and must not be swapped. scoJavaCard is written with braces and the
    /// others without; Guid.Parse accepts both forms, but plain string comparisons will not treat
    /// them alike.
    /// </summary>
    public class classGUIDs
    {
    #region "Constants"
        /// The GUID of the PassTool trusted host services API Interface.
        public const string sIZenviRen =                  "17DF4B3F-7814-4A90-9A93-69AEB2EFDA65";

        /// The GUID of the user mode plugin shim interface.
        public const string sIPTPluginShim =                    "CE0FB360-04DF-4100-8317-E84756D4A72A";

        /// The GUID of the PassTool trusted host authentication API Interface.
        public const string sIPTHostAuthentication =            "783BE074-D575-4973-9149-F75A3F02EAA9";

        /// The GUID of the PassTool trusted host policy manager API Interface.
        public const string sIPTHostPolicyManager =             "6ED0778B-EC55-44e7-AFCB-675CFDBF3536";
        
        /// The GUID of the PassTool trusted host services API Class.
        public const string scoClassIZenviRen =           "95D303E0-E140-499D-9FE6-138FF17410D0";

        /// The GUID of the user mode plugin shim class.
        public const string scoClassIPTPluginShim =             "A75C6458-E8F6-477A-A65A-B70C2F04D4C7";

        /// The GUID of the PassTool trusted host authentication API Class.
        public const string scoClassIPTHostAuthentication =     "9AB5CC4F-C776-4cbc-B543-258C6F62784F";

        /// The GUID of the PassTool trusted host policy manager API Class.
        public const string scoClassIPTHostPolicyManager =      "9A3F62ED-BA8C-4f0f-9FDC-ED5533EDBF98";


        /// The GUID for the Java Card smart card provider
        public const string scoJavaCard = "{C54280D6-05BC-4913-8ADD-464B7E3CED4D}";

    #endregion
    }
}
