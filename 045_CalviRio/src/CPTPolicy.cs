/*
 * Loads a master set of named policy settings from embedded XML text, layers machine-wide or
 * per-user override values on top, and exposes typed getters and setters for a list of well-known
 * policies. GetPolicy hands out one shared instance per enPolicyType, first preparing the policy
 * registry key and its access rules; Init then parses the master XML into dPTPolicy, reads
 * overrides (converting any XML-format store into individual registry values first), and copies
 * override values onto entries whose master definition allows overriding. Reads go through Get,
 * which converts the stored string to the declared type. Writes go through Set, which checks the
 * override flag, the min/max range and the caller's elevation before writing. A Current instance
 * answers global-only settings by asking the Global singleton, and most methods report an int
 * status where 0 means success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using System.Xml;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Security.Principal;
using AlleLio.GalraRo.Xml.Properties;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using AlleLio.GalraRo;
using AlleLio.GalraRo.Xml;
using AlleLio.PTLog;

namespace AlleLio.PTPolicy {
    public class CPTPolicy : CXmlBase {
        /// <summary>
        /// Fallback returned by PublicKeyLength when the policy cannot be read or its value does
        /// not parse as an int.
        /// </summary>
        private const int DEFAULT_PUBLIC_KEY_LENGTH = 1024; 
        /// <summary>
        /// Element names used in XPath queries and in CreateElement through ToString(), so renaming
        /// a member changes which XML element is matched or written.
        /// </summary>
        public enum enPolicyName {
            Policies,
            Policy,
            Name,
            Value,
            Type,
            Default,
            MinValue,
            MaxValue,
            CanOverride,
            DisplayName,
            Description,
            AdminCanEdit,
            PossibleValues
        }

    
        /// <summary>
        /// Optional sink for diagnostics; the Log* helpers below do nothing while it is null, and
        /// GetPolicy(type, log) can replace it on the shared instance.
        /// </summary>
        private CPTLog m_Log;

        /// <summary>
        /// Despite the name, this holds XML text rather than a path: Init passes it to LoadXml and
        /// GetAllPolicies(string) parses it the same way.
        /// </summary>
        private string m_sMasterPolicyFile = Resources.PTPolicy;

        // This variable tells us whether or not the current user is an elevated admin
        private bool? m_bIsElevated = null; 

        // Switch between storing policy overrides as individual registry values (true)
        // or as a single XML registry value (false).
        private bool bUseNewRegistryMethods = true;

        /// <summary>
        /// Security descriptor shared by every instance and used both when the HKLM policy subkey
        /// is created and when its permissions are re-applied; it stays null until
        /// SetRegistrySecurity first runs.
        /// </summary>
        private static RegistrySecurity s_security = null;
        /// <summary>
        /// Builds the descriptor once and caches it in s_security, so later calls just hand back
        /// the cached object through the out parameter. The rules give Administrators and
        /// LocalSystem full control, and Everyone, built-in Users and the current user read-only
        /// rights, each inherited by subkeys and values.
        /// </summary>
        private static void SetRegistrySecurity(out RegistrySecurity security)
        {
            // Set up a widely-readable security descriptor to be used by all instances of this object:
            if (s_security == null)
            {
                // Starts from an empty descriptor, so only the rules added below apply to the key
                // this is assigned to.
                security = new RegistrySecurity();

                // Everyone
                SecurityIdentifier WorldSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                // Read-only rights: query values, enumerate subkeys, receive change notifications
                // and read the permissions, but no writes.
                RegistryAccessRule WorldRule = new RegistryAccessRule(WorldSid,
                                       RegistryRights.QueryValues | RegistryRights.EnumerateSubKeys | RegistryRights.Notify | RegistryRights.ReadPermissions,
                                       InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                                       PropagationFlags.None,
                                       AccessControlType.Allow);
                // SetAccessRule replaces any earlier Allow rule for the same identity, so calling
                // it again for one SID keeps a single rule.
                security.SetAccessRule(WorldRule);

                // Built-in Administrators
                SecurityIdentifier AdminsSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                RegistryAccessRule AdminsRule = new RegistryAccessRule(AdminsSid,
                                       RegistryRights.FullControl,
                                       InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                                       PropagationFlags.None,
                                       AccessControlType.Allow);
                security.SetAccessRule(AdminsRule);

                // Built-in Users
                SecurityIdentifier UsersSid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                RegistryAccessRule UsersRule = new RegistryAccessRule(UsersSid,
                                       RegistryRights.QueryValues | RegistryRights.EnumerateSubKeys | RegistryRights.Notify | RegistryRights.ReadPermissions,
                                       InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                                       PropagationFlags.None,
                                       AccessControlType.Allow);
                security.SetAccessRule(UsersRule);

                SecurityIdentifier SystemSID = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
                RegistryAccessRule SystemRule = new RegistryAccessRule(SystemSID,
                                       RegistryRights.FullControl,
                                       InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                                       PropagationFlags.None,
                                       AccessControlType.Allow);
                security.SetAccessRule(SystemRule);

                // The current user gets read access to the registry, too.
                try
                {
                    // The SystemSID variable is reused here to hold the current user's SID; the
                    // LocalSystem rule was already added above, so overwriting the variable does
                    // not remove it.
                    SystemSID = (SecurityIdentifier)CPTWindowsUser.CurrentUser.NTAccountValue.Translate(typeof(SecurityIdentifier));
                }
                catch
                {
                    // If the account name cannot be translated, the current user simply gets no
                    // extra rule and the rest of the descriptor is still cached.
                    SystemSID = null;
                }
                if (null != SystemSID)
                {
                    SystemRule = new RegistryAccessRule(SystemSID,
                                           RegistryRights.QueryValues | RegistryRights.EnumerateSubKeys | RegistryRights.Notify | RegistryRights.ReadPermissions,
                                           InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                                           PropagationFlags.None,
                                           AccessControlType.Allow);
                    security.SetAccessRule(SystemRule);
                }

                // Cached only after all rules are in place, so a later caller never sees a
                // half-built descriptor.
                s_security = security;

            }
            else
            {
                security = s_security;
            }
        }

        /// <summary>
        /// Re-applies s_security to an existing HKLM policy subkey. Opening with ChangePermissions
        /// normally needs administrator rights; any failure, or a missing key, leaves the
        /// permissions as they were because every exception is swallowed.
        /// </summary>
        private static void SetPolicyPermissions()
        {
            RegistryKey oKey = null;
            try
            {
                // Opened for write across the subtree with only the right needed to change the
                // access list.
                oKey = Registry.LocalMachine.OpenSubKey(
                    "Software\\IXVEVO\\IXVEVO ProtectTools Security Manager\\PTPolicy",
                    RegistryKeyPermissionCheck.ReadWriteSubTree,
                    RegistryRights.ChangePermissions);
                if (oKey != null)
                {
                    // Relies on s_security having been built; GetPolicy calls SetRegistrySecurity
                    // before reaching this.
                    oKey.SetAccessControl(s_security);
                }
            }
            catch { }
        }

        /// <summary>
        /// Creates the HKLM policy subkey with the shared descriptor, or opens it if it already
        /// exists, and reports whether a key handle came back. Failures such as missing write
        /// rights to HKLM give false instead of an exception.
        /// </summary>
        private static bool CreatePolicySubKey()
        {
            bool bResult = false;
            try
            {
                // The descriptor is applied only when the key is newly created; an existing key
                // keeps its current permissions.
                RegistryKey oPtSubKey = Registry.LocalMachine.CreateSubKey("Software\\IXVEVO\\IXVEVO ProtectTools Security Manager\\PTPolicy",
                    RegistryKeyPermissionCheck.ReadWriteSubTree,
                    s_security);
                if (oPtSubKey == null)
                {
                    bResult = false;
                }
                else
                {
                    bResult = true;
                }
            }
            catch
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Selects which store an instance works against: Global reads and writes HKLM, Current
        /// reads and writes HKCU.
        /// </summary>
        public enum enPolicyType
        {
            Global,
            Current
        }

        /// <summary>
        /// One lazily created instance per policy type, shared by all callers in the process
        /// through GetPolicy.
        /// </summary>
        protected static CPTPolicy s_GlobalPolicy = null;
        protected static CPTPolicy s_CurrentPolicy = null;
        /// <summary>
        /// Both constructors are protected so that callers obtain instances through GetPolicy; the
        /// loading work is in Init.
        /// </summary>
        protected CPTPolicy(enPolicyType eWhichPolicyType, CPTLog log)
        {
            m_Log = log;
            Init(eWhichPolicyType);
        }

        protected CPTPolicy(enPolicyType eWhichPolicyType)
        {
            Init(eWhichPolicyType);
        }

        private string m_sOverrideFileName = null;

        /// <summary>
        /// "Registry" is a sentinel meaning overrides live in the registry rather than in a file;
        /// Init compares it case-insensitively, Set compares it case-sensitively.
        /// </summary>
        private string m_sGlobalOverrideFileName = "Registry";
        /// <summary>
        /// Full path of the per-user override file, set only by Init for Current instances and read
        /// by ConvertPolicyToRegEntries.
        /// </summary>
        private string m_sCurrentOverrideFileName = null;
        /// <summary>
        /// Fixed in Init and consulted by nearly every member to pick HKLM or HKCU and to gate
        /// global-only setters.
        /// </summary>
        private enPolicyType m_ePolicyType;

        /// <summary>
        /// Returns the shared instance for the requested type, creating it on first use. Before
        /// that it makes sure the security descriptor exists, then either re-applies permissions or
        /// creates the HKLM policy subkey, so these registry side effects happen on every call, not
        /// only the first.
        /// </summary>
        public static CPTPolicy GetPolicy(enPolicyType eWhichPolicyType)
        {
            RegistrySecurity regSecurity;
            // Only the first call in the process builds the descriptor; regSecurity is not used
            // afterwards because s_security holds the result.
            if (s_security == null)
            {
                regSecurity = null;
                SetRegistrySecurity(out regSecurity);
            }
            // IsPolicyInRegistry looks for the XML-format "PTPolicy" value on the parent key; when
            // it exists the subkey only has its permissions reset, otherwise the subkey is created
            // with them.
            if (IsPolicyInRegistry())
            {
                SetPolicyPermissions();
            }
            else
            {
                CreatePolicySubKey();
            }
            CPTPolicy oReturn = null;

            // Any value outside the two defined members falls to default and yields null.
            switch (eWhichPolicyType)
            {
                case enPolicyType.Current:
                    if (s_CurrentPolicy == null)
                    {
                        s_CurrentPolicy = new CPTPolicy(enPolicyType.Current);
                    }
                    if (s_CurrentPolicy != null)
                    {
                        oReturn = s_CurrentPolicy;
                    }
                    break;
                case enPolicyType.Global:
                    if (s_GlobalPolicy == null)
                    {
                        s_GlobalPolicy = new CPTPolicy(enPolicyType.Global);
                    }
                    if (s_GlobalPolicy != null)
                    {
                        oReturn = s_GlobalPolicy;
                    }
                    break;
                default:
                    oReturn = null;
                    break;
            };
            return (oReturn);
        }

        /// <summary>
        /// Attaches the given log to the shared instance, so every holder of that instance logs to
        /// whichever log was passed last. A null log silences logging for all of them.
        /// </summary>
        public static CPTPolicy GetPolicy(enPolicyType ePolicyType, CPTLog log)
        {
            CPTPolicy oReturn = GetPolicy(ePolicyType);
            if (oReturn != null)
            {
                // Set after construction, so messages written during Init go nowhere when the
                // instance is first built through this overload.
                oReturn.m_Log = log;
            }
            return (oReturn);
        }

        /// <summary>
        /// Loads master policies, picks the override location for the policy type, reads overrides
        /// from a file or the registry, and merges them into dPTPolicy. Errors while reading are
        /// swallowed, leaving the master values in place.
        /// </summary>
        private void Init(enPolicyType eWhichPolicyType)
        {
            XmlDocument xMasterPolicyDoc = new XmlDocument();
            int iReturnCode = 0;
            
            try
            {
                // If the master XML fails to parse or holds a duplicate policy name, dPTPolicy
                // keeps its empty initial dictionary and every later Get returns 43.
                this.dPTPolicy = GetAllPolicies(m_sMasterPolicyFile);
                // A second parse of the same text, kept as a document because FindPolicyLocation
                // queries it for the override location.
                xMasterPolicyDoc.LoadXml(m_sMasterPolicyFile);
            }
            catch (Exception e)
            {
                string s = e.Message;
            } 


            // Global always uses the "Registry" sentinel; Current reads a relative path from the
            // master XML and prefixes it with APPDATA.
            if (eWhichPolicyType == enPolicyType.Global)
            {
                m_ePolicyType = enPolicyType.Global;
                m_sOverrideFileName = m_sGlobalOverrideFileName;
            }
            else
            {
                m_ePolicyType = enPolicyType.Current;

                // Null here when the master XML has no General/Current node, in which case the
                // ToLowerInvariant call below throws out of Init.
                m_sOverrideFileName = this.FindPolicyLocation(m_ePolicyType, xMasterPolicyDoc);

                m_sCurrentOverrideFileName = m_sOverrideFileName;
            }


            // Temporary holder for parsed overrides; it is cleared again at the end of Init once
            // merged.
            dOverridePolicy = new Dictionary<String, CPolicies>();

            XmlDocument xOverridePolicyDoc = new XmlDocument();
            // No resolver, so loading the override XML does not fetch external DTDs or entities.
            xOverridePolicyDoc.XmlResolver = null;

            bool bOverridePolicyRead = false;

            // A Current instance normally reaches this branch: if the user's XML file exists it is
            // read, otherwise overrides come from the HKCU policy subkey.
            if (m_sOverrideFileName.ToLowerInvariant() != "registry")
            {
                if (File.Exists(m_sOverrideFileName))
                {
                    try
                    {
                        // The document is loaded before ConvertPolicyToRegEntries writes each
                        // entry to the registry and deletes the file, so the file's values are
                        // still merged below.
                        xOverridePolicyDoc.Load(m_sOverrideFileName);
                        bOverridePolicyRead = true;
                        // Call ConvertPolicyToRegEntries() to convert the xml garbage into a format where Wow32Node redirector can redirect the reg values. 
                        this.ConvertPolicyToRegEntries();
                    }
                    catch (Exception e)
                    {
                        string s = e.Message;
                    }
                }
                else
                {
                    try 
                    {
                        // Nonzero (18) means the subkey is missing or reading failed; the master
                        // values are then used unchanged.
                        iReturnCode = this.GetOverridePolicyFromRegistry(ref xOverridePolicyDoc);
                        if (iReturnCode == 0)
                        {
                            bOverridePolicyRead = true;
                        }
                    }
                    catch (Exception e)
                    {
                        string s = e.Message;
                    }
                }
            }
            else
            {
                // We're using the registry, but we have saved data in either XML or in the REGISTERED format, and must convert.
                // Convert any XML into REGISTERED format. If it's not there, this call will do nothing.
                this.ConvertPolicyToRegEntries();

                try
                {
                    // The first branch reads one registry value holding a whole XML document; the
                    // second reads individual values from the policy subkey.
                    if (!bUseNewRegistryMethods)
                    {
                        RegistryKey oSubKey = Registry.LocalMachine.OpenSubKey("Software\\IXVEVO\\IXVEVO ProtectTools Security Manager", false);
                        string xPolicies = oSubKey.GetValue("PTPolicy").ToString();
                        xOverridePolicyDoc.LoadXml(xPolicies);
                        bOverridePolicyRead = true;
                    }
                    else
                    {
                        // We're using the new methods: the policy values reside in the PTPolicy registry subkey.
                        iReturnCode = this.GetOverridePolicyFromRegistry(ref xOverridePolicyDoc);
                        // Only a 0 result marks the document as usable; an empty subkey still
                        // yields 0 and an empty Policies list, which merges nothing.
                        if (iReturnCode == 0)
                        {
                            bOverridePolicyRead = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    string s = e.Message;
                }
            }

            // Reached only when some override source was read; otherwise dPTPolicy holds only
            // master values.
            if (bOverridePolicyRead)
            {
                try
                {
                    dOverridePolicy = GetAllPolicies(xOverridePolicyDoc);
                    // Overrides are applied in place onto the master entries, so dPTPolicy ends up
                    // holding the effective values.
                    this.CollatePolicyFiles(ref dPTPolicy, dOverridePolicy);
                }
                catch (Exception e)
                {
                    string s = e.Message;
                }
                // Dropped once merged; only dPTPolicy is kept for later lookups.
                dOverridePolicy = null;
            }
        }

        /// <summary>
        /// Rebuilds an override document from registry values so the same XML parsing path can be
        /// used for files and the registry. Each value in the policy subkey becomes one Policy
        /// element with Name, Value and Type; returns 0 on success and 18 when the subkey is
        /// missing or any step throws.
        /// </summary>
        private int GetOverridePolicyFromRegistry(ref XmlDocument xTemp)
        {
            int iReturnCode = 0;
            try
            {
                // Starts from the skeleton with an empty Policies element that new entries are
                // appended to.
                string sPolicySkeleton = this.CreatePolicySkeleton();
                xTemp.LoadXml(sPolicySkeleton);
                // This is an XML document with an empty Policies node, which we need to populate
                // from the reg entries.
                RegistryKey oPtRegKey = null;
                // The hive follows the policy type: HKLM for Global, HKCU for Current.
                if (this.m_ePolicyType == CPTPolicy.enPolicyType.Global)
                {
                    oPtRegKey = Registry.LocalMachine.OpenSubKey("Software\\IXVEVO\\IXVEVO ProtectTools Security Manager\\PTPolicy");
                }
                else
                {
                    oPtRegKey = Registry.CurrentUser.OpenSubKey("Software\\IXVEVO\\IXVEVO ProtectTools Security Manager\\PTPolicy");
                }

                if (oPtRegKey != null)
                {
                    // Value names become policy names, so they must match the Name elements of the
                    // master XML for the merge to pick them up.
                    string[] sEntries = oPtRegKey.GetValueNames();
                    string sValue, sType;
                    object oValue;
                    string sNewPolicyPath;
                    XmlNode oPolicyNodeList, oPolicy, oName, oValue1, oType;
                    foreach (string sEntry in sEntries)
                    {
                        oValue = oPtRegKey.GetValue(sEntry);
                        sValue = oValue.ToString();
                        // The type is inferred from the registry value kind: String values are
                        // "bool" or "string", any other kind is "int32".
                        if (oPtRegKey.GetValueKind(sEntry) == RegistryValueKind.String)
                        {
                            // Case-insensitive match; for example "True" or "FALSE" become "bool",
                            // while "1" or "yes" stay "string".
                            if (sValue.ToLowerInvariant().CompareTo("true") == 0 ||
                                sValue.ToLowerInvariant().CompareTo("false") == 0)
                            {
                                sType = "bool";
                            }
                            else
                            {
                                sType = "string";
                            }
                        }
                        else
                        {
                            sType = "int32";
                        }
                        // Looked up again on every entry, with the path built from pt and resolved
                        // through NSMgr.
                        sNewPolicyPath = "//" + this.pt(enPolicyName.Policies.ToString());
                        oPolicyNodeList = xTemp.SelectSingleNode(sNewPolicyPath, this.NSMgr);
                        if (oPolicyNodeList != null)
                        {
                            oPolicy = xTemp.CreateElement(enPolicyName.Policy.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
                            // The policy element is appended here and again after its children are
                            // added; appending a node that is already a child only moves it, so
                            // each entry yields a single Policy element.
                            oPolicyNodeList.AppendChild(oPolicy);
                            oName = xTemp.CreateElement(enPolicyName.Name.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
                            oName.InnerText = sEntry;
                            oPolicy.AppendChild(oName);
                            oValue1 = xTemp.CreateElement(enPolicyName.Value.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
                            oValue1.InnerText = sValue;
                            oPolicy.AppendChild(oValue1);
                            oType = xTemp.CreateElement(enPolicyName.Type.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
                            oType.InnerText = sType;
                            oPolicy.AppendChild(oType);
                            oPolicyNodeList.AppendChild(oPolicy);
                        }
                    }
                }
                else 
                {
                    // 18 signals to Init that no override document was read.
                    iReturnCode = 18;
                }
            }
            catch (Exception )
            {
                iReturnCode = 18;
            }
            return iReturnCode;
        }

        /// <summary>
        /// Reading failure or a missing policy gives false, since Get(ref bool) leaves b untouched
        /// unless the lookup and cast succeed.
        /// </summary>
        public bool BIsSavingXMLEnabled
        {
            get
            {
                bool b = false;
                try
                {
                    Get(enWellKnownPolicies.AllowSavingXML.ToString(), ref b);
                }
                catch 
                {
                    b = false;
                }
                return b;
            }
        }

        /// <summary>
        /// Reads the value from the global store and parses it; any failure, null value or
        /// unparsable text gives DEFAULT_PUBLIC_KEY_LENGTH. For example a stored "2048" returns
        /// 2048 and "abc" returns 1024.
        /// </summary>
        public int PublicKeyLength
        {
            get
            {
                object oValue = new object();
                int iReturn = 0;
                bool b = false;

                // CheckGlobalPolicy returns true only when the lookup succeeds and the value is
                // non-null; a Current instance forwards to the Global singleton.
                b = this.CheckGlobalPolicy(CPTPolicy.enWellKnownPolicies.PublicKeyLength.ToString(), out oValue);
                if (b && oValue != null)
                {
                    // The value from Get is already converted to the declared type, so ToString
                    // plus TryParse handles both int and string stored forms.
                    if (!int.TryParse(oValue.ToString(), out iReturn))
                    {
                        iReturn = DEFAULT_PUBLIC_KEY_LENGTH;
                    }
                }
                else
                {
                    iReturn = DEFAULT_PUBLIC_KEY_LENGTH;
                }
                return iReturn;
            }
            set
            {
                string sError = string.Empty;

                string s = enWellKnownPolicies.PublicKeyLength.ToString();
                // Written as an int to both the native and the 32-bit registry view on a 64-bit
                // OS; failures are only logged.
                int i = Set(m_ePolicyType, s, value.ToString(), "Int32", out sError, enPtPolicyRegistry.eUseBoth);
                if (i != 0)
                {
                    this.LogErrorMessage(this.GetType().ToString(), "Set", "Error: '" + sError + "' setting override for policy " + s);
                }
            }
        }

        public bool ValidateXML
        {
            get
            {
                bool b = false;
                try
                {
                    Get(enWellKnownPolicies.ValidateXML.ToString(), ref b);
                }
                catch
                {
                    b = false;
                }
                return b;
            }
        }

        /// <summary>
        /// Returns an empty string when the policy is missing or null. The setter takes effect only
        /// on a Global instance whose master entry allows overriding.
        /// </summary>
        public string LoadTheseKeyboardLayouts
        {
            get
            {
                string sValue = string.Empty;
                object oValue = null;
                bool b = false;

                b = this.CheckGlobalPolicy(CPTPolicy.enWellKnownPolicies.LoadTheseKeyboardLayouts.ToString(), out oValue);
                if (b && oValue != null)
                {
                    sValue = oValue.ToString();
                }
                else
                {
                    sValue = string.Empty;
                }
                return sValue;
            }
            set
            {
                this.SetGlobalPolicy(enWellKnownPolicies.LoadTheseKeyboardLayouts.ToString(), value);
            }
        }
        /// <summary>
        /// Lookup failures and non-bool values read as false.
        /// </summary>
        public bool BOnFveChangeRebootImmediately
        {
            get
            {
                bool b = false;
                try
                {
                    Get(enWellKnownPolicies.OnFveChangeRebootImmediately.ToString(), ref b);
                }
                catch
                {
                    b = false;
                }
                return b;
            }
        }
        public bool BANDTokenPolicyAllowed
        {
            get
            {
                bool b = false;
                try
                {
                    Get(enWellKnownPolicies.ANDTokenPolicyAllowed.ToString(), ref b);
                }
                catch
                {
                    b = false;
                }
                return b;
            }
        }

        public bool BNonPasswordTokenPolicyAllowed
        {
            get
            {
                bool b = false;
                try
                {
                    Get(enWellKnownPolicies.NonPasswordTokenPolicyAllowed.ToString(), ref b);
                }
                catch
                {
                    b = false;
                }
                return b;
            }
        }
        /// <summary>
        /// Only meaningful for a Current instance; a Global instance always reports true and
        /// ignores writes. Missing policies or read errors also read as true.
        /// </summary>
        public bool BLaunchWizardOnSwipeToAction
        {
            get
            {
                bool b = true;

                // Get leaves b at its default true when the lookup fails, so an unreadable value
                // reads as true.
                if (m_ePolicyType == enPolicyType.Current)
                {
                    try
                    {
                        Get(enWellKnownPolicies.LaunchWizardOnSwipeToAction.ToString(), ref b);
                    }
                    catch
                    {
                        b = true;
                    }
                }
                else
                {
                    b = true;
                }
                return b;
            }
            set
            {
                if (m_ePolicyType == enPolicyType.Current)
                {
                    try
                    {
                        // Throws KeyNotFoundException when the master XML lacks this policy, which
                        // the empty catch turns into a no-op.
                        CPolicies oCurrentPolicy = dPTPolicy[enWellKnownPolicies.LaunchWizardOnSwipeToAction.ToString()];
                        if (oCurrentPolicy.CanOverride)
                        {
                            Set((enWellKnownPolicies.LaunchWizardOnSwipeToAction.ToString()), value);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Read from the global store even on a Current instance; written only through a Global
        /// instance.
        /// </summary>
        public bool WizardHasBeenRun
        {
            get
            {
                return CheckGlobalPolicy(enWellKnownPolicies.WizardHasBeenRun.ToString());
            }
            set
            {
                SetGlobalBooleanPolicy(enWellKnownPolicies.WizardHasBeenRun.ToString(), value);
            }
        }

        public bool PresentBiosDomain
        {
            get
            {
                return CheckGlobalPolicy(enWellKnownPolicies.PresentBiosDomain.ToString());
            }
            set
            {
                SetGlobalBooleanPolicy(enWellKnownPolicies.PresentBiosDomain.ToString(), value);
            }
        }

        public bool ExeConfigFileLocalized
        {
            get
            {
                return this.CheckGlobalPolicy(enWellKnownPolicies.ExeConfigFileLocalized.ToString());

            }
            set
            {
                this.SetGlobalBooleanPolicy(enWellKnownPolicies.ExeConfigFileLocalized.ToString(), value);
            }
        }

        public bool DllConfigFileLocalized
        {
            get
            {
                return this.CheckGlobalPolicy(enWellKnownPolicies.DllConfigFileLocalized.ToString());
            }
            set
            {
                this.SetGlobalBooleanPolicy(enWellKnownPolicies.DllConfigFileLocalized.ToString(), value);
            }
        }

        public bool PreBootTypabilityChecked
        {
            get
            {
                return this.CheckGlobalPolicy(enWellKnownPolicies.PreBootTypabilityChecked.ToString());

            }
            set
            {
                this.SetGlobalBooleanPolicy(enWellKnownPolicies.PreBootTypabilityChecked.ToString(), value);
            }
        }

        /// <summary>
        /// Read-only; the value comes from the global store via CheckGlobalPolicy.
        /// </summary>
        public bool FilterThroughBios
        {
            get
            {
                return this.CheckGlobalPolicy(enWellKnownPolicies.FilterThroughBios.ToString());

            }
        }

        /// <summary>
        /// Writes a bool policy only on a Global instance and only if the master entry allows
        /// overriding. An unknown name throws inside and is swallowed, and Set's own status code is
        /// discarded.
        /// </summary>
        private void SetGlobalBooleanPolicy(string sPolicy, bool bValue)
        {
            if (m_ePolicyType == enPolicyType.Global)
            {
                try
                {
                    CPolicies oCurrentPolicy = dPTPolicy[sPolicy];
                    if (oCurrentPolicy.CanOverride)
                    {
                        this.Set((sPolicy), bValue);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// String counterpart of SetGlobalBooleanPolicy, using the private Set(string, string)
        /// which stores the value with type "string".
        /// </summary>
        private void SetGlobalPolicy(string sPolicy, string sValue)
        {
            if (m_ePolicyType == enPolicyType.Global)
            {
                try
                {
                    CPolicies oCurrentPolicy = dPTPolicy[sPolicy];
                    if (oCurrentPolicy.CanOverride)
                    {
                        this.Set((sPolicy), sValue);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Looks a policy up in the global store and returns it in oValue. On a Current instance
        /// the call is forwarded to the Global singleton, so both types see the same machine-wide
        /// value.
        /// </summary>
        private bool CheckGlobalPolicy(string sPolicy, out object oValue)
        {
            this.LogTraceInMessage(this.GetType().ToString(), "CheckGlobalPolicy( " + sPolicy + ")", "Entered.");
            oValue = null;
            bool b = false;
            // Starts as a non-zero sentinel so that only a successful Get sets b to true.
            int iReturn = Int32.MaxValue;
            
            if (m_ePolicyType == enPolicyType.Global)
            {
                try
                {
                    iReturn = this.Get(sPolicy, out oValue);
                    if (iReturn == 0)
                    {
                        b = true;
                    }
                    else
                    {
                        b = false;
                    }
                }
                catch (Exception oException)
                {
                    b = false;
                    this.LogErrorMessage(this.GetType().ToString(), "CheckGlobalPolicy( " + sPolicy + ")", "Exception calling Get for policy, " + sPolicy + ": " + ChpqException.GetMessages(oException));
                }
            }
            else
            {
                // GetPolicy may create the Global singleton here, with its registry side effects,
                // the first time a Current instance asks.
                CPTPolicy oGlobal = GetPolicy(enPolicyType.Global);
                if (oGlobal != null)
                {
                    b = oGlobal.CheckGlobalPolicy(sPolicy, out oValue);
                }
                else
                {
                    b = false;
                }
            }
            this.LogInformationMessage(this.GetType().ToString(), "CheckGlobalPolicy( " + sPolicy + ")", "Exited. Policy value: " + b.ToString());
            // Applied after logging, so the logged "Policy value" can read true while the returned
            // result is false for a null value.
            if (oValue == null)
            {
                b = false;
            }
            this.LogTraceOutMessage(this.GetType().ToString(), "CheckGlobalPolicy( " + sPolicy + ")", "Exited. Result value: " + b.ToString());
            return b;
        }

        /// <summary>
        /// Boolean form that fails open: an exception, or a missing Global instance, yields true. A
        /// Get that returns an error code without throwing leaves b at false.
        /// </summary>
        private bool CheckGlobalPolicy(string sPolicy)
        {
            this.LogTraceInMessage(this.GetType().ToString(), "CheckGlobalPolicy( " + sPolicy + ")", "Entered.");
            bool b = false;
            
            if (m_ePolicyType == enPolicyType.Global)
            {
                try
                {
                    this.Get(sPolicy, ref b);
                }
                catch (Exception oException)
                {
                    // An exception makes the policy read as enabled, unlike a plain lookup failure
                    // which reads as disabled.
                    b = true;
                    this.LogErrorMessage(this.GetType().ToString(), "CheckGlobalPolicy( " + sPolicy + ")", "Exception calling Get for policy, " + sPolicy + ": " + ChpqException.GetMessages(oException));
                }
            }
            else
            {
                CPTPolicy oGlobal = GetPolicy(enPolicyType.Global);
                if (oGlobal != null)
                {
                    b = oGlobal.CheckGlobalPolicy(sPolicy);
                }
                else
                {
                    // With no Global instance available the policy is treated as enabled.
                    b = true;
                }
            }
            this.LogInformationMessage(this.GetType().ToString(), "CheckGlobalPolicy( " + sPolicy + ")", "Exited. Policy value: " + b.ToString());
            this.LogTraceOutMessage(this.GetType().ToString(), "CheckGlobalPolicy( " + sPolicy + ")", "Exited. Policy value: " + b.ToString());
            return b;
        }
        
        /// <summary>
        /// The Log* helpers forward to m_Log when one is attached and otherwise drop the message,
        /// so logging never fails a policy call.
        /// </summary>
        private void LogCriticalMessage(string sCommand, string sSubcommand, string sMessage)
        {
            if (this.m_Log != null)
            {
                m_Log.LogCriticalMessage(sCommand, sSubcommand, sMessage);
            }
        }

        private void LogErrorMessage(string sCommand, string sSubcommand, string sMessage)
        {
            if (this.m_Log != null)
            {
                m_Log.LogErrorMessage(sCommand, sSubcommand, sMessage);
            }
        }

        private void LogWarningMessage(string sCommand, string sSubcommand, string sMessage)
        {
            if (this.m_Log != null)
            {
                m_Log.LogWarningMessage(sCommand, sSubcommand, sMessage);
            }
        }

        private void LogInformationMessage(string sCommand, string sSubcommand, string sMessage)
        {
            if (this.m_Log != null)
            {
                m_Log.LogInformationMessage(sCommand, sSubcommand, sMessage);
            }
        }


        private void LogTraceOutMessage(string sCommand, string sSubcommand, string sMessage)
        {
            if (this.m_Log != null)
            {
                m_Log.LogTraceOutMessage(sCommand, sSubcommand, sMessage);
            }
        }

        private void LogTraceInMessage(string sCommand, string sSubcommand, string sMessage)
        {
            if (this.m_Log != null)
            {
                m_Log.LogTraceInMessage(sCommand, sSubcommand, sMessage);
            }
        }
        public bool PresentFveDomain
        {
            get
            {
                return CheckGlobalPolicy(enWellKnownPolicies.PresentFveDomain.ToString());
            }
            set
            {
                SetGlobalBooleanPolicy(enWellKnownPolicies.PresentFveDomain.ToString(), value);
            }
        }
        public bool PresentOsDomain
        {
            get
            {
                return CheckGlobalPolicy(enWellKnownPolicies.PresentOsDomain.ToString());
            }
            set
            {
                SetGlobalBooleanPolicy(enWellKnownPolicies.PresentOsDomain.ToString(), value);
            }
        }

        public bool PresentJavaCardToken
        {
            get
            {
                return CheckGlobalPolicy(enWellKnownPolicies.PresentJavaCardToken.ToString());
            }
            set
            {
                SetGlobalBooleanPolicy(enWellKnownPolicies.PresentJavaCardToken.ToString(), value);
            }
        }
        
        public bool EnableSpareKey
        {
            get
            {
                return CheckGlobalPolicy(enWellKnownPolicies.EnableSpareKey.ToString());
            }
            set
            {
                SetGlobalBooleanPolicy(enWellKnownPolicies.EnableSpareKey.ToString(), value);
            }
        }

        public bool AllowUpdatetoBiosSecurityKeys
        {
            get
            {
                return CheckGlobalPolicy(enWellKnownPolicies.AllowUpdatetoBiosSecurityKeys.ToString());
            }
            set
            {
                SetGlobalBooleanPolicy(enWellKnownPolicies.AllowUpdatetoBiosSecurityKeys.ToString(), value);
            }
        }

        public bool AllowPolicyEdits
        {
            get
            {
                return CheckGlobalPolicy(enWellKnownPolicies.AllowPolicyEdits.ToString());
            }
            set
            {
                SetGlobalBooleanPolicy(enWellKnownPolicies.AllowPolicyEdits.ToString(), value);
            }
        }

        /// <summary>
        /// Convenience overload that returns only the converted value and the status code, dropping
        /// default, range and error text.
        /// </summary>
        public int Get(string sName, out object oValue)
        {
            int iReturn = 0;
            string sDefault;
            string sMinValue;
            string sMaxValue;
            string sError;
            iReturn = this.Get(sName, out oValue, out sDefault, out sMinValue, out sMaxValue, out sError);
            return (iReturn);
        }

        /// <summary>
        /// Fills bValue only when the lookup succeeds and the converted value is a boxed bool;
        /// otherwise the caller's value is kept and a non-zero code returned.
        /// </summary>
        public int Get(string sName, ref bool bValue)
        {
            int iReturn = 0;
            object oValue;
            string sDefault;
            string sError;
            string sMinValue;
            string sMaxValue;
            iReturn = this.Get(sName, out oValue, out sDefault, out sMinValue, out sMaxValue, out sError);
            if (iReturn == 0)
            {
                try
                {
                    // Works only when the declared type converts to bool; a policy typed "int32"
                    // holding 1 boxes an int, fails this cast and yields 18.
                    bValue = (bool)oValue;
                }
                catch (InvalidCastException e) 
                {
                    iReturn = 18;
                    this.LogErrorMessage(this.GetType().ToString(), "Get", "InvalidCastException looking up policy for " + sName + ", Exception: " + e.Message);
                }
                catch (Exception e2)
                {
                    iReturn = 18;
                    this.LogErrorMessage(this.GetType().ToString(), "Get", "Unhandled Exception: '" + e2.Message + "' looking up policy for " + sName + ". Re-throwing.");
                    throw e2;
                }
            }
            else
            {
                this.LogErrorMessage(this.GetType().ToString(), "Get", "Error: '" + sError + "' looking up policy for " + sName);
            }
            return (iReturn);
        }

        /// <summary>
        /// Central read path. Returns 0 with oValue converted to the declared type, 24 when
        /// conversion fails, or 43 when the name is not in dPTPolicy; default, min and max are
        /// returned as raw strings.
        /// </summary>
        public int Get(string sName, out object oValue, out string sDefault, out string sMinValue, out string sMaxValue, out string sError)
        {
            int iReturn = 0;

            sDefault = null;
            oValue = null;
            sMinValue = null;
            sMaxValue = null;
            sError = null;
            string sType = null;

            if (this.dPTPolicy.ContainsKey(sName))
            {
                sDefault = dPTPolicy[sName].Default;
                sMinValue = dPTPolicy[sName].MinValue;
                sMaxValue = dPTPolicy[sName].MaxValue;
                // Lower-cased so that type names like "Int32" or "Bool" from the XML match the
                // lower-case cases in ValidateTypeValuePair.
                sType = dPTPolicy[sName].Type.ToLowerInvariant();
                oValue = dPTPolicy[sName].Value;
                try 
                {
                    // Converts oValue in place; for example type "bool" with stored text "True"
                    // returns a boxed true, while "1" fails and gives 24.
                    if (!ValidateTypeValuePair(sType, ref oValue, out sError))
                    {
                        iReturn = 24;
                    }
                }
                catch (Exception e)
                {
                    // The error text is filled but iReturn stays 0 on this path.
                    sError = "Could not convert " + dPTPolicy[sName].Value.ToString() + " to " + sType + " type. Exception: " + e.Message;
                }

            }
            else
            {
                // Names are matched case-sensitively against the dictionary keys.
                iReturn = 43;
                sError = "Could not find " + sName + " in policy list";
            }
            return (iReturn);
        }
        /// <summary>
        /// Stores a string policy after a role check: Current instances may always write, Global
        /// instances only when the current user is an administrator, otherwise 3 is returned.
        /// </summary>
        private int Set(string sName, string sValue)
        {
            int iReturn = 0;
            string sError = null;

            // This administrator check comes before Set's own elevation check, so a Global write
            // needs both.
            if (m_ePolicyType == enPolicyType.Current || (CPTWindowsUser.CurrentUser.IsAdmin && m_ePolicyType == enPolicyType.Global))
            {
                iReturn = Set(m_ePolicyType, sName, sValue, "string", out sError, enPtPolicyRegistry.eUseDefault);
                if (iReturn != 0)
                {
                    this.LogErrorMessage(this.GetType().ToString(), "Set", "Error: '" + sError + "' setting override for policy " + sName);
                }
            }
            else
            {
                iReturn = 3;
                this.LogErrorMessage(this.GetType().ToString(), "Set", "ACCESS DENINED. Limited user attempted to set global policy: " + sName);
            }
            return (iReturn);
        }

        /// <summary>
        /// Same role check as the string overload; the bool is written as its ToString() text
        /// ("True" or "False") with type "bool".
        /// </summary>
        public int Set(string sName, bool bValue)
        {
            int iReturn = 0;
            string sError = null;

            if (m_ePolicyType == enPolicyType.Current || (CPTWindowsUser.CurrentUser.IsAdmin && m_ePolicyType == enPolicyType.Global))
            {
                iReturn = Set(m_ePolicyType, sName, bValue.ToString(), "bool", out sError, enPtPolicyRegistry.eUseDefault);
                if (iReturn != 0)
                {
                    this.LogErrorMessage(this.GetType().ToString(), "Set", "Error: '" + sError + "' setting override for policy " + sName);
                }
            }
            else
            {
                iReturn = 3;
                this.LogErrorMessage(this.GetType().ToString(), "Set", "ACCESS DENINED. Limited user attempted to set global policy: " + sName);
            }
            return (iReturn);
        }

        /// returns 3 for security violation
        /// returns 18 for unhadled exception
        /// returns 45 for insufficient privileges
        /// returns 44 for violation of policy min/max values.

        public int Set(enPolicyType enWindowsRole, string sName, string sValue, string sType, out string sError, enPtPolicyRegistry eLocation)
        {
            // Writes one override. Any type other than "string" or "bool" (case-insensitive) is
            // coerced to "int32"; for example "Int32" and "boolean" both become "int32". Returns 0
            // on success, 3 when overriding is not allowed or the process lacks elevation for
            // Global, 44 when out of range, 18 on I/O or registry errors.
            if (bUseNewRegistryMethods && sType.ToLowerInvariant().CompareTo("string") !=0 && sType.ToLowerInvariant().CompareTo("bool") != 0)
            {
                sType = "int32";
            }

            // Elevation is checked once per instance and cached for all later writes.
            if (!(m_bIsElevated.HasValue))
            {
                m_bIsElevated = this.IsElevated;
            }
            int iReturn = 0;
            sError = null;
            object oValue = sValue;

            // The location is the "Registry" sentinel, so the registry branch below is the one
            // taken.
            string sPolicyLocation = this.GetPolicyLocation(enWindowsRole);
            XmlDocument xCurrent = new XmlDocument();
            xCurrent.XmlResolver = null;
            bool bCanOverride = false;
            // Defaults used only if the min/max text is numeric; otherwise no range check happens.
            int iMin = 0;
            int iMax = 1;

            // A name missing from the master policies leaves bCanOverride false and ends in code
            // 3.
            if (dPTPolicy.ContainsKey(sName))
            {
                bCanOverride = dPTPolicy[sName].CanOverride;
                try
                {
                    // The range check runs only when min, max and the new value are all numeric;
                    // for min "512", max "4096" and value "8192", 8192 > 4096 gives 44, while
                    // value "2048" passes.
                    if (Information.IsNumeric(dPTPolicy[sName].MinValue))
                    {
                        iMin = int.Parse(dPTPolicy[sName].MinValue);
                        if (Information.IsNumeric(dPTPolicy[sName].MaxValue))
                        {
                            iMax = int.Parse(dPTPolicy[sName].MaxValue);
                            if (Information.IsNumeric(sValue))
                            {
                                int iValue = int.Parse(sValue);
                                if (iValue > iMax || iValue < iMin)
                                {
                                    iReturn = 44;
                                    sError = "New value \"" + sValue + "\", is out of range.";
                                }
                            }
                        }
                    }
                } catch (Exception e)
                {
                    iReturn = 18;
                    sError = e.Message;
                }
            } 
            
            // Range or parse errors skip the write entirely.
            if (iReturn == 0)
            {
                // CanOverride comes from the master XML only; override data can never make a
                // locked policy writable.
                if (!bCanOverride)
                {
                    iReturn = 3;
                    sError = "Master policy says that this policy can NOT be overridden.";
                }
                else
                {
                    // Global writes need an elevated process; Current writes go to the user's own
                    // hive and need no elevation.
                    if (!(bool)m_bIsElevated && enWindowsRole == enPolicyType.Global)
                    {
                        iReturn = 3;
                        sError = "Failed trying to write to the Global Policy override file. User has insufficient privileges.";
                    }
                    else
                    {
                        // Create a file out of whole cloth for the time being. It may
                        // save us a few returns later on...
                        if (sPolicyLocation.CompareTo("Registry") != 0 && !File.Exists(sPolicyLocation))
                        {
                            // Creates the override file with an empty Policies list, and its
                            // directory if missing, before the entry is added below.
                            string sPtPolicyOverride = this.CreatePolicySkeleton();
                            xCurrent.LoadXml(sPtPolicyOverride);
                            try
                            {
                                string d = Path.GetDirectoryName(Path.GetFullPath(sPolicyLocation));
                                if (!Directory.Exists(d))
                                {
                                    Directory.CreateDirectory(d);
                                }
                                xCurrent.Save(sPolicyLocation);
                            }
                            catch (Exception e)
                            {
                                iReturn = 18;
                                sError = "Error saving policy file to: " + sPolicyLocation + "\n Exception message: " + e.Message;
                            }
                        }
                        else if (sPolicyLocation.CompareTo("Registry") != 0 )
                        {
                            xCurrent.Load(sPolicyLocation);
                        }
                        else
                        {
                            // Registry storage: either the whole XML document in one value on the
                            // parent key, or individual values in the policy subkey.
                            if (!bUseNewRegistryMethods)
                            {
                                if (IsPolicyInRegistry()) 
                                {
                                    try
                                    {
                                        RegistryKey oKey = Registry.LocalMachine.OpenSubKey("Software\\IXVEVO\\IXVEVO ProtectTools Security Manager", false);
                                        string xCurrentPolicies = oKey.GetValue("PTPolicy").ToString();
                                        xCurrent.LoadXml(xCurrentPolicies);
                                    }
                                    catch (Exception e)
                                    {
                                        iReturn = 18;
                                        sError = "Error reading policy file from: " + sPolicyLocation + "\n Exception message: " + e.Message;
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        string sPtPolicyOverride = this.CreatePolicySkeleton();
                                        RegistryKey oKey = Registry.LocalMachine.OpenSubKey("Software\\IXVEVO\\IXVEVO ProtectTools Security Manager", true);
                                        oKey.SetValue("PTPolicy", sPtPolicyOverride);
                                        xCurrent.LoadXml(sPtPolicyOverride);
                                    }
                                    catch (Exception e)
                                    {
                                        iReturn = 18;
                                        sError = "Error saving policy file to: " + sPolicyLocation + "\n Exception message: " + e.Message;
                                    }
                                }

                            }
                            else
                            {
                                // Writes the individual registry value; errors come back through
                                // the ref sError and iReturn.
                                SetRegistryPolicyNewMethod(sName, sType, ref sError, ref iReturn, oValue, eLocation);
                            }
                        }
                        
                        // The XML document path edits a Policy entry in xCurrent and saves it back
                        // to the registry value or the file.
                        if (!bUseNewRegistryMethods)
                        {
                            if (iReturn == 0)
                            {
                                this.SetXmlDocument(xCurrent);

                                // Finds the Policy whose Name child equals sName; if found only
                                // its Value text is updated, otherwise a new Policy element is
                                // appended.
                                string sPolicyPath = "//" + this.pt(enPolicyName.Policies.ToString()) + "/" + this.pt(enPolicyName.Policy.ToString() + "[" + this.pt(enPolicyName.Name.ToString()) + "=\"" + sName + "\"]");
                                XmlNode oPolicyNodeList = xCurrent.SelectSingleNode(sPolicyPath, this.NSMgr);

                                if (oPolicyNodeList != null)
                                {
                                    XmlNode oValue1 = oPolicyNodeList.SelectSingleNode(this.pt("Value"), this.NSMgr);
                                    if (oValue1 != null)
                                    {
                                        oValue1.InnerText = sValue;
                                    }
                                }
                                else // elements don't exist, we need to create them...
                                {
                                    string sNewPolicyPath = "//" + this.pt(enPolicyName.Policies.ToString());
                                    XmlNode oNode = xCurrent.SelectSingleNode(sNewPolicyPath, this.NSMgr);

                                    if (oNode != null)
                                    {
                                        XmlNode oPolicy = xCurrent.CreateElement(enPolicyName.Policy.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
                                        oNode.AppendChild(oPolicy);
                                        XmlNode oName = xCurrent.CreateElement(enPolicyName.Name.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
                                        oName.InnerText = sName;
                                        oPolicy.AppendChild(oName);
                                        XmlNode oValueNode = xCurrent.CreateElement(enPolicyName.Value.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
                                        oValueNode.InnerText = sValue;
                                        oPolicy.AppendChild(oValueNode);
                                        XmlNode oType = xCurrent.CreateElement(enPolicyName.Type.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
                                        oType.InnerText = sType;
                                        oPolicy.AppendChild(oType);
                                        oNode.AppendChild(oPolicy);
                                    }
                                    else
                                    {
                                        iReturn = 3;
                                        sError = "Failed trying to write to the Global Policy override file.";
                                    }
                                }
                                // Global overrides go back into the parent key's "PTPolicy" value
                                // as one string; Current overrides are saved to the user's file.
                                if (m_ePolicyType == enPolicyType.Global)
                                {
                                    try
                                    {
                                        RegistryKey oKey = Registry.LocalMachine.OpenSubKey("Software\\IXVEVO\\IXVEVO ProtectTools Security Manager", true);
                                        oKey.SetValue("PTPolicy", xCurrent.OuterXml, RegistryValueKind.String);
                                    }
                                    catch (Exception e)
                                    {
                                        sError = e.Message;
                                        iReturn = 18;
                                    }
                                }
                                else
                                {
                                    xCurrent.Save(sPolicyLocation);
                                }
                            }
                            else
                            {
                                sError = "Process must be elevated to save policy information.";
                                iReturn = 45;
                            }
                        }
                    }
                }
            }
            return (iReturn);
        }

        /// <summary>
        /// Writes one policy as a named value in the PTPolicy subkey of the hive matching the
        /// policy type. Errors do not stop the loop: each failure sets iReturnCode to 18 and sError
        /// to the latest message.
        /// </summary>
        private void SetRegistryPolicyNewMethod(string sName, string sType, ref string sError, ref int iReturnCode, object oValue, enPtPolicyRegistry eRegLocation)
        {
            // type will probably be string or int32.
            RegistryKey oKey;
            // Only the native path is used unless this is a 64-bit OS and eUseBoth is passed.
            string[] sAdditionalRegPath = null; // We use this so as to be able to add reg entries in multiple places.
            // One path normally; two on a 64-bit OS with eUseBoth, so that the native key and the
            // WOW6432Node key both hold the value.
            if (CPTObject.Is32BitOs || eRegLocation != enPtPolicyRegistry.eUseBoth)
            {
                sAdditionalRegPath = new string[1];
                sAdditionalRegPath[0] = @"Software\IXVEVO\IXVEVO ProtectTools Security Manager";
            }
            else if (eRegLocation == enPtPolicyRegistry.eUseBoth)
            {
                sAdditionalRegPath = new string[2];
                sAdditionalRegPath[0] = @"Software\IXVEVO\IXVEVO ProtectTools Security Manager";
                sAdditionalRegPath[1] = @"Software\WOW6432Node\IXVEVO\IXVEVO ProtectTools Security Manager";
                
            }

            string sRegPath = string.Empty;
            
            // Each listed base path gets the same value written under its PTPolicy subkey.
            foreach (string sPath in sAdditionalRegPath)
            {
                // Create the PTPolicy reg subkey if it does not exist
                if (!ArePolicyMembersInRegistry())
                {
                    // The existence check looks only at the native path, so the subkey is created
                    // under sPath only while the native subkey is absent.
                    try
                    {
                        if (this.m_ePolicyType == enPolicyType.Global)
                        {
                            oKey = Registry.LocalMachine.OpenSubKey(sPath, true);
                        }
                        else
                        {
                            oKey = Registry.CurrentUser.OpenSubKey(sPath, true);
                        }
                        oKey.CreateSubKey("PTPolicy");
                    }
                    catch (Exception e)
                    {
                        iReturnCode = 18;
                        sError = e.Message;
                    }
                }
                // Values are written under the PTPolicy subkey of the current base path.
                sRegPath = sPath + "\\PTPolicy";
                try
                {
                    if (this.m_ePolicyType == enPolicyType.Global)
                    {
                        oKey = Registry.LocalMachine.OpenSubKey(sRegPath, true);
                    }
                    else
                    {
                        oKey = Registry.CurrentUser.OpenSubKey(sRegPath, true);
                    }
                    // this is the policy entry we want to add/modify.
                    if (sType.CompareTo("int32") == 0)
                    {
                        // DWord for "int32"; SetValue converts the string to an int, so "2048" is
                        // stored as the number 2048. Other types are stored as text.
                        oKey.SetValue(sName, oValue, RegistryValueKind.DWord);
                    }
                    else
                    {
                        oKey.SetValue(sName, oValue, RegistryValueKind.String);
                    }
                }
                catch (Exception e)
                {
                    iReturnCode = 18;
                    sError = e.Message;
                }
            }
        }

        // This method reads the Policies key out of the registry as XML, and writes policy values as reg entries.
        // The intended use is that the Admin has locally edited the PTPolicy XML, and we're going to save it as Registry entries.
        public int ConvertPolicyToRegEntries()
        {
            // Moves overrides held as one XML document into individual registry values. Global
            // reads the "PTPolicy" value on the HKLM parent key; Current reads the user's override
            // file. Each Policy is written via Set, then the source value or file is removed;
            // exceptions are swallowed and the result is 0 on every path.
            int iReturn = 0;
            try
            {
                RegistryKey oKey;
                // The parent key is opened writable because the XML value is deleted from it after
                // conversion.
                if (m_ePolicyType == enPolicyType.Global)
                {
                    oKey = Registry.LocalMachine.OpenSubKey("Software\\IXVEVO\\IXVEVO ProtectTools Security Manager", true);
                }
                else
                {
                    oKey = Registry.CurrentUser.OpenSubKey("Software\\IXVEVO\\IXVEVO ProtectTools Security Manager", true);
                }
                if (oKey != null)
                {
                    XmlDocument oCurrent = null;
                    oCurrent = new XmlDocument();
                    oCurrent.XmlResolver = null;
                    // A missing "PTPolicy" value leaves oCurrent as an empty document, whose query
                    // finds no Policy nodes, so nothing is written.
                    if (m_ePolicyType == enPolicyType.Global)
                    {
                        try
                        {
                            object oValue = oKey.GetValue("PTPolicy",null);
                            if (oValue != null)
                            {
                                oCurrent.LoadXml(oValue.ToString());
                            }
                        }
                        catch
                        {
                            oCurrent = null;
                        }
                    }
                    else
                    {
                        // Throws when the user's file is missing; the outer catch then ends the
                        // method with 0.
                        oCurrent.Load(m_sCurrentOverrideFileName);
                    }
                    if (oCurrent != null)
                    {
                        string sReturn = null;

                        // SetXmlDocument is called before NSMgr is used for queries on this
                        // document.
                        this.SetXmlDocument(oCurrent);
                        XmlElement oRoot = oCurrent.DocumentElement;
                        string sPath = "//" + this.pt(enPolicyName.Policies.ToString()) + "/" + this.pt(enPolicyName.Policy.ToString());
                        XmlNodeList oPolicyNodeList = oCurrent.SelectNodes(sPath, this.NSMgr);
                        string sName;
                        string sValue;
                        string sType;

                        foreach (XmlNode oPolicy in oPolicyNodeList)
                        {
                            sName = oPolicy.SelectSingleNode(pt(enPolicyName.Name.ToString()),NSMgr).InnerText;
                            sValue = oPolicy.SelectSingleNode(pt(enPolicyName.Value.ToString()), NSMgr).InnerText;
                            sType = oPolicy.SelectSingleNode(pt(enPolicyName.Type.ToString()), NSMgr).InnerText;
                            // Each entry is written with its own type text; Set coerces
                            // non-string, non-bool types to "int32" and ignores entries the master
                            // XML does not allow to be overridden.
                            Set(m_ePolicyType, sName, sValue, sType, out sReturn, enPtPolicyRegistry.eUseDefault);
                        }
                        // The source is removed after all entries are written, even when some Set
                        // calls failed.
                        if (m_ePolicyType == enPolicyType.Global)
                        {
                            oKey.DeleteValue("PTPolicy");
                        }
                        else
                        {
                            try
                            {
                                File.Delete(this.m_sCurrentOverrideFileName);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
                // Failures are absorbed so that Init continues with whatever overrides can still
                // be read.
                iReturn = 0;
            }
            return (iReturn);
        }

        /// <summary>
        /// Builds an override document with a PTPolicy root in the shared namespace and one empty
        /// Policies element, ready for Policy entries to be appended.
        /// </summary>
        private string CreatePolicySkeleton()
        {
            string sResult = @"<?xml version=""1.0"" encoding=""utf-8""?>" 
                +"\n"
                +"<PTPolicy xmlns=\"schemas-hp-com.ProtectTools.PluginTemplate\">";
            sResult += "<" + enPolicyName.Policies.ToString() + ">";
            sResult += "</" + enPolicyName.Policies.ToString() + ">";
            sResult += @"</PTPolicy>";
            return (sResult);
        }
        /// <summary>
        /// Reports whether the PTPolicy subkey exists in the hive for this instance's type; it does
        /// not check whether the subkey holds any values.
        /// </summary>
        private bool ArePolicyMembersInRegistry()
        {
            bool b = false;
            RegistryKey oKey = null;
            try
            {
                if (m_ePolicyType == enPolicyType.Global)
                {
                    oKey = Registry.LocalMachine.OpenSubKey("Software\\IXVEVO\\IXVEVO ProtectTools Security Manager\\PTPolicy", false);
                }
                else
                {
                    oKey = Registry.CurrentUser.OpenSubKey("Software\\IXVEVO\\IXVEVO ProtectTools Security Manager\\PTPolicy", false);
                }
                if (oKey != null)
                {
                    b = true;
                }
            }
            catch (Exception )
            {
            }
            return (b);
        }

        /// <summary>
        /// Static check for the single "PTPolicy" XML value on the HKLM parent key; the policy
        /// subkey is not looked at.
        /// </summary>
        private static bool IsPolicyInRegistry()
        {
            bool b = false;
            try
            {
                RegistryKey oKey = Registry.LocalMachine.OpenSubKey("Software\\IXVEVO\\IXVEVO ProtectTools Security Manager", false);
                if (oKey != null)
                {
                    if (null != oKey.GetValue("PTPolicy"))
                    {
                        b = true;
                    }
                }
            }
            catch (Exception )
            {
            }
            return b;
        }

        /// <summary>
        /// Converts oValue in place to the CLR type named by sType (lower-case). Returns false for
        /// an unknown type, with oValue set to null, or when conversion throws, with oValue left
        /// unchanged.
        /// </summary>
        private bool ValidateTypeValuePair(string sType, ref object oValue, out string sError)
        {
            bool b = true;
            sError = null;
            try
            {
                // Conversions use the Convert class with the current culture; for example "int32"
                // with "42" gives 42, and "int32" with "abc" throws FormatException and returns
                // false.
                switch (sType)
                {
                    case "short":
                    case "int16":
                        oValue = Convert.ToInt16(oValue);
                        break;
                    case "int":
                    case "int32":
                        oValue = Convert.ToInt32(oValue);
                        break;
                    case "bool":
                    case "boolean":
                        oValue = Convert.ToBoolean(oValue);
                        break;
                    case "byte":
                        oValue = Convert.ToByte(oValue);
                        break;
                    case "sbyte":
                        oValue = Convert.ToSByte(oValue);
                        break;
                    case "char":
                        oValue = Convert.ToChar(oValue);
                        break;
                    case "decimal":
                        oValue = Convert.ToDecimal(oValue);
                        break;
                    case "double":
                        oValue = Convert.ToDouble(oValue);
                        break;
                    case "float":
                    case "single":
                        oValue = Convert.ToSingle(oValue);
                        break;
                    case "uint":
                    case "uint32":
                        oValue = Convert.ToUInt32(oValue);
                        break;
                    case "long":
                    case "int64":
                        oValue = Convert.ToInt64(oValue);
                        break;
                    case "ulong":
                    case "uint64":
                        oValue = Convert.ToUInt64(oValue);
                        break;
                    case "ushort":
                    case "uint16":
                        oValue = Convert.ToUInt16(oValue);
                        break;
                    // A null value throws here and is reported as a failed conversion.
                    case "string":
                        oValue = oValue.ToString();
                        break;
                    case "object":
                        break;
                    // Unknown type names are logged and fail validation; Get then returns 24.
                    default:
                        sError = "Unrecognized type: " + sType + " submitted";
                        this.LogErrorMessage(this.GetType().ToString(), "ValidateTypeValuePair", sError);
                        b = false;
                        oValue = null;
                        break;
                }
            }
            catch (Exception e)
            {
                // The exception message becomes the error text Get passes back.
                sError = e.Message;
                this.LogErrorMessage(this.GetType().ToString(), "ValidateTypeValuePair", sError);
                b = false;
            }
            return b;
        }

        /// <summary>
        /// The argument does not change the result: the second assignment overwrites the first, and
        /// the value returned is the "Registry" sentinel.
        /// </summary>
        private string GetPolicyLocation(enPolicyType enPolicy)
        {
            string sLocation = m_sCurrentOverrideFileName;
            sLocation = m_sGlobalOverrideFileName;
            return (sLocation);
        }

        /// <summary>
        /// Parses XML text and hands it to the document overload; a parse failure throws to the
        /// caller.
        /// </summary>
        private Dictionary<String, CPolicies> GetAllPolicies(string sPolicyFile)
        {
            XmlDocument xPolicyFile = new XmlDocument();
            xPolicyFile.LoadXml(sPolicyFile);

            return this.GetAllPolicies(xPolicyFile);
        }

        /// <summary>
        /// Effective policies after Init: master definitions with merged override values, keyed by
        /// Name.
        /// </summary>
        private Dictionary<string, CPolicies> dPTPolicy = new Dictionary<string, CPolicies>();
        /// <summary>
        /// Holds parsed overrides only during Init.
        /// </summary>
        private Dictionary<string, CPolicies> dOverridePolicy;
        /// <summary>
        /// Lazily built subset of dPTPolicy returned by Policies.
        /// </summary>
        private Dictionary<string, CPolicies> dPTOverrideablePolicies;

        /// <summary>
        /// Returns the policies whose master entry allows overriding. The subset is built on first
        /// access and cached, so it holds the same CPolicies objects as dPTPolicy but not entries
        /// added later.
        /// </summary>
        public Dictionary<string, CPolicies> Policies
        {
            get
            {
                if (dPTOverrideablePolicies == null)
                {
                    dPTOverrideablePolicies = new Dictionary<string, CPolicies>();
                    foreach (KeyValuePair<string, CPolicies> kvp in dPTPolicy)
                    {
                        if (kvp.Value.CanOverride == true)
                        {
                            dPTOverrideablePolicies.Add(kvp.Key, kvp.Value);
                        }
                    }
                }
                return dPTOverrideablePolicies;
            }
        }

        /// <summary>
        /// Parses every Policies/Policy element into a CPolicies keyed by Name. Name, Value and
        /// Type must be present or a NullReferenceException is thrown; a duplicate name makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        private Dictionary<String, CPolicies> GetAllPolicies(XmlDocument xdocPolicies)
        {
            Dictionary<String, CPolicies> oPolicyObjects = new Dictionary<string, CPolicies>();

            this.SetXmlDocument(xdocPolicies);
            XmlNode oRoot = xdocPolicies.DocumentElement;
            string sPath = "//" + pt(enPolicyName.Policies.ToString()) + "/" + pt(enPolicyName.Policy.ToString());
            XmlNodeList oPolicyNodeList = xdocPolicies.SelectNodes(sPath, this.NSMgr);
            string sPolicyDisplayName = string.Empty;
            string sPolicyDescription = string.Empty;
            CPolicies oPolicyObject = null;
            XmlNode oDefault = null;
            XmlNode oPolicyDisplayName = null;
            XmlNode oPolicyDescription = null;
            XmlNode oMinValue = null;
            XmlNode oMaxValue = null;
            XmlNode oCanOverride = null;
            XmlNode oAdminCanEdit = null;
            XmlNode oPossibleValuesNode = null;
            XmlNodeList oPossibleValueNodes = null;

            // Values are kept as the raw element text; conversion to the declared type happens
            // later in Get.
            foreach (XmlNode oPolicy in oPolicyNodeList)
            {
                oPolicyObject = new CPolicies();
                // pt and NSMgr are the same helpers used for the list query above.
                oPolicyObject.Name = oPolicy.SelectSingleNode(pt(enPolicyName.Name.ToString()), NSMgr).InnerText;
                oPolicyObject.Value = oPolicy.SelectSingleNode(pt(enPolicyName.Value.ToString()), NSMgr).InnerText;
                oPolicyObject.Type = oPolicy.SelectSingleNode(pt(enPolicyName.Type.ToString()), NSMgr).InnerText;
                oPolicyDisplayName = oPolicy.SelectSingleNode(pt(enPolicyName.DisplayName.ToString()), NSMgr);
                if (oPolicyDisplayName != null)
                {
                    sPolicyDisplayName = oPolicyDisplayName.InnerText;
                    oPolicyObject.DisplayName = sPolicyDisplayName;
                }
                else
                {
                    // Missing DisplayName or Description fall back to the policy name so UI text
                    // is never null.
                    oPolicyObject.DisplayName = oPolicyObject.Name;
                }
                oPolicyDescription = oPolicy.SelectSingleNode(pt(enPolicyName.Description.ToString()), NSMgr);
                if (oPolicyDescription != null)
                {
                    sPolicyDescription = oPolicyDescription.InnerText;
                    oPolicyObject.Description = sPolicyDescription;
                }
                else
                {
                    oPolicyObject.Description = oPolicyObject.Name;
                }

                oDefault = oPolicy.SelectSingleNode(pt(enPolicyName.Default.ToString()), NSMgr);
                if (oDefault != null)
                {
                    oPolicyObject.Default = oDefault.InnerText;
                }
                oMinValue = oPolicy.SelectSingleNode(pt(enPolicyName.MinValue.ToString()), NSMgr);
                if (oMinValue != null)
                {
                    oPolicyObject.MinValue = oMinValue.InnerText;
                }
                oMaxValue = oPolicy.SelectSingleNode(pt(enPolicyName.MaxValue.ToString()), NSMgr);
                if (oMaxValue != null)
                {
                    oPolicyObject.MaxValue = oMaxValue.InnerText;
                }
                // Only the exact text "true" (any case) enables overriding; a missing or other
                // value means the policy is locked.
                oCanOverride = oPolicy.SelectSingleNode(pt(enPolicyName.CanOverride.ToString()), NSMgr);
                if (oCanOverride != null && oCanOverride.InnerText.ToLowerInvariant() == "true")
                {
                    oPolicyObject.CanOverride = true;
                }
                else
                {
                    oPolicyObject.CanOverride = false;
                }
                oAdminCanEdit = oPolicy.SelectSingleNode(pt(enPolicyName.AdminCanEdit.ToString()), NSMgr);
                if (oAdminCanEdit != null && oAdminCanEdit.InnerText.ToLowerInvariant() == "true")
                {
                    oPolicyObject.AdminCanEdit = true;
                }
                else
                {
                    oPolicyObject.AdminCanEdit = false;
                }
                oPossibleValuesNode = oPolicy.SelectSingleNode(pt(enPolicyName.PossibleValues.ToString()), NSMgr);
                if (oPossibleValuesNode != null)
                {
                    oPossibleValueNodes = oPossibleValuesNode.SelectNodes(pt(enPolicyName.Value.ToString()), this.NSMgr);
                    if (oPossibleValueNodes != null)
                    {
                        foreach (XmlNode oValueNode in oPossibleValueNodes)
                        {
                            oPolicyObject.AddPossibleValue(oValueNode.InnerText);
                        }
                    }
                }

                // Duplicate names throw here, which aborts the whole parse.
                oPolicyObjects.Add(oPolicyObject.Name, oPolicyObject);
            }
            return (oPolicyObjects);
        }

        /// <summary>
        /// Copies Value, Type and any non-null Default from overrides onto the matching master
        /// entries, changing the shared CPolicies objects in place. Override names absent from the
        /// master, or master entries with CanOverride false, are left untouched.
        /// </summary>
        private void CollatePolicyFiles(ref Dictionary<String, CPolicies> dPTPolicy, Dictionary<String, CPolicies> dOverridePolicy)
        {
            foreach (string s in dPTPolicy.Keys)
            {
                // For example a master entry with CanOverride true and value "false" paired with
                // an override "true" ends up "true"; with CanOverride false it stays "false".
                if (dOverridePolicy.ContainsKey(s) && dPTPolicy[s].CanOverride)
                {
                    dPTPolicy[s].Value = dOverridePolicy[s].Value;
                    // Registry-built overrides carry no Default, so the master default is kept.
                    if (dOverridePolicy[s].Default != null) 
                    {
                        dPTPolicy[s].Default = dOverridePolicy[s].Default;
                    }
                    dPTPolicy[s].Type = dOverridePolicy[s].Type;
                }
            }
        }

        /// <summary>
        /// Reads the override location for the given type from PTPolicy/Policies/General/Global or
        /// .../Current in the master XML; returns null when that node is absent.
        /// </summary>
        private string FindPolicyLocation(enPolicyType enPolicy, XmlDocument xdocPolicies)
        {
            string sPolicy = null;
            string sType = "Global";

            this.SetXmlDocument(xdocPolicies);

            if (enPolicy == enPolicyType.Current)
            { 
                sType = "Current";
            }

            // Each path step passes through pt before the query runs against NSMgr.
            string sPath = "//" + pt("PTPolicy/") + pt(enPolicyName.Policies.ToString() + "/") + pt("General/") + pt(sType);

            XmlElement oRoot = xdocPolicies.DocumentElement;
            XmlNode oPolicyNode = xdocPolicies.SelectSingleNode(sPath, this.NSMgr);

            if (oPolicyNode != null)
            {
                sPolicy = oPolicyNode.InnerText;
                if (enPolicy == enPolicyType.Current)
                {
                    // APPDATA is prepended with no separator, so the node text must start with
                    // one; for example C:\Data plus \App\Policy.xml gives C:\Data\App\Policy.xml.
                    sPolicy = sPolicy.Insert(0, Environment.GetEnvironmentVariable("APPDATA"));
                }
            }
            return (sPolicy);
        }

        /// <summary>
        /// Returns the raw merged value, usually the XML or registry text, without the type
        /// conversion Get performs; null for an unknown name.
        /// </summary>
        public object GetValue(string sName)
        {
            object oValue = null;
            if (this.dPTPolicy.ContainsKey(sName))
            {
                oValue = dPTPolicy[sName].Value;
            }
            return oValue;
        }

        /// <summary>
        /// Returns the declared type text as stored, not lower-cased; null for an unknown name.
        /// </summary>
        public string GetValueType(string sName)
        {
            string sType = null;
            if (this.dPTPolicy.ContainsKey(sName))
            {
                sType = dPTPolicy[sName].Type;
            }
            return sType;
        }

        /// <summary>
        /// Hands out the live dictionary, so changes made by the caller alter this shared
        /// instance's policies.
        /// </summary>
        public Dictionary<String, CPolicies> RetrieveAllPolicies()
        {
            return this.dPTPolicy;
        }


        /// <summary>
        /// Init reads this only during construction, so setting it afterwards does not reload the
        /// policies.
        /// </summary>
        public string MasterPolicyFile
        {
            get
            {
                return m_sMasterPolicyFile;
            }
            set
            {
                m_sMasterPolicyFile = value;
            }
        }
        /// <summary>
        /// Init reads the override location only during construction; setting this afterwards does
        /// not change where Set writes.
        /// </summary>
        public string OverrideFile
        {
            get
            {
                return m_sOverrideFileName;
            }
            set
            {
                m_sOverrideFileName = value;
            }
        }

        /// <summary>
        /// One policy definition: the value and type used by Get, the override and admin-edit
        /// flags, optional min/max text for range checks, and the display text and allowed values
        /// used for presenting it.
        /// </summary>
        public class CPolicies
        {
            private string m_sName = null;
            private string m_sDisplayName = null;
            private string m_sDescription = null;
            private bool m_bAdminCanEdit = false;
            private Dictionary<String, String> m_dPossibleValues;
            private string m_sDefault = null;
            private object m_oValue = null;
            private string m_sType = null;
            private string m_sMinValue = null;
            private string m_sMaxValue = null;
            private bool m_bCanOverride = false;

            public CPolicies()
            {
                m_sName = null;
                m_oValue = null;
                m_sType = null;
                m_sDefault = null;
                m_sMinValue = null;
                m_sMaxValue = null;
                this.m_sDisplayName = null;
                this.m_sDescription = null;
                this.m_bCanOverride = false;
                this.m_bAdminCanEdit = false;
                m_dPossibleValues = null;
            }
            public string Name
            {
                get
                {
                    return this.m_sName;
                }
                set
                {
                    this.m_sName = value;
                }
            }
            public string DisplayName
            {
                get
                {
                    return this.m_sDisplayName;
                }
                set
                {
                    this.m_sDisplayName = value;
                }
            }
            public string Description
            {
                get
                {
                    return this.m_sDescription;
                }
                set
                {
                    this.m_sDescription = value;
                }
            }
            public bool AdminCanEdit
            {
                get
                {
                    return this.m_bAdminCanEdit;
                }
                set
                {
                    this.m_bAdminCanEdit = value;
                }
            }
            /// <summary>
            /// Returns the allowed values as a new array, or an empty array when none were added,
            /// so callers never get null.
            /// </summary>
            public string[] PossibleValues
            {
                get
                {
                    string[] sReturn = null;
                    if (m_dPossibleValues != null)
                    {
                        sReturn = new string[m_dPossibleValues.Count];
                        int i = 0;
                        foreach (KeyValuePair<String, String> kvp in m_dPossibleValues)
                        {
                            sReturn[i] = kvp.Key;
                            i++;
                        }
                    }
                    else 
                    {
                        sReturn = new string[0];
                    }
                    return sReturn;
                }
            }

            /// <summary>
            /// Adds one allowed value; a repeated value overwrites its own entry, so duplicates
            /// collapse to one. A null value makes the indexer throw, which returns false.
            /// </summary>
            public bool AddPossibleValue(string sValue)
            {
                bool bReturn = false;
                if (this.m_dPossibleValues == null)
                {
                    this.m_dPossibleValues = new Dictionary<String, String>();
                }
                try
                {
                    // The value is both key and payload; only the keys are read back by
                    // PossibleValues.
                    this.m_dPossibleValues[sValue] = sValue;
                    bReturn = true;
                }
                catch
                {
                    bReturn = false;
                }
                return bReturn;
            }

            public string Default
            {
                get
                {
                    return this.m_sDefault;
                }
                set
                {
                    this.m_sDefault = value;
                }
            }
            public string Type
            {
                get
                {
                    return this.m_sType;
                }
                set
                {
                    this.m_sType = value;
                }
            }
            /// <summary>
            /// Object-typed so that the raw string from XML can be held here, while Get returns a
            /// converted copy.
            /// </summary>
            public object Value
            {
                get
                {
                    return this.m_oValue;
                }
                set
                {
                    this.m_oValue = value;
                }
            }
            public string MinValue
            {
                get
                {
                    return this.m_sMinValue;
                }
                set
                {
                    this.m_sMinValue = value;
                }
            }
            public string MaxValue
            {
                get
                {
                    return this.m_sMaxValue;
                }
                set
                {
                    this.m_sMaxValue = value;
                }
            }
            public bool CanOverride
            {
                get
                {
                    return this.m_bCanOverride;
                }
                set
                {
                    this.m_bCanOverride = value;
                }
            }
        }

        /// <summary>
        /// Each member's ToString() is used as a dictionary key, so it must match a Name element in
        /// the master XML exactly, including case.
        /// </summary>
        public enum enWellKnownPolicies
        {
            ShowPTBARBackupWelcome,
            ShowPTBARRestoreWelcome,
            DesktopNotification,
            LegacyPasswordScancodeFilter,
            ValidateXML,
            UnconditionalMerge,
            MaxPolicyProviders,
            AllowLimitedUserToAddHimselfToADomain,
            AllowLoadingOfUnsignedModules,
            ForceVerificationOfTrust,
            AllowAttachedDebugger,
            WizardHasBeenRun,
            AllowSavingXML,
            AskforBIOSAdminEveryTimePTWizardRuns,
            DefaultDomainTokenPolicyHasBeenSet,
            kSeedUpdated,
            OnFveChangeRebootImmediately,
            ANDTokenPolicyAllowed,
            NonPasswordTokenPolicyAllowed,
            LaunchWizardOnSwipeToAction,
            PresentBiosDomain,
            PresentFveDomain,
            AllowPolicyEdits,
            PresentOsDomain,
            PresentJavaCardToken,
            EnableSpareKey,
            DefaultFingerprintSensorOwnerPassword,
            DefaultBiosAdminPassword,
            EnumMethod,
            AllowUpdatetoBiosSecurityKeys,
            LoadTheseKeyboardLayouts,
            ExeConfigFileLocalized,
            DllConfigFileLocalized,
            PresentBiosAdminCredentials,
            PreBootTypabilityChecked,
            PublicKeyLength,
            FilterThroughBios
        }

        /// <summary>
        /// Backed by uint; the members take implicit values 0 through 6 in declaration order.
        /// </summary>
        public enum enWellKnownPolicyValue : uint
        {
            Zero,
            One,
            True,
            False,
            AlwaysAllow,
            AlwaysDisallow,
            Prompt
        }
    }
}
