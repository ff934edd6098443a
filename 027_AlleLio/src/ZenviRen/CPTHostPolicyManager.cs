/*
 * Reads the global policy and a document listing the supported plugin interfaces, and from them
 * builds XML answers and merged policy documents. Every constructor ends by calling Init, which
 * loads the global policy and can save the interface document to the logging folder. Only the
 * constructor that takes a master output fills that document, and Get, FindPrebootDomains and
 * IsDomainInterfacesSupported read it. MergeInterfaceData copies one domain's input into an output
 * document, such as one reset by CreateMergedSkeleton, running its merge steps in a fixed order.
 * Static CMergeDone objects are shared by every instance and remember which gated merge steps have
 * run for BIOS, OS and FVE; GetB and SetB reduce Get and Set's two result channels to one boolean.
 */
using System;
using System.Xml;

using AlleLio.GalraRo;
using AlleLio.GalraRo.Xml;
using AlleLio.PTLog;
using AlleLio.PTPolicy; 

namespace ZenviRen
{
    /// <summary>
    /// Derives from CPTLoggerValidator, whose m_log and LogErrorMessage are used for all tracing
    /// here. Per-instance state is the global policy, the plugin interface document and the
    /// XML-saving flag. Merge progress and the user limit are static, so they are shared by every
    /// instance in the process.
    /// </summary>
    public class CPTHostPolicyManager : CPTLoggerValidator
    {
        /// <summary>
        /// Cache for MaxPtUsers, where null means not computed yet. Because it is static, the first
        /// read in the process fixes the value for every instance.
        /// </summary>
        private static int? m_iMaxPtUsers = null;
        public static int MaxPtUsers
        {
            // Computes the limit once from the global policy. It is 5 when the policy reports a
            // BIOS domain, 25 when the policy does not, and 5 when no policy is returned. Later
            // reads skip GetPolicy and return the cached number, so a policy change after the
            // first read is not seen.
            get
            {
                // updated 27Jun2012 for ELITE_BOOK
                int iValue = Int32.MaxValue;

                if (!m_iMaxPtUsers.HasValue)
                {
                    // Check the Authnext policy Bios domain enable/disable setting.
                    CPTPolicy authNextGlobalPolicy =
                        CPTPolicy.GetPolicy(CPTPolicy.enPolicyType.Global);

                    if (authNextGlobalPolicy != null)
                    {
                        if (authNextGlobalPolicy.PresentBiosDomain == true)
                        {
                            // We're ProBook, the Preboot Policy is configured,
                            // and therefore there can be 5 users.
                            m_iMaxPtUsers = 5;
                        }
                        else
                        {
                            // We're EliteBook, the Preboot Policy is not configured,
                            // and therefore there can be 25 users.
                            m_iMaxPtUsers = 25;
                        }
                    }
                    else
                    {
                        //Defaulting for the worst case scenario, thereby restricting
                        //the code to have only 5 users.
                        m_iMaxPtUsers = 5;
                    }

                    iValue = (int)m_iMaxPtUsers;
                }
                else
                {
                    iValue = (int)m_iMaxPtUsers;
                }



                return iValue;
            }
        }

        /// <summary>
        /// Plugin interface document. Only the constructor taking a master output fills it; with
        /// the other constructors it stays null. Get does nothing while it is null, and Init saves
        /// it when XML saving is enabled.
        /// </summary>
        private XmlDocument m_xDocAllPluginInterfaces;

        /// <summary>
        /// Merge progress per domain. MergeSeamlessSignOnPolicy and MergeTokenPolicy set flags
        /// here, and OKtoMerge reads AllDone. The fields are private and static and nothing in this
        /// class clears them, so once a domain counts as done, its gated steps stay skipped for the
        /// rest of the process.
        /// </summary>
        static CMergeDone m_OSDone = new CMergeDone(false);
        static CMergeDone m_BIOSDone = new CMergeDone(false);
        static CMergeDone m_FVEDone = new CMergeDone(false);

        /// <summary>
        /// Any exception from Init is wrapped in ChpqException, so construction fails with that one
        /// exception type; the other constructors do the same.
        /// </summary>
        public CPTHostPolicyManager(CPTLog log)
            : base(log)
        {
            try
            {
                Init();
            }
            catch (Exception e)
            {
                throw new ChpqException(e);
            }
        }

        /// <summary>
        /// Same as the log-only constructor, but also records whether suppressed-domain information
        /// is wanted. Passing true for bGetActiveDomains stores false, and the reverse; the choice
        /// is logged only when a log is given.
        /// </summary>
        public CPTHostPolicyManager(CPTLog log, bool bGetActiveDomains)
            : base(log)
        {
            m_bGetSuppressedDomainInformation = !bGetActiveDomains;


            if (log != null)
            {
                log.LogInformationMessage
                (
                    GetType().ToString(),
                    "new CPTHostPolicyManager constructore",
                    "bGetActiveDomains == "
                        + bGetActiveDomains.ToString()
                        + " m_bGetSuppressedDomainInformation == "
                        + m_bGetSuppressedDomainInformation.ToString()
                );
            }   

            try
            {
                Init();
            }
            catch (Exception e)
            {
                throw new ChpqException(e);
            }
        }

        /// <summary>
        /// Validation runs only if it has not already succeeded. If cptIn is null, or validation
        /// still fails, the plugin document stays null and Get will then handle no commands.
        /// </summary>
        public CPTHostPolicyManager(CPTLog log, CPTPlugin_GetEx_MasterOutput cptIn)
            : base(log)
        {
            if (m_xDocAllPluginInterfaces == null)
            {
                if (cptIn != null)
                {
                    if (!cptIn.ValidationSuccessful)
                    {
                        cptIn.Validate();
                    }
                    if (cptIn.ValidationSuccessful)
                    {
                        m_xDocAllPluginInterfaces = new XmlDocument();
                        try
                        {
                            // Re-parsing OuterXml gives this object its own XmlDocument, separate
                            // from cptIn.Document. A parse failure falls back to null instead of
                            // throwing, so construction still goes on to Init.
                            m_xDocAllPluginInterfaces.LoadXml(cptIn.Document.OuterXml);
                        }
                        catch
                        {
                            m_xDocAllPluginInterfaces = null;
                        }
                    }
                }
            }

            try
            {
                Init();
            }
            catch (Exception e)
            {
                throw new ChpqException(e);
            }
        }

        //---------------------------------------------------------------------
        public CPTHostPolicyManager()
        {
            // This constructor passes no log to the base class, unlike the others.
            try
            {
                Init();
            }
            catch (Exception e)
            {
                throw new ChpqException(e);
            }
        }

        /// <summary>
        /// Global policy, fetched by Init if not yet set and reused by IsHPSpareKeyEnabled. It is
        /// read once per instance, so later policy changes are not seen by this object.
        /// </summary>
        private CPTPolicy m_cPTPolicy;
        /// <summary>
        /// Cached spare-key answer for this instance; null until bHPSpareKeyEnabled is first read.
        /// </summary>
        private bool? m_bHPSpareKeyEnabled = null;
        /// <summary>
        /// The first read runs IsHPSpareKeyEnabled. The cast to bool holds because that method
        /// returns true or false on every path, never null.
        /// </summary>
        public bool bHPSpareKeyEnabled
        {
            get 
            {
                if (!m_bHPSpareKeyEnabled.HasValue)
                {
                    m_bHPSpareKeyEnabled = IsHPSpareKeyEnabled();
                }
                return (bool)m_bHPSpareKeyEnabled; 
            }
        }

        /// <summary>
        /// Set by Init from the global policy. When it is true, Init fills m_logggingLocation and
        /// writes the plugin document there.
        /// </summary>
        private bool m_bIsSavingXMLAllowed;
        private string m_logggingLocation = string.Empty;

        /// <summary>
        /// Interface names whose "_Interfaces" groups FindPrebootDomains scans. The array length,
        /// 3, is also the count a domain must reach there to be listed, so adding a name raises
        /// that bar.
        /// </summary>
        private string[] m_asPTInterfaceNames = new string[] 
       { 
            enProtectToolsInterfaces.IPTDomainPolicyManager.ToString(),
            enProtectToolsInterfaces.IPTDomainActivator.ToString(),
            enProtectToolsInterfaces.IPTDomainTokenConfigurator.ToString()
       };

        /// <summary>
        /// Source of the BIOS spare-key state in IsHPSpareKeyEnabled. While it is null, that method
        /// treats an enabled spare key as on without checking any state node.
        /// </summary>
        private CHPM_GetOutput m_xmlHPMGetOutput;

        /// <summary>
        /// Returns true only when all of these hold: CPTObject.AuthNextCapability is true, the
        /// global policy reports a BIOS domain and EnableSpareKey, and either m_xmlHPMGetOutput is
        /// null or its spare-key state node reads Enabled. Every other path gives false. A missing
        /// state node also gives false, because value keeps its initial false.
        /// </summary>
        private Boolean? IsHPSpareKeyEnabled()
        {
            Boolean? value = false;
            if (m_cPTPolicy == null)
            {
                m_cPTPolicy = CPTPolicy.GetPolicy(CPTPolicy.enPolicyType.Global);
            }

            bool bGIDIsSet = false;
            // GID and ProductID are not needed at this point for Polling Service;
            // since this code runs in bighost of ZenviRen
            // No chance that this will be opened from Logon which requires
            // them to be non-0.
            bGIDIsSet = CPTObject.AuthNextCapability;

            if (bGIDIsSet == true)
            {
                // If Bios domain is not present, no need to check for other policies,
                // HPSpareKey policy should be set to Off in UI

                if (m_cPTPolicy.PresentBiosDomain == true)
                {
                    if (m_cPTPolicy.EnableSpareKey)
                    {
                        // Check global DISARM or DISARM profile policy settings before
                        // returning Enable of Disable.
                        if (m_xmlHPMGetOutput != null)
                        {
                            XmlNode nodeBiosHPSpareKeyState =
                                    m_xmlHPMGetOutput.Document.SelectSingleNode(
                                                   m_xmlHPMGetOutput.DpmBiosHPSpareKeyStateXpath, m_xmlHPMGetOutput.NSMgr);

                            if (nodeBiosHPSpareKeyState != null)
                            {
                                // The comparison ignores case, so "enabled" and "ENABLED" both
                                // count as Enabled. Any other text, including empty text, gives
                                // false.
                                if (string.Compare(nodeBiosHPSpareKeyState.InnerText,
                                                enSarmOverrideValue.Enabled.ToString(), true) == 0)
                                {
                                    value = true;
                                }
                                else
                                {
                                    value = false;
                                }

                            }
                        }
                        else
                        {
                            value = true;
                        }
                    }
                    else
                    {
                        value = false;
                    }
                }
                else
                {
                    value = false;
                }
            }
            else
            {
                value = false;
            }

            return value;
        }

        /// <summary>
        /// Runs at the end of every constructor. It fetches the global policy if this instance has
        /// none yet and records whether XML saving is on. When saving is on, it writes the plugin
        /// document as AllInterfaces.xml under the logging location. A failed save is logged and
        /// does not stop construction; exceptions from the other steps go up to the constructor,
        /// which wraps them.
        /// </summary>
        private void Init()
        {
            this.m_log.LogTraceInMessage(GetType().ToString(), "Constructor", "Started");

            if (m_cPTPolicy == null)
            {
                m_cPTPolicy = CPTPolicy.GetPolicy(CPTPolicy.enPolicyType.Global);
            }

            // A null policy counts as saving disabled.
            m_bIsSavingXMLAllowed = m_cPTPolicy != null && m_cPTPolicy.BIsSavingXMLEnabled;
            if (m_bIsSavingXMLAllowed)
            {
                // The location comes back through the ref parameter and is used below as a folder
                // prefix: a location L gives L\AllInterfaces.xml.
                CPTLog.SetLoggingLocation(ref m_logggingLocation);
            }

            Int32 iResult = (Int32)enCHPMReturnCodes.CHPM_INVALID_RESULT;

            if (m_cPTPolicy != null && m_cPTPolicy.BIsSavingXMLEnabled)
            {
                try
                {
                    m_xDocAllPluginInterfaces.Save(m_logggingLocation + "\\AllInterfaces.xml"); 
                }
                catch (Exception eX)
                {
                    if (m_log != null)
                    {
                        m_log.LogErrorMessage(
                            GetType().ToString(),
                            "GetAllPluginInterfaces()",
                            "Exception saving " + m_logggingLocation + "\\AllInterfaces.xml: "
                                + ChpqException.GetMessages(eX)
                        );
                    }
                }
            }

            this.m_log.LogTraceOutMessage(GetType().ToString(), "Constructor", "Completed with " + iResult.ToString("X"));
        }

        private string FindClsidOfTokenInTCM(string sTokenNodeName)
        {
            m_log.LogTraceInMessage(GetType().ToString(), "FindClsidOfTokenInTCM", "Started");

            string clsid = null;

            try
            {
                XmlDocument xPTPluginInterfaces = m_xDocAllPluginInterfaces;
                CXmlBase b = new CXmlBase(xPTPluginInterfaces);

                // Get all the nodes for the TCM interface
                XmlNode root = xPTPluginInterfaces.DocumentElement;
                string xpath = "//" 
                    + b.pt(enNodes.PTPlugin_GetEx_MasterOutput.ToString()) 
                    + "/" 
                    + b.pt(enNodes.Supported_Interfaces.ToString()) 
                    + "/" 
                    + b.pt(enNodes.IPTTokenConfigManager_Interfaces.ToString()) 
                    + "/" 
                    + b.pt(enNodes.Interface.ToString());
                string pathClsid = b.pt(enNodes.CLSID.ToString());
                string pathTokenName = b.pt(enNodes.Tokens.ToString()) + "/" + b.pt(enNodes.Token.ToString());

                XmlNodeList listInterfaceNodes = root.SelectNodes(xpath, b.NSMgr);
                if (listInterfaceNodes != null)
                {
                    foreach (XmlNode interfaceNode in listInterfaceNodes)
                    {
                        // Find the token node in the list of tokens supported
                        XmlNodeList bashList = interfaceNode.SelectNodes(pathTokenName, b.NSMgr);
                        if (bashList != null)
                        {
                            foreach (XmlNode tokenNameNode in bashList)
                            {
                                if (tokenNameNode.InnerText == sTokenNodeName)
                                {
                                    m_log.LogInformationMessage(GetType().ToString(), "FindClsidOfTokenInTCM", "Found " + sTokenNodeName);
                                    // found the token; fill CLSID.
                                    XmlNode clsidNode = interfaceNode.SelectSingleNode(pathClsid, b.NSMgr);
                                    // fill guid
                                    if (clsidNode != null)
                                    {
                                        clsid = clsidNode.InnerText;
                                        clsid = clsid.Replace("{", "");
                                        clsid = clsid.Replace("}", "");
                                        m_log.LogInformationMessage(GetType().ToString(), "FindClsidOfTokenInTCM", "Found CLSID: " + clsid);
                                        break;
                                    }
                                }
                            }
                            if (clsid != null)
                            {
                                m_log.LogInformationMessage(GetType().ToString(), "FindClsidOfTokenInTCM", "Found " + sTokenNodeName + " - exiting foreach loop");
                                break;
                            }
                        }
                   }
                }
            }
            catch (Exception eX)
            {
                m_log.LogErrorMessage(GetType().ToString(), "FindClsidOfTokenInTCM", "Error: " + eX.Message);
            }

            m_log.LogTraceOutMessage(GetType().ToString(), "FindClsidOfTokenInTCM", "Finished");
            return clsid;
        }

        /// <summary>
        /// Returns the live field, not a copy, so edits made through it change what Get,
        /// FindPrebootDomains and IsDomainInterfacesSupported later read.
        /// </summary>
        public XmlDocument xDocPluginInterfaces
        {
            get
            {
                return (m_xDocAllPluginInterfaces);
            }
        }

        /// <summary>
        /// Dispatches a get command and reports the outcome through iResult and sError; the method
        /// returns 0 whenever it does not throw. Only eGET_PREBOOT_DOMAIN_LIST does any work, and
        /// every other command sets an argument-error result. If no plugin document was loaded,
        /// nothing runs, and iResult, sError and xDocOut keep whatever the caller passed in.
        /// </summary>
        public int Get(enHPM_GET_CMD eCommand, XmlDocument xDocIn, 
                                ref XmlDocument xDocOut, 
                                ref int iResult, ref string sError)
        {
            string sMethod = "Get";
            m_log.LogTraceInMessage(GetType().ToString(), sMethod, "Started Cmd: " + eCommand.ToString());

            int iEnturnReturnValue = 0;

            if (m_xDocAllPluginInterfaces != null)
            {
                try
                {
                    switch (eCommand)
                    {

                        // This command is named explicitly but gets the same argument-error result
                        // as the default case.
                        case enHPM_GET_CMD.eTCM_GET_TOKEN_STATUS:
                            iResult = (int)PolicyDataResult.ResultArugmentError;
                            sError = eCommand.ToString() + " is not a valid Command";
                            m_log.LogErrorMessage(GetType().ToString(), sMethod, sError);
                            break;

                        case enHPM_GET_CMD.eGET_PREBOOT_DOMAIN_LIST:
                            // What are the domains for which at least something has been provisioned and set in AuthAdmin?
                            try
                            {
                                // Exceptions from building the domain list become ResultOtherError
                                // with the exception's message and are not rethrown. Only
                                // exceptions raised outside this inner try reach the outer catch,
                                // which rethrows.
                                FindPrebootDomains(ref xDocOut, ref iResult, ref sError);
                            }
                            catch (Exception eX)
                            {
                                iResult = (int)PolicyDataResult.ResultOtherError;
                                sError = "Exception occurred: " + eX.Message;
                                m_log.LogErrorMessage(GetType().ToString(), sMethod, eX.Message);
                            }
                            break;

                        default:
                            iResult = (int)PolicyDataResult.ResultArugmentError;
                            sError = eCommand.ToString() + " is not a valid Command";
                            m_log.LogErrorMessage(GetType().ToString(), sMethod, sError);
                            break;
                    }
                }
                catch (Exception eX)
                {
                    m_log.LogErrorMessage(GetType().ToString(), sMethod, "Exception occurred: " + eX.Message);
                    // Log it and throw it again - otherwise PolicyServiceInterface.Get won't detect it
                    throw;
                }
            }

            m_log.LogTraceOutMessage(GetType().ToString(), sMethod, "Completed Cmd: " + eCommand.ToString() 
                                                                                        + ", RetCode: " + iResult.ToString("X"));
            return (iEnturnReturnValue);
        }

        /// <summary>
        /// Handles no command. It logs each one at error level as not supported and returns 0
        /// without touching xDocOut, iResult or sError. As a result, SetB's verdict depends
        /// entirely on the iResult value its caller starts with.
        /// </summary>
        public int Set(enHPM_SET_CMD eCommand, XmlDocument xDocIn, 
                                ref XmlDocument xDocOut, 
                                ref int iResult, ref string sError)
        {
            string sMethod = "Set";
            m_log.LogTraceInMessage(GetType().ToString(), sMethod, "Started Cmd: " + eCommand.ToString()); 

            int iEnturnReturnValue = 0;

            m_log.LogErrorMessage(GetType().ToString(), sMethod, eCommand.ToString() + " Not Supported");

            m_log.LogTraceOutMessage(GetType().ToString(), sMethod, "Completed Cmd: " + eCommand.ToString() 
                                                                                        + ", RetCode: " + iResult.ToString("X"));
            return (iEnturnReturnValue);
        }

        /// <summary>
        /// Clears the given document and reloads it from the embedded HPM_GetOutput resource,
        /// giving the merge methods an output structure to fill. Returns enAllOK, or
        /// enERROR_POLICY_FAILURE if anything throws. In the failure case the document may be left
        /// empty after RemoveAll.
        /// </summary>
        public int CreateMergedSkeleton(ref XmlDocument xmlDoc)
        {
            int iRet = (int)PTPolicyManager.enHPQPTIFERetf.enAllOK;

            m_log.LogTraceInMessage(GetType().ToString(), "CreateMergedSkeleton", "Started");

            try
            {
                xmlDoc.RemoveAll(); // get rid of whatever was there.  We're going to fill it with a new skeleton from the resource file

                string sXmlSkeleton = AlleLio.ZenviRen.Properties.Resources.HPM_GetOutput;

                xmlDoc.LoadXml(sXmlSkeleton);
            }
            catch (Exception e)
            {
                iRet = (int)PTPolicyManager.enHPQPTIFERetf.enERROR_POLICY_FAILURE;
                m_log.LogErrorMessage(GetType().ToString(), "CreateMergedSkeleton", e.Message);
            }

            m_log.LogTraceOutMessage(GetType().ToString(), "CreateMergedSkeleton", "Completed " + iRet.ToString("X"));

            return (iRet);
        }


        /// <summary>
        /// Merges one domain's input into xmlOut in this order: seamless sign-on, domain policy,
        /// admin token policy, non-admin token policy, then users. Seamless sign-on and token
        /// policy run only while OKtoMerge allows them for that domain; domain policy and users run
        /// on every call. An exception in any step is logged, skips the remaining steps and does
        /// not reach the caller. Each step reloads xmlIn in place, so the caller's document object
        /// is re-parsed.
        /// </summary>
        public void MergeInterfaceData(ref XmlDocument xmlOut, XmlDocument xmlIn, CDomainValue.enKnown enDomain)
        {

            m_log.LogTraceInMessage(GetType().ToString(), "MergeInterfaceData", "Started");

            try
            {
                MergeSeamlessSignOnPolicy(ref xmlOut, xmlIn, enDomain);
                MergeDomainPolicy(ref xmlOut, xmlIn, enDomain);
                MergeTokenPolicy(ref xmlOut, xmlIn, enDomain, enUserType.Admin);
                MergeTokenPolicy(ref xmlOut, xmlIn, enDomain, enUserType.NonAdmin);
                MergeUsers(ref xmlOut, xmlIn, enDomain);
            }
            catch (Exception e)
            {
                m_log.LogErrorMessage(GetType().ToString(), "MergeInterfaceData", e.Message);
            }

            m_log.LogTraceOutMessage(GetType().ToString(), "MergeInterfaceData", "Completed");
        }

        /// <summary>
        /// Copies the Status text of the input's first SeamlessSignOnPolicy into the output element
        /// that has the same qualified name, provided both Status children exist. When the merge is
        /// allowed, the domain's SSO flag is set even if nothing was copied, and that flag feeds
        /// CMergeDone.AllDone.
        /// </summary>
        private void MergeSeamlessSignOnPolicy(ref XmlDocument xmlOut, XmlDocument xmlIn, CDomainValue.enKnown enDomain)
        {
            m_log.LogTraceInMessage(GetType().ToString(), "ProcessSeamlessSignOnPolicy", "Started");

            // When OKtoMerge refuses, nothing is read or written and no flag changes.
            if (OKtoMerge(enDomain))
            {
                CXmlBase b = new CXmlBase(xmlIn);
                // This trick is required to get a namespace definition tacked onto all the elements.
                xmlIn.LoadXml(b.Document.OuterXml);

                CXmlBase p = new CXmlBase(xmlOut);

                XmlNode xNodeIn = xmlIn.SelectSingleNode("//" + b.pt(enNodes.SeamlessSignOnPolicy.ToString()), b.NSMgr);
                if (xNodeIn != null)
                {
                    XmlNode xNamePolicyOut = xmlOut.SelectSingleNode("//" + p.pt(xNodeIn.Name), p.NSMgr);
                    if (xNamePolicyOut != null)
                    {
                        XmlNode xStatusIn = xNodeIn.SelectSingleNode(b.pt(enNodes.Status.ToString()), b.NSMgr);
                        XmlNode xStatusOut = xNamePolicyOut.SelectSingleNode(p.pt(enNodes.Status.ToString()), p.NSMgr);
                        if (xStatusIn != null && xStatusOut != null)
                        {
                            xStatusOut.InnerText = xStatusIn.InnerText;
                        }
                    }
                }

                if (enDomain == CDomainValue.enKnown.BIOS)
                {
                    m_BIOSDone.m_SSODone = true;
                }
                else if (enDomain == CDomainValue.enKnown.OS)
                {
                    m_OSDone.m_SSODone = true;
                }
                else if (enDomain == CDomainValue.enKnown.FVE)
                {
                    m_FVEDone.m_SSODone = true;
                }
            }

            m_log.LogTraceOutMessage(GetType().ToString(), "ProcessSeamlessSignOnPolicy", "Completed");
        }

        // Don't merge if we don't need to.  This is most critical for BIOS where we have to take the most aggressive setting
        // Also if we have a VALID MKP value, then this isn't the constructor, and we don't want to mess with it.
        private bool OKtoMerge(CDomainValue.enKnown enDomain)
        {
            // Returns true only for BIOS, OS or FVE when that domain's CMergeDone is not yet
            // AllDone. Any other domain value gets false, so no gated merge runs for it.
            bool bOK = false;
            if (!(m_BIOSDone.AllDone) && enDomain == CDomainValue.enKnown.BIOS)
            {
                bOK = true;
            }
            else if (!(m_OSDone.AllDone) && enDomain == CDomainValue.enKnown.OS)
            {
                bOK = true;
            }
            else if (!(m_FVEDone.AllDone) && enDomain == CDomainValue.enKnown.FVE)
            {
                bOK = true;
            }

            return (bOK);
        }

        private void MergeMultiFactorRule(ref XmlDocument xmlOut, XmlDocument xmlIn, bool bIsBiosDomain)
        {
            m_log.LogTraceInMessage(GetType().ToString(), "ProcessMultiFactorRule", "Started");

            // This trick is required to get a namespace definition tacked onto all the elements.
            CXmlBase b = new CXmlBase(xmlIn);
            xmlIn.LoadXml(b.Document.OuterXml);
            CXmlBase p = new CXmlBase(xmlOut);

            XmlNode xNodeIn = xmlIn.SelectSingleNode(b.pt(enNodes.MultiFactorRule.ToString()), b.NSMgr);
            XmlNode xNodeOut = xmlOut.SelectSingleNode("//" + p.pt(enNodes.MultiFactorRule.ToString()), p.NSMgr);
            if (xNodeIn != null && xNodeOut != null)
            {
                // Keep an existing AND/OR rule, except for BIOS which always takes the incoming rule.
                if ((!xNodeOut.FirstChild.Value.StartsWith(enMultiFactorRuleValue.AND.ToString(), true, null)
                  && !xNodeOut.FirstChild.Value.StartsWith(enMultiFactorRuleValue.OR.ToString(), true, null))
                  || bIsBiosDomain)
                {
                    xNodeOut.InnerText = xNodeIn.InnerText;
                }
            }

            m_log.LogTraceOutMessage(GetType().ToString(), "ProcessMultiFactorRule", "Completed");
        }

        // get user (admin or non) defined policies that apply to all users
        private void MergeTokenPolicy(ref XmlDocument xmlOut, XmlDocument xmlIn, CDomainValue.enKnown enDomain, enUserType sPolicyType)
        {
            // For one user type, copies the MultiFactorRule text of the matching
            // TokenPolicy/Policy from input to output. It also copies the Status of its Password,
            // JavaCard and Fingerprint tokens, each only where both sides have the node. The
            // matched PolicyType value is sPolicyType.ToString(): for example, Admin selects
            // Policy[PolicyType="Admin"].
            m_log.LogTraceInMessage(GetType().ToString(), "ProcessTokenPolicy", "Started");

            if (OKtoMerge(enDomain))
            {
                CXmlBase b = new CXmlBase(xmlIn);
                CXmlBase p = new CXmlBase(xmlOut);
                // This trick is required to get a namespace definition tacked onto all the elements.
                xmlIn.LoadXml(b.Document.OuterXml);

                // Without a TokenPolicy element nothing is copied, but the done flag below is
                // still set for this domain and user type.
                XmlNode policyTypeNode = xmlIn.SelectSingleNode("//" + b.pt(enNodes.TokenPolicy.ToString()), b.NSMgr);
                if (policyTypeNode != null)
                {
                    // first get the ad-hoc ubyte/token policies.  It has to go first because sometimes the Pol|PolType=""
                    // EAs are not present in the output, and that messes up the xmlIn.SelectSingleNode for the Token/Name comparison later
                    XmlNode hqToken = policyTypeNode;
                    // Searches the whole input document (because of the leading "//") for a Policy
                    // with this PolicyType. The token status loop below runs only if one is found.
                    XmlNode hqTokenQuickCheck =
                        hqToken.SelectSingleNode("//" + b.pt(enNodes.Policy.ToString() + "[" + b.pt(enNodes.PolicyType.ToString()) + "=\"" + sPolicyType.ToString() + "\"]"), b.NSMgr);

                    // ( //hddev:TokenPolicy/hddev:Policy/hddev:MultiFactorRule[../hddev:PolicyType="AdminTokenPolicy"] )
                    string sXpath = "//{0}{1}/{0}{2}/{0}{3}[../{0}{4}=\"{5}\"]";

                    // If the prefix with its colon is x:, the admin expression reads
                    // //x:TokenPolicy/x:Policy/x:MultiFactorRule[../x:PolicyType="Admin"].
                    sXpath = String.Format(sXpath
                                       , b.NameSpacePrefixWithColon
                                       , enNodes.TokenPolicy.ToString()
                                       , enNodes.Policy.ToString()
                                       , enNodes.MultiFactorRule.ToString()
                                       , enNodes.PolicyType.ToString()
                                       , sPolicyType.ToString());

                    XmlNode xNodeIn = xmlIn.SelectSingleNode(sXpath, b.NSMgr);
                    // The same expression, built with the input's prefix, is evaluated against the
                    // output using the output's namespace manager.
                    XmlNode xNodeOut = xmlOut.SelectSingleNode(sXpath, p.NSMgr);
                    if (xNodeIn != null && xNodeOut != null)
                    {
                        xNodeOut.InnerText = xNodeIn.InnerText;
                    }

                    if (hqTokenQuickCheck != null)
                    {
                        // Only these three token names are copied; any other tokens under the
                        // policy keep their output values.
                        string[] sTokenPolicyNames = { TokenNameValue.Password, TokenNameValue.JavaCard, TokenNameValue.Fingerprint };
                        XmlNode xNodeTokenStatusValueOut = null;
                        for (int i = 0; i < sTokenPolicyNames.Length; i++)
                        {
                            xNodeIn = SelectTokenStatusValueNode(sPolicyType.ToString(), sTokenPolicyNames[i], xmlIn);
                            xNodeTokenStatusValueOut = SelectTokenStatusValueNode(sPolicyType.ToString(), sTokenPolicyNames[i], xmlOut);
                            // Follow the Stoplight rule
                            if (xNodeIn != null && xNodeTokenStatusValueOut != null)
                            {
                                xNodeTokenStatusValueOut.InnerText = xNodeIn.InnerText;
                            }
                        }
                    }
                }

                // The step is marked done for this domain and user type whether or not any node
                // matched.
                if (enDomain == CDomainValue.enKnown.BIOS)
                {
                    if (sPolicyType == enUserType.Admin)
                    {
                        m_BIOSDone.m_bAdminTokenPolicyDone = true;
                    }
                    else
                    {
                        m_BIOSDone.m_bNonAdminTokenPolicyDone = true;
                    }
                }
                else if (enDomain == CDomainValue.enKnown.OS)
                {
                    if (sPolicyType == enUserType.Admin)
                    {
                        m_OSDone.m_bAdminTokenPolicyDone = true;
                    }
                    else
                    {
                        m_OSDone.m_bNonAdminTokenPolicyDone = true;
                    }
                }
                else if (enDomain == CDomainValue.enKnown.FVE)
                {
                    if (sPolicyType == enUserType.Admin)
                    {
                        m_FVEDone.m_bAdminTokenPolicyDone = true;
                    }
                    else
                    {
                        m_FVEDone.m_bNonAdminTokenPolicyDone = true;
                    }
                }
            }

            m_log.LogTraceOutMessage(GetType().ToString(), "ProcessTokenPolicy", "Completed");
        }


        // note: this only stuff is set by admin
        private void MergeDomainPolicy(ref XmlDocument xmlOut, XmlDocument xmlIn, CDomainValue.enKnown enDomain)
        {

            // Runs on every call, without OKtoMerge. For each input Domain that has a Name, it
            // finds or creates the output Domain with that Name. It then copies Type, Status,
            // SARMOverride, HPSpareKeyState and ActivationState, each with its own rule for
            // creating or overwriting output nodes. Output Domains that are absent from the input
            // are left untouched.
            m_log.LogTraceInMessage(GetType().ToString(), "ProcessDomainPolicy", "Enter:  Domain = " + enDomain.ToString());
            /* fill the output doc with each domain.  It will look like this
                <Domains>
                    <Domain>
                        <Name>BIOS</Name>
                        <Status>Enabled/Disabled</Status>
                        <SARMOverride>Enabled/Disabled/SystemDefault</SARMOverride>
                        <ActivationState>Activated/Deactivated</ActivationState>
                    </Domain>
                    <Domain>FCE...</Domain>
                    <Domain>OS...</Domain>
                </Domains>
            */
            // This trick is required to get a namespace definition tacked onto all the elements.
            CXmlBase b = new CXmlBase(xmlIn);
            xmlIn.LoadXml(b.Document.OuterXml);
            CXmlBase p = new CXmlBase(xmlOut);

            // Without a DomainPolicy element in the input, the output is unchanged.
            XmlNode xDomainPolicyNode = xmlIn.SelectSingleNode("//" + b.pt(enNodes.DomainPolicy.ToString()), b.NSMgr);
            if (xDomainPolicyNode != null)
            {
                XmlNodeList xListDomains = xDomainPolicyNode.SelectNodes("//" + b.pt(enNodes.Domain.ToString()), b.NSMgr);
                XmlNode xNodeDomainPolicyOut = xmlOut.SelectSingleNode("//" + p.pt(enNodes.DomainPolicy.ToString()), p.NSMgr);
                XmlNode xNodeDomainsOut = xNodeDomainPolicyOut.SelectSingleNode("//" + p.pt(enNodes.Domains.ToString()), p.NSMgr);
                if (xNodeDomainsOut != null)
                {
                    XmlNode xNodeNameIn, xNodeDomainOutNew, xNodeDomainOut, xNodeTempOut, xNodeTypeIn, xNodeTypeOut;
                    XmlNode xNodeStatusIn, xNodeStatusOut, xNodeSARMOverrideIn, xNodeSARMOverrideOut;
                    XmlNode xNodeHPSpareKeyStateIn, xNodeHPSpareKeyStateOut, xNodeActivationStateIn, xNodeActivationStateOut;
                    foreach (XmlNode xNodeDomainIn in xListDomains)
                    {
                        xNodeNameIn = xNodeDomainIn.SelectSingleNode(b.pt(enNodes.Name.ToString()), b.NSMgr);
                        if (xNodeNameIn != null)
                        {
                            m_log.LogInformationMessage(GetType().ToString(), "ProcessDomainPolicy", "Found " + xNodeNameIn.InnerText + " in input doc");
                            // Domains are matched by exact Name text, so "BIOS" and "bios" would
                            // become two separate entries.
                            xNodeDomainOut = xNodeDomainsOut.SelectSingleNode(p.pt(enNodes.Domain.ToString())
                                                                            + "[" + p.pt(enNodes.Name.ToString()) + "=\""
                                                                            + xNodeNameIn.InnerText + "\"]", p.NSMgr);
                            // A new Domain starts with an empty Name, Status Disabled and
                            // ActivationState Deactivated. The Name is filled just below, and
                            // Status is overwritten if the input has one. Example: input OS with
                            // Status Enabled and no ActivationState gives Name OS, Status Enabled,
                            // ActivationState Deactivated.
                            if (xNodeDomainOut == null)
                            {
                                xNodeDomainOut = xmlOut.CreateElement(enNodes.Domain.ToString(), xNodeDomainsOut.NamespaceURI);
                                xNodeDomainsOut.AppendChild(xNodeDomainOut);

                                xNodeDomainOutNew = xmlOut.CreateElement(enNodes.Name.ToString(), xNodeDomainsOut.NamespaceURI);
                                xNodeDomainOut.AppendChild(xNodeDomainOutNew);

                                xNodeDomainOutNew = xmlOut.CreateElement(enNodes.Status.ToString(), xNodeDomainsOut.NamespaceURI);
                                xNodeDomainOut.AppendChild(xNodeDomainOutNew);
                                xNodeDomainOutNew.InnerText = enStatusValue.Disabled.ToString();

                                xNodeDomainOutNew = xmlOut.CreateElement(enNodes.ActivationState.ToString(), xNodeDomainsOut.NamespaceURI);
                                xNodeDomainOut.AppendChild(xNodeDomainOutNew);
                                xNodeDomainOutNew.InnerText = enActivationStateValue.Deactivated.ToString();
                            }

                            xNodeTempOut = xNodeDomainOut.SelectSingleNode(p.pt(enNodes.Name.ToString()), p.NSMgr);
                            if (xNodeTempOut == null)
                            {
                                xNodeTempOut = xmlOut.CreateElement(enNodes.Name.ToString(), xNodeDomainsOut.NamespaceURI);
                                xNodeDomainOut.AppendChild(xNodeTempOut);
                                xNodeTempOut.InnerText = xNodeNameIn.InnerText;
                                m_log.LogInformationMessage(GetType().ToString(), "ProcessDomainPolicy", "Adding " + xNodeTempOut.InnerText + " to output doc");
                            }
                            else
                            {
                                xNodeTempOut.InnerText = xNodeNameIn.InnerText;
                            }

                            // Type and Status follow the input for every domain: they are created
                            // when missing and overwritten otherwise.
                            xNodeTypeIn = xNodeDomainIn.SelectSingleNode(b.pt(enNodes.Type.ToString()), b.NSMgr);
                            if (xNodeTypeIn != null)
                            {
                                xNodeTypeOut = xNodeDomainOut.SelectSingleNode(p.pt(enNodes.Type.ToString()), p.NSMgr);
                                if (xNodeTypeOut == null)
                                {
                                    xNodeTypeOut = xmlOut.CreateElement(enNodes.Type.ToString(), xNodeDomainsOut.NamespaceURI);
                                    xNodeDomainOut.AppendChild(xNodeTypeOut);
                                    xNodeTypeOut.InnerText = xNodeTypeIn.InnerText;
                                }
                                else
                                {
                                    xNodeTypeOut.InnerText = xNodeTypeIn.InnerText;
                                }
                            }

                            xNodeStatusIn = xNodeDomainIn.SelectSingleNode(b.pt(enNodes.Status.ToString()), b.NSMgr);
                            if (xNodeStatusIn != null)
                            {
                                xNodeStatusOut = xNodeDomainOut.SelectSingleNode(p.pt(enNodes.Status.ToString()), p.NSMgr);
                                if (xNodeStatusOut == null)
                                {
                                    xNodeStatusOut = xmlOut.CreateElement(enNodes.Status.ToString(), xNodeDomainsOut.NamespaceURI);
                                    xNodeDomainOut.AppendChild(xNodeStatusOut);
                                    xNodeStatusOut.InnerText = xNodeStatusIn.InnerText;
                                }
                                else
                                {
                                    xNodeStatusOut.InnerText = xNodeStatusIn.InnerText;
                                }
                            }

                            // SARMOverride is created from any domain's input when the output
                            // lacks it, but only BIOS input overwrites an existing value. Example:
                            // OS merged first sets it, a later FVE input leaves it alone, and a
                            // later BIOS input replaces it.
                            xNodeSARMOverrideIn = xNodeDomainIn.SelectSingleNode(b.pt(enNodes.SARMOverride.ToString()), b.NSMgr);
                            if (xNodeSARMOverrideIn != null)
                            {
                                xNodeSARMOverrideOut = xNodeDomainOut.SelectSingleNode(p.pt(enNodes.SARMOverride.ToString()), p.NSMgr);
                                if (xNodeSARMOverrideOut == null)
                                {
                                    xNodeSARMOverrideOut = xmlOut.CreateElement(enNodes.SARMOverride.ToString(), xNodeDomainsOut.NamespaceURI);
                                    xNodeDomainOut.AppendChild(xNodeSARMOverrideOut);
                                    xNodeSARMOverrideOut.InnerText = xNodeSARMOverrideIn.InnerText;
                                }
                                else if (enDomain == CDomainValue.enKnown.BIOS)
                                {// DISARM says that if this is defined for FVE or OS, they should be ignored.
                                    xNodeSARMOverrideOut.InnerText = xNodeSARMOverrideIn.InnerText;
                                }
                            }

                            // HPSpareKeyState follows the same rule as SARMOverride: created when
                            // missing, otherwise overwritten only by BIOS input.
                            xNodeHPSpareKeyStateIn = xNodeDomainIn.SelectSingleNode(b.pt(enNodes.HPSpareKeyState.ToString()), b.NSMgr);
                            if (xNodeHPSpareKeyStateIn != null)
                            {
                                xNodeHPSpareKeyStateOut = xNodeDomainOut.SelectSingleNode(b.pt(enNodes.HPSpareKeyState.ToString()), b.NSMgr);
                                if (xNodeHPSpareKeyStateOut == null)
                                {
                                    xNodeHPSpareKeyStateOut = xmlOut.CreateElement(enNodes.HPSpareKeyState.ToString(), xNodeDomainOut.NamespaceURI);
                                    xNodeDomainOut.AppendChild(xNodeHPSpareKeyStateOut);
                                    xNodeHPSpareKeyStateOut.InnerText = xNodeHPSpareKeyStateIn.InnerText;
                                }
                                else if (enDomain == CDomainValue.enKnown.BIOS)
                                {// DISARM says that if this is defined for FVE or OS, they should be ignored.
                                    xNodeHPSpareKeyStateOut.InnerText = xNodeHPSpareKeyStateIn.InnerText;
                                }
                            }

                            // ActivationState is only overwritten here, never created. It is
                            // present only if the skeleton or the new-domain defaults above
                            // supplied it.
                            xNodeActivationStateIn = xNodeDomainIn.SelectSingleNode(b.pt(enNodes.ActivationState.ToString()), b.NSMgr);
                            if (xNodeActivationStateIn != null)
                            {
                                xNodeActivationStateOut = xNodeDomainOut.SelectSingleNode(p.pt(enNodes.ActivationState.ToString()), p.NSMgr);
                                if (xNodeActivationStateOut != null)
                                {
                                    xNodeActivationStateOut.InnerText = xNodeActivationStateIn.InnerText;
                                }
                            }

                        }
                    }
                }
            }

            m_log.LogTraceOutMessage(GetType().ToString(), "ProcessDomainPolicy", "Completed");
        }


        // note: this is user defined, and can be filled in by either a UbyteProvision or as an AuthAdmin DISARM call
        private void MergeUsers(ref XmlDocument xmlOut, XmlDocument xmlIn, CDomainValue.enKnown enDomain, bool bRemove)
        {
            m_log.LogTraceInMessage(GetType().ToString(), "ProcessUsers", "Started");
            bool bDefinitelyMerge = false;
            if (enDomain == CDomainValue.enKnown.BIOS)
            {
                bDefinitelyMerge = true; //always overwrite the BIOS with the latest provision
            }

            // This trick is required to get a namespace definition tacked onto all the elements.
            CXmlBase b = new CXmlBase(xmlIn);
            xmlIn.LoadXml(b.Document.OuterXml);
            CXmlBase p = new CXmlBase(xmlOut);

            XmlNode xUserPolicyIn = xmlIn.SelectSingleNode("//" + b.pt(enNodes.UserPolicy.ToString()), b.NSMgr);
            XmlNode xUserPolicyOut = xmlOut.SelectSingleNode("//" + p.pt(enNodes.UserPolicy.ToString()), p.NSMgr);
            if (xUserPolicyIn != null && xUserPolicyOut != null)
            {
                XmlNodeList xSIDs = xmlIn.SelectNodes("//" + b.pt(enUserNode.SID.ToString()), b.NSMgr);
                XmlNode xSIDParentIn, xUserNodeIn, xUserOut, xUserNode, xUserTokens, xTempNode, xTempNode3, xTokenOut;
                XmlNodeList xTokenIns;
                foreach (XmlNode xSID in xSIDs)
                {
                    xSIDParentIn = xSID.ParentNode;
                    xUserNodeIn = xSIDParentIn.ParentNode;
                    xUserOut = null;
                    xUserNode = xUserPolicyOut.SelectSingleNode("//" + p.pt(enUserNode.UserID.ToString()
                                                                             + "[" + p.pt(enUserNode.SID.ToString())
                                                                             + "=\"" + xSID.InnerText
                                                                             + "\"]"), p.NSMgr);

                    if (xUserNode == null)
                    {
                        xUserOut = xmlOut.CreateElement(enNodes.User.ToString(), xUserPolicyOut.NamespaceURI);
                        xUserPolicyOut.AppendChild(xUserOut);

                        xTempNode = xmlOut.ImportNode(xSIDParentIn, true);
                        xUserOut.AppendChild(xTempNode);
                    }
                    else
                    {
                        xUserOut = xUserNode.ParentNode;
                    }

                    xUserTokens = xUserNodeIn.SelectSingleNode(b.pt(enNodes.Tokens.ToString()), b.NSMgr);
                    if (xUserTokens != null)
                    {
                        xTempNode3 = xUserOut.SelectSingleNode(p.pt(enNodes.Tokens.ToString()), p.NSMgr);
                        if (xTempNode3 == null)
                        {
                            xTempNode3 = xmlOut.CreateElement(enNodes.Tokens.ToString(), xUserOut.NamespaceURI);
                            xUserOut.AppendChild(xTempNode3);
                        }

                        xTokenIns = xUserNodeIn.SelectNodes("//" + b.pt(enNodes.Token.ToString()), b.NSMgr);
                        foreach (XmlNode xTokenIn2 in xTokenIns)
                        {
                            xTempNode = xTokenIn2.SelectSingleNode(b.pt(enNodes.Name.ToString()), b.NSMgr);
                            if (xTempNode != null)
                            {
                                xTokenOut = xmlOut.ImportNode(xTokenIn2, true);
                                xTempNode = xTempNode3.SelectSingleNode(p.pt(enNodes.Token.ToString()
                                                            + "[" + p.pt(enNodes.Name.ToString()) + "=\""
                                                            + xTempNode.InnerText + "\"]"), p.NSMgr);
                                if (xTempNode == null)
                                {
                                    xTempNode = xTempNode3.AppendChild(xTokenOut);
                                }
                                else if (bDefinitelyMerge)
                                {
                                    XmlNode xOldTokenDomains = xTempNode.SelectSingleNode(b.pt(enNodes.Domains.ToString()), b.NSMgr);
                                    xTempNode3.ReplaceChild(xTokenOut, xTempNode);
                                    if (xOldTokenDomains != null)
                                    {
                                        xTokenOut.AppendChild(xOldTokenDomains);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            m_log.LogTraceOutMessage(GetType().ToString(), "ProcessUsers", "Completed");
        }

        // note: this is user defined, and can be filled in by either a UbyteProvision or as an AuthAdmin DISARM call
        private void MergeUsers(ref XmlDocument xmlOut, XmlDocument xmlIn, CDomainValue.enKnown enDomain)
        {
         
            // Copies users and their tokens from one domain's input into the output's UserPolicy,
            // matching users by SID and tokens by Name. Each output token also records which
            // domain it came from and that domain's token State. This runs on every call without
            // OKtoMerge, so merging the same domain twice appends a second domain entry to each of
            // its tokens.
            m_log.LogTraceInMessage(GetType().ToString(), "ProcessUsers", "Started");
            // BIOS input replaces an existing output token. For other domains an existing token is
            // kept and only gains a domain entry.
            bool bDefinitelyMerge = false;
            if (enDomain == CDomainValue.enKnown.BIOS)
            {
                bDefinitelyMerge = true; //always overwrite the BIOS with the latest provision
            }

            // This trick is required to get a namespace definition tacked onto all the elements.
            CXmlBase b = new CXmlBase(xmlIn);
            xmlIn.LoadXml(b.Document.OuterXml);
            CXmlBase p = new CXmlBase(xmlOut);

                // The first Domain Name under the input's DomainPolicy labels every token entry
                // added below, so the input is expected to carry one.
                string xpath = "//" 
                + b.pt(enNodes.DomainPolicy.ToString()) + "/" 
                + b.pt(enNodes.Domains.ToString()) + "/" 
                + b.pt(enNodes.Domain.ToString()) + "/" 
                + b.pt(enNodes.Name.ToString());
                                           
            XmlNode xDomainNodeIn = xmlIn.SelectSingleNode(xpath, b.NSMgr);
            string xDomainNameValue=xDomainNodeIn.InnerText;


            XmlNode xUserPolicyIn = xmlIn.SelectSingleNode("//" + b.pt(enNodes.UserPolicy.ToString()), b.NSMgr);
            XmlNode xUserPolicyOut = xmlOut.SelectSingleNode("//" + p.pt(enNodes.UserPolicy.ToString()), p.NSMgr);

            // When the output has no UserPolicy, one is created under SystemPolicy, and
            // SystemPolicy is then re-inserted after the root element's last child.
            if (xUserPolicyOut == null)
            {
                XmlNode xSysPolicyOut = xmlOut.SelectSingleNode("//" + p.pt(enNodes.SystemPolicy.ToString()), p.NSMgr);
                xUserPolicyOut = xmlOut.CreateElement(enNodes.UserPolicy.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
                xSysPolicyOut.AppendChild(xUserPolicyOut);
                xmlOut.DocumentElement.InsertAfter(xSysPolicyOut, xmlOut.DocumentElement.LastChild);
            }


            if (xUserPolicyIn != null && xUserPolicyOut != null)
            {
                // The lookup below treats each SID's parent as the user's UserID element and its
                // grandparent as the user node, so the input is expected to be shaped
                // User/UserID/SID.
                XmlNodeList xSIDs = xmlIn.SelectNodes("//" + b.pt(enUserNode.SID.ToString()), b.NSMgr);
                XmlNode xSIDParentIn, xUserNodeIn, xUserOut, xUserNode, xUserTokens, xTempNode, xTempNode3, xTokenOut;
                XmlNodeList xTokenIns;

                foreach (XmlNode xSID in xSIDs)
                {
                    xSIDParentIn = xSID.ParentNode;
                    xUserNodeIn = xSIDParentIn.ParentNode;
                    xUserOut = null;
                    // The leading "//" searches the whole output document. A SID that is already
                    // present reuses that user's element instead of adding another User.
                    xUserNode = xUserPolicyOut.SelectSingleNode("//" + p.pt(enUserNode.UserID.ToString()
                                                                             + "[" + p.pt(enUserNode.SID.ToString())
                                                                             + "=\"" + xSID.InnerText
                                                                             + "\"]"), p.NSMgr);

                    // A new User holds a deep copy of the input's UserID element, imported so that
                    // it belongs to the output document.
                    if (xUserNode == null)
                    {
                        xUserOut = xmlOut.CreateElement(enNodes.User.ToString(), xUserPolicyOut.NamespaceURI);
                        xUserPolicyOut.AppendChild(xUserOut);

                        xTempNode = xmlOut.ImportNode(xSIDParentIn, true);
                        xUserOut.AppendChild(xTempNode);
                    }
                    else
                    {
                        xUserOut = xUserNode.ParentNode;
                    }


                    xUserTokens = xUserNodeIn.SelectSingleNode(b.pt(enNodes.Tokens.ToString()), b.NSMgr);

                    if (xUserTokens != null)
                    {
                        xpath = b.pt(enNodes.Token.ToString()) + "/" + b.pt(enNodes.Name.ToString());
                        XmlNode xTemp = xUserTokens.SelectSingleNode(xpath, b.NSMgr);


                        // The output user gets a Tokens element if it has none, so every merged
                        // token has a parent to go into.
                        xTempNode3 = xUserOut.SelectSingleNode(p.pt(enNodes.Tokens.ToString()), p.NSMgr);
                        if (xTempNode3 == null)
                        {
                            xTempNode3 = xmlOut.CreateElement(enNodes.Tokens.ToString(), xUserOut.NamespaceURI);
                            xUserOut.AppendChild(xTempNode3);
                        }

                        // Only Token elements directly under the user's Tokens are merged, and
                        // only those that have a Name.
                        xTokenIns = xUserNodeIn.SelectNodes(b.pt(enNodes.Tokens.ToString()) + "/" + b.pt(enNodes.Token.ToString()), b.NSMgr);
                        foreach (XmlNode xTokenIn2 in xTokenIns)
                        {
                            xTempNode = xTokenIn2.SelectSingleNode(b.pt(enNodes.State.ToString()), b.NSMgr);
                            XmlNode xTempNodeName = xTokenIn2.SelectSingleNode(b.pt(enNodes.Name.ToString()), b.NSMgr);
                            if (xTempNodeName != null)
                            {
                                // The imported copy has its State removed, because state is kept
                                // per domain under Domains instead. The code expects each named
                                // token to carry a State.
                                xTokenOut = xmlOut.ImportNode(xTokenIn2, true);
                                XmlNode xTempNode2State=xTokenOut.SelectSingleNode(b.pt(enNodes.State.ToString()), b.NSMgr);
                                xTokenOut.RemoveChild(xTempNode2State);
                                xTempNode = xTempNode3.SelectSingleNode(p.pt(enNodes.Token.ToString()
                                                            + "[" + p.pt(enNodes.Name.ToString()) + "=\""
                                                            + xTempNodeName.InnerText + "\"]"), p.NSMgr);
                                // A token name not yet in the output is appended as is. An
                                // existing one is kept unless this is BIOS input.
                                if (xTempNode == null)
                                {
                                    xTempNode = xTempNode3.AppendChild(xTokenOut);
                                }
                                else if (bDefinitelyMerge)
                                {
                                    // An existing BIOS token is replaced by the incoming copy,
                                    // keeping any Domains entries already recorded.
                                    XmlNode xOldTokenDomains = xTempNode.SelectSingleNode(b.pt(enNodes.Domains.ToString()), b.NSMgr);
                                    // ReplaceChild puts the new copy in the old token's place
                                    // among its siblings. The old Domains element is then moved
                                    // from the detached token onto the new one.
                                    xTempNode3.ReplaceChild(xTokenOut, xTempNode);
                                    xTempNode = xTokenOut;
                                    if (xOldTokenDomains != null)
                                    {
                                        xTempNode.AppendChild(xOldTokenDomains);
                                    }
                                }
                                //Append the tokens domain info to the new merged file.
                                XmlNode xTempNodeTokenDomain = xTempNode.SelectSingleNode(b.pt(enNodes.Domains.ToString()), b.NSMgr);
                                // Whichever token ends up in the output (new, replaced or kept)
                                // gets a Domains element if it needs one, plus one new Domain
                                // entry. Example: Password merged from OS with State S1, then from
                                // BIOS with State S2, ends with Domains holding an OS/S1 entry and
                                // a BIOS/S2 entry.
                                if (xTempNodeTokenDomain== null)
                                {
                                    xTempNodeTokenDomain = xmlOut.CreateElement(enNodes.Domains.ToString(), xUserOut.NamespaceURI);
                                    xTempNode = xTempNode.AppendChild(xTempNodeTokenDomain);
                                }
                                XmlNode xTempTokenDomain = xTempNodeTokenDomain.SelectSingleNode(b.pt(enNodes.Domain.ToString()), b.NSMgr);
                                xTempTokenDomain = xmlOut.CreateElement(enNodes.Domain.ToString(), xUserOut.NamespaceURI);
                                xTempNodeTokenDomain.AppendChild(xTempTokenDomain);

                                // ImportNode clones into xmlOut, so the input's Name element and
                                // the detached State are copied, not moved.
                                xTempTokenDomain.AppendChild(xmlOut.ImportNode(xDomainNodeIn,true));
                                xTempTokenDomain.AppendChild(xmlOut.ImportNode(xTempNode2State, true));
                            }
                        }
                    }
                }
            }

            m_log.LogTraceOutMessage(GetType().ToString(), "ProcessUsers", "Completed");
        }

        private int hpqFillAllDTCs(ref XmlDocument xDocIn, ref XmlDocument xPTPluginInterfacces)
        {
            m_log.LogTraceInMessage(GetType().ToString(), "hpqFillAllDTCs", "Started");

            CXmlBase b = new CXmlBase(xDocIn);
            string sXpath = "//" + b.pt(enNodes.SystemPolicy.ToString()) + "/" + b.pt(enNodes.DomainPolicy.ToString()) + "/" + b.pt(enNodes.Domains.ToString()) + "/" + b.pt(enNodes.Domain.ToString());
            XmlNodeList lDomains = xDocIn.SelectNodes(sXpath, b.NSMgr);
            string sTokenName = "";
            string sDomainName = "";
            foreach (XmlNode xDomain in lDomains)
            {
                XmlNode xNameNode = xDomain.SelectSingleNode(b.pt(enNodes.Name.ToString()), b.NSMgr);
                sDomainName = xNameNode.InnerText;
                sXpath = b.pt(enNodes.Tokens.ToString()) + "/" + b.pt(enNodes.Token.ToString());
                XmlNodeList lTokens = xDomain.SelectNodes(sXpath);
                foreach (XmlNode xToken in lTokens)
                {
                    XmlNode xTokenName = xToken.SelectSingleNode(b.pt(enNodes.Name.ToString()), b.NSMgr);
                    sTokenName = xTokenName.InnerText;
                    string sClsidOfDTC = "";
                    // put something in clsidofdtc
                    hpqGetDTC(xPTPluginInterfacces, sDomainName, sTokenName, ref sClsidOfDTC);
                    XmlNode xCLSIDOfDTCNode = xDocIn.CreateElement("CLSIDOfDTC", xDocIn.NamespaceURI);
                    xCLSIDOfDTCNode.InnerText = sClsidOfDTC;
                    xToken.AppendChild(xCLSIDOfDTCNode);
                }
            }

            m_log.LogTraceOutMessage(GetType().ToString(), "FillAllDTCs", "Completed");
            return (0);
        }

        private int hpqGetDTC(XmlDocument xPTPluginInterfaces, string sDomain, string sToken, ref string sClsIdOfDTC)
        {
            m_log.LogTraceInMessage(GetType().ToString(), "hpqGetDTC", "Started, Domain " + sDomain + " Token " + sToken);

            CXmlBase b = new CXmlBase(xPTPluginInterfaces);
            string sXpath = "//" + b.pt(enNodes.Supported_Interfaces.ToString()) + "/" + b.pt("IPTDomainTokenConfigurator_Interfaces"); // Was using the const but the compiler wouldn't link
            XmlNodeList lTokenConfigurators = xPTPluginInterfaces.SelectNodes(sXpath, b.NSMgr);
            string sDomainRead = "";
            string sTokenRead = "";
            foreach (XmlNode xTokenConfigurator in lTokenConfigurators)
            {
                XmlNode xDomainReadNode = xTokenConfigurator.SelectSingleNode("//" + b.pt(enNodes.Interface.ToString()) + "/" + b.pt(enNodes.Domain.ToString()));
                sDomainRead = xDomainReadNode.InnerText;
                if (sDomain == sDomainRead)
                {

                    XmlNode xTokenNodes = xTokenConfigurator.SelectSingleNode("//" + b.pt(enNodes.Tokens.ToString()));
                    foreach (XmlNode xTokenRead in xTokenNodes)
                    {
                        XmlNode xTokenReadNode = xTokenRead.SelectSingleNode("//" + b.pt(enNodes.Token.ToString()));
                        sTokenRead = xTokenReadNode.InnerText;
                        if (sToken == sTokenRead)
                        {
                            XmlNode xClsidOfDTCNode = xTokenConfigurator.SelectSingleNode("//" + b.pt(enNodes.Supported_Interfaces.ToString())
                                                                                            + "/" + b.pt("IPTDomainTokenConfigurator_Interfaces")
                                                                                            + "/" + b.pt(enNodes.Interface.ToString())
                                                                                            + "/" + b.pt(enNodes.CLSID.ToString()));
                            sClsIdOfDTC = xClsidOfDTCNode.InnerText;
                        }
                    }
                }
            }
            m_log.LogTraceOutMessage(GetType().ToString(), "hpqGetDTC", "Completed");

            return (0);
        }

        private void FindPrebootDomains(ref XmlDocument xDocOut, ref int iResult, ref string sError)
        {


            // Lists the preboot domains found across the interface groups in m_asPTInterfaceNames.
            // It copies the plugin document and, for BIOS, FVE and OS, counts the Interface
            // entries whose Domain text starts with that name, ignoring case. A Domain element is
            // added for each name whose count equals the number of groups. Example: with three
            // groups, BIOS in one Interface of each group gives 3 and is listed; BIOS in one
            // Interface of only two groups gives 2 and is not.
            xDocOut.LoadXml(xDocPluginInterfaces.OuterXml);
            if (xDocOut != null)
            {
                // Parsing into a separate document lets xDocOut be cleared and reloaded from the
                // resource while this copy is still being read.
                XmlDocument xInDoc = new XmlDocument();
                xInDoc.LoadXml(xDocOut.OuterXml);

                CXmlBase b = new CXmlBase(xInDoc);
                xDocOut.RemoveAll();
                //FindPrebootDomain already has the PTInterface names

                int iNumInterfaceTypes = m_asPTInterfaceNames.Length;
                XmlNode xRoot = xInDoc.DocumentElement;
                // One counter per known preboot domain, summed over all interface groups.
                int iNumBiosDomain = 0, iNumFveDomain = 0, iNumOSDomain = 0;
                for (int iInterfaceType = 0; iInterfaceType < iNumInterfaceTypes; iInterfaceType++)
                {

                    string sInterfaceType = m_asPTInterfaceNames[iInterfaceType] + "_Interfaces";
                    // The path is relative to the root element, so Supported_Interfaces must be a
                    // direct child of the root. For the second group it reads
                    // Supported_Interfaces/IPTDomainActivator_Interfaces/Interface, with the
                    // prefix added to each step.
                    string sXPath = b.pt(enNodes.Supported_Interfaces.ToString()) + "/" + b.pt(sInterfaceType) + "/" + b.pt(enNodes.Interface.ToString());
                    XmlNodeList xAllInterfaces = xRoot.SelectNodes(sXPath, b.NSMgr);
                    for (int iInterfaceNode = 0; iInterfaceNode < xAllInterfaces.Count; iInterfaceNode++)
                    {
                        if (xAllInterfaces != null)
                        {
                            string sInterfaceDomain = null;
                            XmlNode xNode = xAllInterfaces[iInterfaceNode].SelectSingleNode(b.pt(enNodes.Domain.ToString()), b.NSMgr);
                            if (xNode != null)
                            {
                                sInterfaceDomain = xNode.InnerText;
                            }
                            if (sInterfaceDomain != null && sInterfaceDomain.Length > 0)
                            {
                                // Names are checked in the order BIOS, FVE, OS, and each Interface
                                // adds to at most one count. Because only the start of the text is
                                // compared, Domain text such as "BIOSx" also counts as BIOS.
                                if (sInterfaceDomain.StartsWith(CDomainValue.enKnown.BIOS.ToString(), true, null))
                                {
                                    iNumBiosDomain++;
                                }
                                else if (sInterfaceDomain.StartsWith(CDomainValue.enKnown.FVE.ToString(), true, null))
                                {
                                    iNumFveDomain++;
                                }
                                else if (sInterfaceDomain.StartsWith(CDomainValue.enKnown.OS.ToString(), true, null))
                                {
                                    iNumOSDomain++;
                                }
                            }
                        }
                    }
                }

                // Load the the base skeleton 
                xDocOut.LoadXml(AlleLio.ZenviRen.Properties.Resources.PrebootDomainOutput);

                // The new Domain elements go under the Domains child of the template's root, in
                // the order BIOS, FVE, OS.
                CXmlBase q = new CXmlBase(xDocOut);
                {
                    // put in the domains that have local versions according to the plugin XML, but not according to policyout;
                    if (iNumBiosDomain == iNumInterfaceTypes || iNumFveDomain == iNumInterfaceTypes || iNumOSDomain == iNumInterfaceTypes)
                    {
                        // there is at least one enum to add
                        XmlNode xDomainsNode = xDocOut.DocumentElement;
                        XmlNode xDomainOut = xDomainsNode.SelectSingleNode(q.pt(enNodes.Domains.ToString()), q.NSMgr);
                        if (iNumBiosDomain == iNumInterfaceTypes)
                        {
                            XmlNode xNewDomainNode = xDocOut.CreateElement(enNodes.Domain.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
                            xDomainOut.AppendChild(xNewDomainNode);
                            xNewDomainNode.InnerText = CDomainValue.enKnown.BIOS.ToString();
                        }
                        if (iNumFveDomain == iNumInterfaceTypes)
                        {
                            XmlNode xNewDomainNode = xDocOut.CreateElement(enNodes.Domain.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
                            xDomainOut.AppendChild(xNewDomainNode);
                            xNewDomainNode.InnerText = CDomainValue.enKnown.FVE.ToString();
                        }
                        if (iNumOSDomain == iNumInterfaceTypes)
                        {
                            XmlNode xNewDomainNode = xDocOut.CreateElement(enNodes.Domain.ToString(), "schemas-hp-com.ProtectTools.PluginTemplate");
                            xDomainOut.AppendChild(xNewDomainNode);
                            xNewDomainNode.InnerText = CDomainValue.enKnown.OS.ToString();
                        }
                        // Success requires at least one domain to be listed. Otherwise iResult is
                        // a general error and the template is returned without any domains.
                        iResult = (int)PolicyDataResult.ResultSuccessful;
                    }
                    else
                    {
                        iResult = (int)PolicyDataResult.ResultGeneralError;
                        sError = "No preboot domains found in all policies";
                    }
                }
            }
            else
            {
                sError = "No preboot domains found in all policies";
                iResult = (int)PolicyDataResult.ResultGeneralError;
            }
         
            m_log.LogTraceOutMessage(GetType().ToString(), "FindPrebootDomains", "Completed");
        }

        /// <summary>
        /// Returns the Status of the Token named sTokenName inside the Policy whose PolicyType
        /// equals sPolicyType, or null when no such token exists. That Policy is expected to exist
        /// in cXmlDoc. Example: ("Admin", "Password") gives
        /// Policy[PolicyType="Admin"]/Tokens/Token[Name="Password"]/Status.
        /// </summary>
        private XmlNode SelectTokenStatusValueNode(string sPolicyType, string sTokenName, XmlDocument cXmlDoc)
        {
            CXmlBase p = new CXmlBase(cXmlDoc);
            XmlNode x = null;
            XmlNode xTokenPolicyType = SelectTokenPolicyType(sPolicyType, cXmlDoc);
            XmlNode xTempNode4 = xTokenPolicyType;
            XmlNode xTempNode5;
            string sCompositeString;
            xTempNode5 = xTempNode4;
            sCompositeString = p.pt(enNodes.Tokens.ToString()) + "/" + p.pt(enNodes.Token.ToString())
                                + "[" + p.pt(enNodes.Name.ToString()) + "=\"" + sTokenName + "\"]";
            xTempNode5 = xTempNode5.SelectSingleNode(sCompositeString, p.NSMgr); // Bit of a runaround here because XPath queries have to be absolute.  I shouldn'have to compare to the parents name every time.
            if (xTempNode5 != null)
            {
                x = xTempNode5.SelectSingleNode(p.pt(enNodes.Status.ToString()), p.NSMgr);
            }

            return (x);
        }

        /// <summary>
        /// Returns the first Policy anywhere in the document whose PolicyType text equals
        /// sPolicyType exactly, or null if there is none.
        /// </summary>
        private XmlNode SelectTokenPolicyType(string sPolicyType, XmlDocument cXmlDoc)
        {
            CXmlBase p = new CXmlBase(cXmlDoc);
            XmlNode xTempNode4 = cXmlDoc.SelectSingleNode("//" + p.pt(enNodes.Policy.ToString())
                                                    + "[" + p.pt(enNodes.PolicyType.ToString()) + "=\""
                                                    + sPolicyType + "\"]", p.NSMgr);

            return (xTempNode4);
        }



        // Had to make a generic type for the HPDM Get/Set because of the following problem I wouldn't be able 
        // to overload passing in a Bool or an int
        public Boolean GetB(enHPM_GET_CMD cmd, ref XmlDocument xOut)
        {
            // Convenience overload: passes an empty input document and local result holders, so
            // the caller sees only the boolean.
            XmlDocument xIn = new XmlDocument();
            int iReturn = Int32.MinValue;
            string sError = string.Empty;
            return GetB(cmd, xIn, ref xOut, ref iReturn, ref sError);
        }

        /// <summary>
        /// Same as above but with a caller-supplied input. iResult starts at Int32.MinValue and
        /// sError empty, and both are discarded afterwards.
        /// </summary>
        public Boolean GetB(enHPM_GET_CMD cmd, XmlDocument xIn, ref XmlDocument xOut)
        {
            int iReturn = Int32.MinValue;
            string sError = string.Empty;
            return GetB(cmd, xIn, ref xOut, ref iReturn, ref sError);
        }

        /// <summary>
        /// Supplies an empty input document but hands iResult and sError back to the caller.
        /// </summary>
        public Boolean GetB(enHPM_GET_CMD cmd, ref XmlDocument xOut, ref int iResult, ref string sError)
        {
            XmlDocument xIn = new XmlDocument();
            return GetB(cmd, xIn, ref xOut, ref iResult, ref sError);
        }

        /// <summary>
        /// Calls Get and returns true only when Get returns enAllOK and iResult is ResultSuccessful
        /// or ResultDataUnchanged. The first two checks only log; the final if/else alone decides
        /// the result. Example: an unsupported command sets iResult to ResultArugmentError, which
        /// is logged with sError and gives false.
        /// </summary>
        public Boolean GetB(enHPM_GET_CMD cmd, XmlDocument xIn, ref XmlDocument xOut, ref int iResult, ref string sError)
        {
            Boolean bContinue = false;
            int iReturn = Get(cmd, xIn, ref xOut, ref iResult, ref sError);
            if (iReturn != (int)PTPolicyManager.enHPQPTIFERetf.enAllOK)
            {
                // Communication error
                this.LogErrorMessage(GetType().ToString(), "Get()", "Communication error attempting to Get() in PTChangeFilterService. Command == " + cmd.ToString() +
                    ". iReturn == " + iReturn.ToString("X"));
                bContinue = false;
            }

            if (iResult != (int)PolicyDataResult.ResultSuccessful && iResult != (int)PolicyDataResult.ResultDataUnchanged)
            {
                // Service level Get() error
                this.LogErrorMessage(GetType().ToString(), "Get()", "Non-communication error attempting to Get(). Command == " +
                    cmd.ToString() + ".  iResult == " + iResult.ToString("X") + ". sError == " + sError);
                bContinue = false;
            }

            if (iResult == (int)PolicyDataResult.ResultSuccessful && iReturn == (int)PTPolicyManager.enHPQPTIFERetf.enAllOK)
            {
                bContinue = true;
            }
            else if (iResult == (int)PolicyDataResult.ResultDataUnchanged && iReturn == (int)PTPolicyManager.enHPQPTIFERetf.enAllOK)
            {
                bContinue = true;
                // done.  DataUnchanged is okay for a Get.
            }
            else
            {
                // exception logging was taken care of inside PSI
                bContinue = false;
            }

            return bContinue;
        }

        public Boolean SetB(enHPM_SET_CMD cmd, XmlDocument xIn)
        {
            // Set does not write iResult, so here it is still Int32.MinValue when the full SetB
            // overload decides the result.
            XmlDocument xOut = new XmlDocument();
            int iReturn = Int32.MinValue;
            string sError = string.Empty;
            return SetB(cmd, xIn, ref xOut, ref iReturn, ref sError);
        }

        public Boolean SetB(enHPM_SET_CMD cmd, XmlDocument xIn, ref XmlDocument xOut)
        {
            int iReturn = Int32.MinValue;
            string sError = string.Empty;
            return SetB(cmd, xIn, ref xOut, ref iReturn, ref sError);
        }

        /// <summary>
        /// Passes the caller's iResult and sError through. Set does not write them, so the caller's
        /// starting iResult decides the outcome.
        /// </summary>
        public Boolean SetB(enHPM_SET_CMD cmd, XmlDocument xIn, ref int iResult, ref string sError)
        {
            XmlDocument xOut = new XmlDocument();
            return SetB(cmd, xIn, ref xOut, ref iResult, ref sError);
        }

        /// <summary>
        /// Applies the same decision rules as the full GetB overload to Set's return value and to
        /// the iResult that Set leaves unchanged.
        /// </summary>
        public Boolean SetB(enHPM_SET_CMD cmd, XmlDocument xIn, ref XmlDocument xOut, ref int iResult, ref string sError)
        {
            Boolean bContinue = false;
            int iReturn = Set(cmd, xIn, ref xOut, ref iResult, ref sError);
            if (iReturn != (int)PTPolicyManager.enHPQPTIFERetf.enAllOK)
            {
                // Communication error
                m_log.LogErrorMessage(GetType().ToString(), "Set()", "Communication error attempting to Set() in PTChangeFilterService. Command == " + 
                    cmd.ToString() + ". iReturn == " + iReturn.ToString("X"));
                bContinue = false;
            }

            if (iResult != (int)PolicyDataResult.ResultSuccessful && iResult != (int)PolicyDataResult.ResultDataUnchanged)
            {
                // Service level Get() error
                m_log.LogErrorMessage(GetType().ToString(), "Set()", "Non-communication error attempting to Set(). Command == " +
                    cmd.ToString() + ".  iResult == " + iResult.ToString("X") + ". sError == " + sError);
                bContinue = false;
            }

            if (iResult == (int)PolicyDataResult.ResultSuccessful && iReturn == (int)PTPolicyManager.enHPQPTIFERetf.enAllOK)
            {
                bContinue = true;
            }
            else if (iResult == (int)PolicyDataResult.ResultDataUnchanged && iReturn == (int)PTPolicyManager.enHPQPTIFERetf.enAllOK)
            {
                bContinue = true;
                // done.  DataUnchanged is okay for a Set... or for a Get.
            }
            else
            {
                // exception logging was taen care of inside PSI
                bContinue = false;
            }
            return bContinue;
        }

        /// <summary>
        /// Holds the inverse of the constructor's bGetActiveDomains. Only the second constructor
        /// assigns it, so it stays false when the other constructors are used.
        /// </summary>
        private bool m_bGetSuppressedDomainInformation;

        /// <summary>
        /// The result is true only when every interface in the array lists the domain, and an empty
        /// array gives false. The domain test is a prefix match: for example, "OS" matches any
        /// Domain text starting with it.
        /// </summary>
        public bool IsDomainInterfacesSupported(string sDomainName, enProtectToolsInterfaces[] ePTInterfaces)
        {
            // bIsSupported is reset for each interface, and the loop stops at the first interface
            // that lacks the domain. The value left after the loop is therefore the verdict for
            // all of them.
            bool bIsSupported = false;

            System.Xml.XmlDocument xDocOut = new System.Xml.XmlDocument();

            CXmlBase p = new CXmlBase(xDocPluginInterfaces);

            foreach (enProtectToolsInterfaces enPTInterface in ePTInterfaces)
            {
                bIsSupported = false;
                // For each interface the path is
                // //PTPlugin_GetEx_MasterOutput/Supported_Interfaces/<name>/Interface/Domain with
                // the prefix added. Here <name> is exactly the enum value's ToString(), with no
                // "_Interfaces" suffix added.
                string sXpath = "//{0}/{1}/{2}/{3}/{4}";

                sXpath = String.Format(sXpath
                                       , p.pt(enNodes.PTPlugin_GetEx_MasterOutput.ToString()) 
                                       , p.pt(enNodes.Supported_Interfaces.ToString()) 
                                       , p.pt(enPTInterface.ToString())
                                       , p.pt(enNodes.Interface.ToString())
                                       , p.pt(enNodes.Domain.ToString())
                                 );

                XmlNodeList cXmlDomainNodeList = p.Document.SelectNodes(sXpath, p.NSMgr);

                if (cXmlDomainNodeList != null)
                {
                    foreach (XmlNode cXmlDomainNode in cXmlDomainNodeList)
                    {
                        // The match is a case-sensitive prefix test.
                        if (cXmlDomainNode.InnerText.StartsWith(sDomainName))
                        {
                            bIsSupported = true;
                            break;
                        }
                    }
                }

                // Example: for [A, B] with the domain listed under A only, A sets true, B leaves
                // false, and the method returns false.
                if (!bIsSupported)
                {
                    break;
                }
            }

            return bIsSupported;
        }
    }
}
