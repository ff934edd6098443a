/*
 * Turns an XML report of users, domains, tokens and policies, held in the CXmlBase document this
 * class wraps, into set-user request documents and plain collections. Every constructor lets the
 * base class load the document, then registers two embedded schemas, then reads the global policy
 * once to decide whether built requests are also written to disk. DaSetUserFromHpmOutput and
 * DtcSetUserFromHpmOutput start from a request skeleton and copy in the version, window handle and
 * domain data. They then clear the skeleton's user list and refill it with report users: either
 * all of them, or the one matching a SID or a domain and name. RetrieveTokenPolicy, ExtractDomains
 * and ExtractPtUsers only read the report. A static admin dictionary, read by
 * DetermineWindowsRole, decides whether a SID counts as Admin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Security;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Security.Cryptography;

using AlleLio.PTLog;
using AlleLio.PTPolicy;
using AlleLio.GalraRo.Xml.Properties;
using AlleLio.GalraRo.WmiClassesStrongTyped;

namespace AlleLio.GalraRo.Xml
{
    /// <summary>
    /// Extends the functionality of Xml()
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CHPM_GetOutput : CXmlBase
    {
        #region Variables
        /// <summary>
        /// Global policy fetched by InitHpmOutput at construction; within this class only its
        /// saving flag is read.
        /// </summary>
        private CPTPolicy cPTPolicy;
        /// <summary>
        /// Snapshot of the policy's saving flag taken at construction; both request builders check
        /// it after building, so a later policy change is not seen by this instance.
        /// </summary>
        private bool bIsSavingXMLAllowed;
        /// <summary>
        /// Shared by all instances and keyed by SID as a SecureString. DetermineWindowsRole treats
        /// a SID found here as Admin and anything else as NonAdmin. Within this class it is only
        /// read, so while it is null every SID resolves to NonAdmin.
        /// </summary>
        protected static Dictionary<SecureString, CWin32_UserAccount> m_collectionAdmins;

        /// <summary>
        /// Adds the file containing the definition of the data types to the 
        /// collection of schemas.
        /// </summary>
        private void AddSchema()
        {
            XmlDocument xmlDoc = null;

            // The two embedded schema texts, registered in array order.
            string[] datTypes = { Resources.HPM_GetOutput,
                                  Resources.HP_PT_DAT_Types 
                                };

            foreach (string s in datTypes)
            {
                xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(s);
                // Calls base.AddSchema on purpose: every public AddSchema override in this class
                // throws, so a plain AddSchema(xmlDoc) call would abort construction. LoadXml
                // throws XmlException if a resource is not well-formed, and that exception escapes
                // the constructor.
                base.AddSchema(xmlDoc);
            }            
        }   // end of AddSchema()

        protected string m_sFilename = "HPM_GetOutput.xml";

        protected string m_sLogggingLocation = String.Empty;
        /// <summary>
        /// Suffix of the saved DA request file. The full path is the logging folder, a backslash,
        /// the domain, the user name with backslashes removed, then this suffix.
        /// </summary>
        protected string m_sDaSetUserFilename = @"DA_SetUser.xml";
        protected string m_sDtcSetUserFilename = @"DTC_SetUser.xml";
        /// <summary>
        /// Folder for saved request copies. It stays empty until the first save, when
        /// CPTLog.SetLoggingLocation fills it, and is then reused for the life of the instance.
        /// </summary>
        protected string m_LogggingLocation = String.Empty;
        #endregion

        #region constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public CHPM_GetOutput()
            : base()
        {
            // Schemas are registered only after the base constructor has loaded the document, and
            // the policy read comes last. The other constructors repeat this same two-step
            // sequence.
            AddSchema();

            InitHpmOutput();            
        }   // end of CHPM_GetOutput()


        /// <summary>
        /// Constructor that takes a Xml Document as its parameter.
        /// </summary>
        public CHPM_GetOutput(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            AddSchema();
            InitHpmOutput();            
        }   // end of CHPM_GetOutput()


        /// <summary>
        /// Constructor that takes a Xml Reader as its parameter.
        /// </summary>
        public CHPM_GetOutput(XmlReader xmlReader)
            : base(xmlReader)
        {
            AddSchema();

            InitHpmOutput();            
        }   // end of CHPM_GetOutput()


        /// <summary>
        /// Constructor that takes a stream as its parameter.
        /// </summary>
        public CHPM_GetOutput(Stream xmlStream)
            : base(xmlStream)
        {
            AddSchema();

            InitHpmOutput();            
        }   // end of CHPM_GetOutput()


        /// <summary>
        /// Constructor that takes an Xml string as its parameter.
        /// </summary>
        public CHPM_GetOutput(string xmlString)
            : base(xmlString)
        {
            AddSchema();

            InitHpmOutput();            
        }   // end of CHPM_GetOutput()


        /// <summary>
        /// Constructor that takes a TextReader as its parameter.
        /// </summary>
        public CHPM_GetOutput(TextReader xmlTextReader)
            : base(xmlTextReader)
        {
            AddSchema();

            InitHpmOutput();            
        }   // end of CHPM_GetOutput()


        /// <summary>
        /// Function to do the general intialization for the constructors
        /// </summary>
        private void InitHpmOutput()
        {
            // GetPolicy for the Global type runs on every construction, and only the saving flag
            // is copied out of it.
            cPTPolicy = CPTPolicy.GetPolicy(CPTPolicy.enPolicyType.Global);
            bIsSavingXMLAllowed = cPTPolicy.BIsSavingXMLEnabled;            
        }   // end of InitHpmOutput()

        #endregion

        #region public functions

        /// <summary>
        /// Builds a request for every report user. SID and user name are passed empty, so
        /// InitializeDaSetUserData selects all-users mode and disposes and replaces the placeholder
        /// SecureString. An empty ActivationStateData string is passed, so that element is kept
        /// with empty text rather than removed.
        /// </summary>
        public CDA_SetUserInput DaSetUserFromHpmOutput(
                    string sDomain,
                    bool bIncludePasswordToken,
                    int iWindowHandle,
                    enActivationStateCommand eActivationStateCommand)
        {
            SecureString newSecureString = new SecureString();
            newSecureString.MakeReadOnly();

            return (this.DaSetUserFromHpmOutput(
                    sDomain,
                    bIncludePasswordToken,
                    iWindowHandle,
                    eActivationStateCommand,
                    String.Empty,
                    String.Empty,
                    String.Empty,
                    String.Empty,
                    newSecureString,
                    String.Empty,
                    enUserType.NonAdmin,
                    String.Empty,
                    enNtDomainRoleValue.Invalid)); 
        }

        /// <summary>
        /// Same as the overload above but forwards the caller's activation state data. Passing null
        /// makes SearchAndSetDaDomainData delete the ActivationStateData element from the request.
        /// </summary>
        public CDA_SetUserInput DaSetUserFromHpmOutput(
                            string sDomain,
                            bool bIncludePasswordToken,
                            int iWindowHandle,
                            enActivationStateCommand eActivationStateCommand,
                            string sActivationStateData)
        {
            SecureString newSecureString = new SecureString();
            newSecureString.MakeReadOnly();

            return (this.DaSetUserFromHpmOutput(
                    sDomain,
                    bIncludePasswordToken,
                    iWindowHandle,
                    eActivationStateCommand,
                    sActivationStateData,
                    String.Empty,
                    String.Empty,
                    String.Empty,
                    newSecureString,
                    String.Empty,
                    enUserType.NonAdmin,
                    String.Empty,
                    enNtDomainRoleValue.Invalid));
        }

        /// <summary>
        /// Fills a DA set-user skeleton in a fixed order: mode flags, version, window handle,
        /// domain data, then the user list, which is cleared and rebuilt. In single-user mode (SID
        /// or user name given), only the matching report user is copied, with a password token when
        /// asked. If none matches and the command is AddUser, a new user entry is built from the
        /// parameters instead. With neither SID nor name, every report user with a UserID is copied
        /// and no token is added.
        /// </summary>
        public CDA_SetUserInput DaSetUserFromHpmOutput(
                            string sDomain,
                            bool bIncludePasswordToken,
                            int iWindowHandle,
                            enActivationStateCommand eActivationStateCommand,
                            string sActivationStateData,
                            string sUser,
                            string sNtDomain,                          
                            string sSid,
                            SecureString secNewAuthData,
                            string sKeyboardLayout,
                            enUserType eUserType,
                            string sFullName,
                            enNtDomainRoleValue eNtDomainRoleValue)
        {
            // The skeleton supplies the request's fixed layout. Everything below only edits nodes
            // found through its XPath properties, so a path missing from the skeleton leaves that
            // value unset without any error.
            CDA_SetUserInput daSetUserInput = CDA_SetUserInput.DA_SetUserInputSkeleton;

            try
            {
                // Sanity and Function Check.   
                bool bOneUser;
                bool bMatchSid;
                // Must run first: it picks the matching mode and may rewrite sNtDomain,
                // secNewAuthData and sKeyboardLayout, which the user loop and token code rely on.
                // Example: sSid empty, sUser "u1" and sNtDomain empty give bOneUser true,
                // bMatchSid false and sNtDomain set to the machine name.
                InitializeDaSetUserData(
                    sUser,
                    sSid,
                    ref sNtDomain,
                    ref secNewAuthData,
                    ref sKeyboardLayout,
                    out bOneUser,
                    out bMatchSid);

                // The command is written as the enum member's name, so AddUser becomes the text
                // "AddUser".
                string sActivationStateCommand = eActivationStateCommand.ToString();

                // Xml Nodes.
                XmlNode xnUserId = null;
                XmlNodeList xnlUser = null;

                // We need to pull extra nodes out of the xmlDocoument tree first.
                XmlNode xnUser = null;

                /// Update DA version.
                /// Update DA window handle.
                /// Update Domain.
                SetDaVersion(ref daSetUserInput);
                SetDaWindowsHandle(ref daSetUserInput, iWindowHandle);
                // Domain fields are written only when the report lists a domain whose name equals
                // sDomain exactly. Otherwise the skeleton's domain values stay as they were.
                SearchAndSetDaDomainData(
                    sDomain,
                    sActivationStateData,
                    sActivationStateCommand,
                    ref daSetUserInput);

                // Remove place holders
                // .. get to the location in the DA Setter Tree.
                xnUser = ClipUnneededSkeletonNodes(ref daSetUserInput);

                XmlNode xnName = null;
                XmlNode xnDomain = null;
                XmlNode xnSid = null;
                XmlNode xnToken = null;

                string sTokenName = string.Empty;
                XmlElement xeNewAuthData = null;
                XmlElement xePassword = null;
                XmlElement xeTokens = null;
                XmlElement xeToken = null;

                XmlElement xeUser = null;

                XmlNode xnName2 = null;
                XmlNode xnDomain2 = null;
                XmlNode xnUserIncluded = null;

                bool bUserMatch = false;
                bool bUserAdded = false;



                // Xml Nodes.  We want to get all the users from HPM.exe.
                xnlUser = Document.SelectNodes(UserXpath, NSMgr);
                // A report without users skips the loop and leaves bUserMatch false. A single-user
                // AddUser call then falls through to building the user from the parameters.
                if ((xnlUser != null) && (xnlUser.Count > 0))
                {
                    foreach (XmlNode xn in xnlUser)
                    {
                        // Reset for each report user so a match from an earlier user cannot carry
                        // over.
                        bUserMatch = false;
                        SetSearchNodes(
                            out xnName,
                            out xnDomain,
                            out xnSid,
                            xn);

                        // SID matching takes precedence whenever a SID was given; otherwise domain
                        // and name are compared, both ignoring case. In all-users mode the
                        // comparison still runs, but its result decides neither inclusion nor
                        // tokens.
                        if (bMatchSid)
                        {
                            bUserMatch = CompareSid(sSid, xnSid);
                        }
                        else
                        {
                            bUserMatch = CompareNtDomainAndUsername(sUser, sNtDomain, xnName, xnDomain);
                        }

                        bUserAdded = false;
                        xnUserId = xn.SelectSingleNode(UserIDFromUserXpath, NSMgr);
                        // Report users without a UserID node are never copied, even when they
                        // match. bUserAdded stays false for them, so ProcessTokens adds nothing
                        // either.
                        if (xnUserId != null)
                        {
                            // Reads as: every user in all-users mode, and only the matching one in
                            // single-user mode.
                            if (!bOneUser || (bOneUser && (bUserMatch == true)))
                            {
                                // xnUser is the cleared user-list node of the skeleton; if the
                                // skeleton lacks that node, no report user is ever appended.
                                if (xnUser != null)
                                {
                                    xeUser = daSetUserInput.Document.CreateElement(
                                                    enNodes.User.ToString(),
                                                    daSetUserInput.NSMgr.DefaultNamespace);
                                    if (xeUser != null)
                                    {
                                        // The deep import copies the whole UserID subtree into the
                                        // request document, so the edits that follow never touch
                                        // the report itself.
                                        xnUserIncluded = daSetUserInput.Document.ImportNode(xnUserId, true);
                                        if (xnUserIncluded != null)
                                        {
                                            // ImportNodes edits the imported UserID in place,
                                            // recomputing WindowsRole and filling FullName, and
                                            // returns that same node. Appending xnUserIncluded
                                            // therefore appends the edited copy.
                                            xnName2 = ImportNodes(sFullName, ref daSetUserInput, xnUserIncluded);
                                            xnName2 = xnUserIncluded;

                                            xeUser.AppendChild(xnName2);

                                            xnUser.AppendChild(xeUser);

                                            bUserAdded = true;
                                        }
                                    }
                                }
                            }
                        }

                        // Called for every report user, but a Tokens element is added only when
                        // this user was just added in single-user mode. Requiring bUserAdded stops
                        // a stale xeUser from an earlier iteration from receiving tokens.
                        xeToken = ProcessTokens(
                                        bIncludePasswordToken,
                                        bOneUser,
                                        bUserMatch,
                                        bUserAdded,
                                        secNewAuthData,
                                        sKeyboardLayout,
                                        xn,
                                        ref xeUser,
                                        ref daSetUserInput);

                        // Single-user mode stops at the first match. Later entries for the same
                        // user are ignored, and bUserMatch stays true for the AddUser check below.
                        if ((bUserMatch) && (bOneUser))
                        {
                            break;
                        }
                    }
                }

                    
                // Handle Activate.  If the user is activating and the user
                //                   is not already in the user list, then
                //                   we need to include the user information.
                if ((!bUserMatch) && bOneUser &&
                        (eActivationStateCommand == enActivationStateCommand.AddUser))
                {
                    // The new user goes directly under the cleared user-list node of the request.
                    // On this path the Password token is written whether or not
                    // bIncludePasswordToken was set.
                    xnToken = daSetUserInput.Document.SelectSingleNode(
                                daSetUserInput.UserPolicyXpath,
                                daSetUserInput.NSMgr);

                    if (xnToken != null)
                    {
                        xnUserIncluded = daSetUserInput.Document.CreateElement(
                            enNodes.User.ToString(),
                            daSetUserInput.NSMgr.DefaultNamespace);
                        if (xnUserIncluded != null)
                        {
                            xnToken.AppendChild(xnUserIncluded);

                            xnName2 = daSetUserInput.Document.CreateElement(
                                enNodes.UserID.ToString(),
                                daSetUserInput.NSMgr.DefaultNamespace);
                            if (xnName2 != null)
                            {
                                // Children are appended in this order: SID, Name, NTDomain, the
                                // optional NTDomainRole, WindowsRole, then FullName. Reordering
                                // these calls changes the element order in the request.
                                xnUserIncluded.AppendChild(xnName2);

                                // SID.                    
                                xnSid = CreateAndAppendNode(sSid, 
                                                            ref daSetUserInput,
                                                            enNodes.SID,
                                                            ref xnName2);

                                // User.                    
                                CreateAndAppendNode(sUser,
                                                    ref daSetUserInput,
                                                    enNodes.Name,
                                                    ref xnName2);

                                // NTDomain.                    
                                xnDomain = CreateAndAppendNode(sNtDomain,
                                    ref daSetUserInput,
                                    enNodes.NTDomain,
                                    ref xnName2);

                                // NTDomainRole.   
                                if (eNtDomainRoleValue != enNtDomainRoleValue.Invalid)
                                {
                                    // NTDomainRole is left out entirely when the caller passes
                                    // Invalid, which both shorter overloads do.
                                    CreateAndAppendNode(eNtDomainRoleValue.ToString(),
                                                        ref daSetUserInput,
                                                        enNodes.NTDomainRole,
                                                        ref xnName2);
                                }

                                // WindowsRole.
                                if (eUserType == enUserType.Invalid)
                                {
                                    // DetermineWindowsRole never returns Invalid, so a WindowsRole
                                    // node is always written after this step. The shorter
                                    // overloads pass NonAdmin, which skips the lookup.
                                    eUserType = DetermineWindowsRole(sSid);
                                }
                                if (eUserType != enUserType.Invalid)
                                {
                                    CreateAndAppendNode(eUserType.ToString(),
                                                        ref daSetUserInput,
                                                        enNodes.WindowsRole,
                                                        ref xnName2);
                                }
                                
                                // FullName.
                                CreateAndAppendNode(
                                    ((sFullName == string.Empty) ? (sNtDomain + "\\" + sUser) : sFullName),
                                    ref daSetUserInput,
                                    enNodes.FullName,
                                    ref xnName2);
                            }
                                // Tokens.
                            xeTokens = daSetUserInput.Document.CreateElement(
                                enNodes.Tokens.ToString(),
                                daSetUserInput.NSMgr.DefaultNamespace);
                            // The token layout mirrors ProcessTokens: Tokens, then Token, then
                            // Name, NewAuthData and KeyboardLayout.
                            if (xeTokens != null)
                            {
                                xnUserIncluded.AppendChild(xeTokens);
                                    // Token.
                                xeToken= daSetUserInput.Document.CreateElement(
                                    enNodes.Token.ToString(),
                                    daSetUserInput.NSMgr.DefaultNamespace);
                                if (xeToken != null)
                                {
                                    xeTokens.AppendChild(xeToken);

                                        // Token Name.
                                        xnName = daSetUserInput.Document.CreateElement(
                                            enNodes.Name.ToString(),
                                            daSetUserInput.NSMgr.DefaultNamespace);
                                        if (xnName != null)
                                        {
                                            // The token name text is TokenNameValue.Password, the
                                            // same constant this class uses for case-insensitive
                                            // token matching.
                                            xnName.InnerText = TokenNameValue.Password;
                                            xeToken.AppendChild(xnName);
                                        }

                                        // New Auth Data.
                                        xeNewAuthData = daSetUserInput.GenerateNewAuthDataElement(secNewAuthData);                                       
                                        // GenerateNewAuthDataElement may return null; the token is
                                        // then kept without a NewAuthData child.
                                        if (xeNewAuthData != null)
                                        {
                                            xeToken.AppendChild(xeNewAuthData);
                                        }

                                        // Keyboaard layout.
                                        xePassword = daSetUserInput.Document.CreateElement(
                                                enNodes.KeyboardLayout.ToString(),
                                                daSetUserInput.NSMgr.DefaultNamespace);
                                        if (xePassword != null)
                                        {
                                            // An empty layout is written as the NA enum name.
                                            // All-users mode also sets the layout to "NA", but
                                            // that mode never reaches this path.
                                            if (sKeyboardLayout == string.Empty)
                                            {
                                                xePassword.InnerText = enHexValue.NA.ToString();
                                            }
                                            else
                                            {
                                                xePassword.InnerText = sKeyboardLayout;
                                            }
                                            xeToken.AppendChild(xePassword);
                                        }
                                }
                            } 
                        }
                    }
                }   // end of handle activate

            }   // end of try
            catch (Exception e)
            {
                // A failure while building reaches the caller; a half-built request is not
                // returned.
                string s = e.Message;
                // A bare throw keeps the original stack trace. e.Message is only copied to a
                // local, and the save step below is skipped.
                throw;
            }   // end of catch

            // Saving runs only after a successful build and never changes the returned request.
            // The saved document is a deep clone, so blanking its NewAuthData leaves the request's
            // own data intact, and any failure while saving is swallowed.
            if (bIsSavingXMLAllowed)
            {
                if (m_LogggingLocation == String.Empty)
                {
                    // The folder is looked up on the first save of an instance. If the lookup
                    // leaves it empty, it is looked up again on the next save.
                    CPTLog.SetLoggingLocation(ref m_LogggingLocation);
                }

                try
                {
                    // safe to blindly save as we only support activate only (administrator mode only)
                    string sUser2 = sUser.Replace(@"\", String.Empty);

                    // The saved copy must not contain the new authentication data.
                    XmlDocument xdSave = (XmlDocument)daSetUserInput.Document.CloneNode(true);
                    foreach (XmlNode xnAuthData in xdSave.GetElementsByTagName(
                                    enNodes.NewAuthData.ToString(),
                                    daSetUserInput.NSMgr.DefaultNamespace))
                    {
                        xnAuthData.InnerText = String.Empty;
                    }

                    xdSave.Save(
                                    m_LogggingLocation + @"\" +
                                    sDomain + sUser2 +
                                    m_sDaSetUserFilename);
                }
                catch (Exception)
                {
                    // OK to eat exception (no XML for DEBUG purposes).
                }
            }

            return daSetUserInput;
        }   // end of DaSetUserFromHpmOutput()


        /// <summary>
        /// Creates an element named after eNode in the request's default namespace, sets its text
        /// and appends it as the last child of xnParent. The element is returned so callers can
        /// keep a reference; neither ref parameter is reassigned.
        /// </summary>
        private XmlNode CreateAndAppendNode(
            string sValue, 
            ref CDA_SetUserInput daSetUser, 
            enNodes eNode,
            ref XmlNode xnParent)
        {
            XmlNode xn = daSetUser.Document.CreateElement(
                            eNode.ToString(),
                            daSetUser.NSMgr.DefaultNamespace);
            if (xn != null)
            {
                xn.InnerText = sValue;
                xnParent.AppendChild(xn);
            }
            return xn;
        }


        private XmlNode ImportNodes(
                                    string sFullName,
                                    ref CDA_SetUserInput daSetUser,
                                    XmlNode xnImport)
        {
            XmlNode xnHandleFullName = null;
            
            /// Handle windows role.
            ProcessWindowsRole(ref xnImport, ref daSetUser);

            /// Overwrite full name.
            if ((sFullName == null) || (sFullName == String.Empty))
            {
                xnHandleFullName = xnImport.SelectSingleNode(
                                        UserFullNameFromUserIdXpath,
                                        daSetUser.NSMgr);
                if (xnHandleFullName != null)
                {
                    if (xnHandleFullName.InnerText == String.Empty)
                    {
                        xnHandleFullName = null;
                    }
                    else
                    {
                        sFullName = xnHandleFullName.InnerText;
                    }
                }

                if (xnHandleFullName == null)
                {
                    // The throws below never leave this method. A missing or empty Name or
                    // NTDomain lands in the catch and yields an empty full name, so such a user is
                    // still copied, with an empty FullName.
                    try
                    {
                        XmlNode xn = xnImport.SelectSingleNode(
                            UserNameFromUserIdXpath,
                            daSetUser.NSMgr);
                        if (xn != null)
                        {
                            sFullName = xn.InnerText;
                            if (sFullName != string.Empty)
                            {
                                XmlNode xn2 = xnImport.SelectSingleNode(
                                    UserNTDomainFromUserIdXpath,
                                    daSetUser.NSMgr);
                                if (xn2 != null)
                                {
                                    if (xn2.InnerText != string.Empty)
                                    {
                                        sFullName = xn2.InnerText + @"\" + sFullName;
                                    }
                                    else
                                    {
                                        throw(new ChpqXmlException("User NTDomain data is empty."));
                                    }
                                }
                                else
                                {
                                    throw(new ChpqXmlException("Could not find the user NTDomain data."));
                                }
                            }
                            else
                            {
                                throw(new ChpqXmlException("User name data is empty."));
                            }
                        }
                        else
                        {
                            throw(new ChpqXmlException("Could not find the user name data."));
                        }
                    }                                
                    catch
                    {
                        sFullName = string.Empty;
                    }
                }              
            }

            if ((sFullName != null) || (sFullName != string.Empty))
            {
                // SetNodeValue overwrites the FullName the path finds, or appends a new one. When
                // the value came from that same node, its text is rewritten unchanged.
                xnHandleFullName = SetNodeValue(
                                   sFullName,
                                   ref xnImport,
                                   UserFullNameFromUserIdXpath,
                                   enNodes.FullName,
                                   ref daSetUser);
            }
            // Returns the node it was given, not a copy.
            return xnImport;
        }   // end of ImportNodes()


        /// <summary>
        /// Replaces the role the report gave with the one DetermineWindowsRole derives from the
        /// SID. A UserID without a SID keeps its reported role untouched. DetermineWindowsRole only
        /// returns Admin or NonAdmin, so the written text is one of those two names.
        /// </summary>
        private void ProcessWindowsRole(ref XmlNode xnImport, ref CDA_SetUserInput daSetUser)
        {
            XmlNode xn = null;
            XmlNode xn2 = null;

            string sWindowsRole = String.Empty;

            /// Handle windows role.
            xn = xnImport.SelectSingleNode(
                             UserWindowsRoleFromUserIdXpath,
                             daSetUser.NSMgr);
            xn2 = xnImport.SelectSingleNode(
                            UserSIDFromUserIdXpath,
                            daSetUser.NSMgr);
            if ((xn2 != null))
            {
                sWindowsRole = DetermineWindowsRole(xn2.InnerText).ToString();
                xn = SetNodeValue(
                        sWindowsRole,
                        ref xnImport,
                        UserWindowsRoleFromUserIdXpath,
                        enNodes.WindowsRole,
                        ref daSetUser);
            }

        }   // end of ProcessWindowsRole()


        /// <summary>
        /// Adds a Tokens/Token block to xeUser only when four things hold: a password token is
        /// requested, the user's first token name found by SelectSingleNode is Password in any
        /// case, the user was just added, and it is the single match. The imported token Name node
        /// is followed by NewAuthData and KeyboardLayout. Returns the new Token element, or null
        /// when nothing was added.
        /// </summary>
        private XmlElement ProcessTokens(
                            bool bIncludePasswordToken,
                            bool bOneUser,
                            bool bUserMatch,
                            bool bUserAdded,
                            SecureString secNewAuthData,
                            string sKeyboardLayout,
                            XmlNode xnUserId,
                            ref XmlElement xeUser,
                            ref CDA_SetUserInput daSetUser)
        {
            XmlElement xeNewAuthData = null;
            XmlElement xePassword = null;

            XmlElement xeTokens = null;
            XmlElement xeToken = null;

            XmlNode xnTokenImport = null;
            XmlNode xnTokenName = null;

            try
            {
                // The node passed in is the report's User node, so the token path is evaluated in
                // the report with this object's namespace manager. Any XPath failure is treated as
                // no token.
                xnTokenName = xnUserId.SelectSingleNode(
                    UserTokenNameFromUserXpath,
                    NSMgr);
            }
            catch
            {
                xnTokenName = null;
            }
            
            /// Only the password token is handled here.
            if (bIncludePasswordToken &&
                (xnTokenName != null) &&
               (xnTokenName.InnerText.ToLowerInvariant() == TokenNameValue.Password.ToLowerInvariant()))
            {
                if (bUserAdded &&
                    (bOneUser && bUserMatch))
                {
                    if (bOneUser && bUserMatch)
                    {
                        xnTokenImport = daSetUser.Document.ImportNode(
                                        xnTokenName,
                                        true);
                        if ((xnTokenImport != null) && (xeUser != null))
                        {
                            xeTokens = daSetUser.Document.CreateElement(
                                        enNodes.Tokens.ToString(),
                                        daSetUser.NSMgr.DefaultNamespace);
                            xeUser.AppendChild(xeTokens);

                            xeToken = daSetUser.Document.CreateElement(
                                        enNodes.Token.ToString(),
                                        daSetUser.NSMgr.DefaultNamespace);
                            xeTokens.AppendChild(xeToken);

                            xeToken.AppendChild(xnTokenImport);

                            xeNewAuthData = daSetUser.GenerateNewAuthDataElement(secNewAuthData);
                            if (xeNewAuthData != null)
                            {
                                xeToken.AppendChild(xeNewAuthData);
                            }

                            xePassword = daSetUser.Document.CreateElement(
                                            enNodes.KeyboardLayout.ToString(),
                                            daSetUser.NSMgr.DefaultNamespace);
                            if (xePassword != null)
                            {
                                if (sKeyboardLayout == string.Empty)
                                {
                                    xePassword.InnerText = enHexValue.NA.ToString();
                                }
                                else
                                {
                                    xePassword.InnerText = sKeyboardLayout;
                                }
                                xeToken.AppendChild(xePassword);
                            }
                        }
                    }
                }
            }

            return xeToken;
        }   // end of ProcessTokens()

        /// <summary>
        /// Update or append: the first node sPath selects under xnTarget gets the new text. If
        /// nothing is found, a new eNode element with that text is appended directly to xnTarget.
        /// Returns the node written.
        /// </summary>
        private XmlNode SetNodeValue(
                        string sValue, 
                        ref XmlNode xnTarget,
                        string sPath,
                        enNodes eNode,
                        ref CDA_SetUserInput daSetUser)
        {
            // Find the node in the output to see if it exists.
            XmlNode xnValue = xnTarget.SelectSingleNode(
                sPath,
                daSetUser.NSMgr);
            if (xnValue != null)
            {
                xnValue.InnerText = sValue;
            }
            else
            {
                // Add the new node to the target.
                xnValue = daSetUser.Document.CreateElement(
                            eNode.ToString(),
                            daSetUser.NSMgr.DefaultNamespace);
                if (xnValue != null)
                {
                    xnValue.InnerText = sValue;

                    xnTarget.AppendChild(xnValue);
                }
            }
            return xnValue;
        }   // end of SetNodeValue()


        /// <summary>
        /// Both name and domain must match, each compared after ToLowerInvariant, so user "U1" in
        /// domain "NT" matches "u1" in "nt". A missing name or domain node in the report means no
        /// match.
        /// </summary>
        private bool CompareNtDomainAndUsername(
                string sUser,
                string sNtDomain,
                XmlNode xnUser,
                XmlNode xnNtDomain)
        {
            bool bResult = false;

            if ((xnUser != null) && (xnNtDomain != null))
            {
                if (xnUser.InnerText.ToLowerInvariant() == sUser.ToLowerInvariant())
                {
                    if (xnNtDomain.InnerText.ToLowerInvariant() == sNtDomain.ToLowerInvariant())
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }
                }
                else
                {
                    bResult = false;
                }
            }
            else
            {
                bResult = false;
            }

            return bResult;
        }   // end of CompareNtDomainAndUsername()


        /// <summary>
        /// All three lookups run relative to the report's User node with this object's namespace
        /// manager. Each out value is null when its node is absent.
        /// </summary>
        private void SetSearchNodes(
                        out XmlNode xnUser,
                        out XmlNode xnNtDomain,
                        out XmlNode xnSid,
                        XmlNode xnUserId)
        {
            xnUser = xnUserId.SelectSingleNode(
                            UserNameFromUserXpath,
                            NSMgr);
            xnNtDomain = xnUserId.SelectSingleNode(
                            UserNTDomainFromUserXpath,
                            NSMgr);   
            xnSid = xnUserId.SelectSingleNode(
                            UserSIDFromUserXpath,
                            NSMgr);  
        }   // end of SetSearchNodes()


        /// <summary>
        /// RemoveAll drops every child and attribute of the skeleton's user-list node, so the
        /// request ends up holding only the users added afterward. Returns that node, or null if
        /// the skeleton has none, in which case no report user is copied.
        /// </summary>
        private XmlNode ClipUnneededSkeletonNodes(ref CDA_SetUserInput daSetUser)
        {
            XmlNode xn = daSetUser.Document.SelectSingleNode(
                        daSetUser.UserPolicyXpath,
                        daSetUser.NSMgr);
            if (xn != null)
            {
                xn.RemoveAll();
            }
            return xn;
        }   // end of ClipUnneededSkeletonNodes()


        /// <summary>
        /// Case-insensitive SID comparison; a report user without a SID node never matches.
        /// </summary>
        private bool CompareSid(string sSid, XmlNode xnSid)
        {
            bool bResult = false;
            if (xnSid != null)
            {
                if (xnSid.InnerText.ToLowerInvariant() == sSid.ToLowerInvariant())
                {
                    bResult = true;
                }
                else
                {
                    bResult = false;
                }
            }

            return bResult;
        }   // end of CompareSid()

        
        /// <summary>
        /// Walks the report's domains and acts only on the first whose name equals sDomain under
        /// ordinal, case-sensitive Equals; bDomain makes the loop skip later domains. That domain's
        /// request gets the name, the command text and the activation state data. Example: sDomain
        /// "D1" with report domains "d1" and "D1" writes data only for the second.
        /// </summary>
        private void SearchAndSetDaDomainData(
                string sDomain,
                string sActivationStateData,
                string sActivationStateCommand,
                ref CDA_SetUserInput daSetUser)
        {
            /// Based on Activation State Command, set the Domain Data.
            XmlNode xnDomain = null;
            XmlNodeList xnlDomain = null;
            XmlNode xnDomainDomain = null;

            xnlDomain = Document.SelectNodes(DomainXpath, NSMgr);
            bool bDomain = false;
            if (xnlDomain != null)
            {
                foreach (XmlNode xn in xnlDomain)
                {
                    if (bDomain == false)
                    {
                        xnDomain = xn.SelectSingleNode(
                            DomainNameFromDomainXpath,
                            NSMgr);
                        if ((xnDomain != null) && (xnDomain.InnerText.Equals(sDomain)))
                        {
                            bDomain = true;

                            xnDomainDomain = daSetUser.Document.SelectSingleNode(
                                        daSetUser.DomainNameXpath,
                                        daSetUser.NSMgr);
                            if (xnDomainDomain != null)
                            {
                                xnDomainDomain.InnerText = sDomain;
                            }

                            xnDomainDomain = daSetUser.Document.SelectSingleNode(
                                        daSetUser.DomainActivationStateCommandXpath,
                                        daSetUser.NSMgr);
                            if (xnDomainDomain != null)
                            {
                                xnDomainDomain.InnerText = sActivationStateCommand;
                            }

                            xnDomainDomain = daSetUser.Document.SelectSingleNode(
                                        daSetUser.DomainActivationStateDataXpath,
                                        daSetUser.NSMgr);
                            if (xnDomainDomain != null)
                            {
                                // Null data removes the ActivationStateData element from the
                                // request; an empty string keeps the element with empty text.
                                if (sActivationStateData != null)
                                {
                                    xnDomainDomain.InnerText = sActivationStateData;
                                }
                                else if (xnDomainDomain.ParentNode != null)
                                {                                    
                                    xnDomainDomain.ParentNode.RemoveChild(xnDomainDomain);
                                }
                            }
                        }
                    }
                }
            }
        }   // end of SearchAndSetDaDomainData()


        /// <summary>
        /// Writes the handle as decimal text, so 6699 becomes "6699". This step is skipped if the
        /// skeleton has no window-handle node.
        /// </summary>
        private void SetDaWindowsHandle(
                            ref CDA_SetUserInput daSetUser,
                            int iWindowHandle)
        {
            XmlNode xn = daSetUser.Document.SelectSingleNode(
                        daSetUser.WindowHandleXpath,
                        daSetUser.NSMgr);
            if (xn != null)
            {
                xn.InnerText = iWindowHandle.ToString();
            }

        }   // end of SetDaWindowsHandle()

        /// <summary>
        /// Copies the report's version text into the request. If either document lacks its version
        /// node, the skeleton's value stays.
        /// </summary>
        private void SetDaVersion(ref CDA_SetUserInput daSetUser)
        {
            XmlNode xn2 = null;

            XmlNode xnHandleVersion = Document.SelectSingleNode(
                        VersionXpath,
                        NSMgr);
            if (xnHandleVersion != null)
            {
                xn2 = daSetUser.Document.SelectSingleNode(
                        daSetUser.VersionXpath,
                        daSetUser.NSMgr);
                if (xn2 != null)
                {
                    xn2.InnerText = xnHandleVersion.InnerText;
                }
            }
        }   // end of SetDaVersion()

        /// <summary>
        /// Sets the matching mode. A non-empty SID takes precedence: match by SID, single user.
        /// Otherwise a non-empty user name gives matching by domain and name, with a null or empty
        /// domain replaced by the machine name. Otherwise all-users mode: the auth data becomes an
        /// empty read-only SecureString, the layout "NA" and the domain empty. The keyboard layout
        /// is formatted first in every case, even when it is then overwritten.
        /// </summary>
        private void InitializeDaSetUserData(
                        string sUser,
                        string sSid,
                        ref string sNtDomain,
                        ref SecureString secNewAuthData,
                        ref string sKeyboardLayout,
                        out bool bOneUser,
                        out bool bMatchSid)
        {
            // Format the keyboard layout
            CXmlBase.FormatKeyboardLayout(ref sKeyboardLayout);

            // Set bOneUser and bMatchSid.            
            bOneUser = false;
            bMatchSid = false;
            if ((sSid != null) && (sSid != String.Empty))
            {
                bMatchSid = true;
                bOneUser = true;
            }
            else if ((sUser != null) && (sUser != string.Empty))
            {
                bMatchSid = false;
                bOneUser = true;
                // A null or empty sNtDomain is replaced.
                if (string.IsNullOrEmpty(sNtDomain))
                {
                    sNtDomain = Environment.MachineName;
                }
            }
            else
            {
                bOneUser = false;
                // The caller's SecureString is disposed here. Because the parameter is ref, the
                // caller's variable then refers to the new empty one.
                secNewAuthData.Dispose();
                secNewAuthData = new SecureString();
                secNewAuthData.MakeReadOnly();

                sKeyboardLayout = "NA";

                sNtDomain = string.Empty;
            }
        }   // end of InitializeDaSetUserData()


        /// <summary>
        /// Looks the SID up in the shared admin dictionary: Admin when found, NonAdmin otherwise,
        /// including when the dictionary is null or the conversion leaves secSid null. Every branch
        /// overwrites the initial Invalid. Whether two SecureStrings with the same text count as
        /// equal depends on the comparer the dictionary was built with.
        /// </summary>
        public static enUserType DetermineWindowsRole(string sSid)
        {
            enUserType eUserType = enUserType.Invalid;
            SecureString secSid = null;
            CWin32_UserAccount cWin32_UserAccount = null;

            // Initialize.
            if (m_collectionAdmins == null)
            {
                m_collectionAdmins = null;
            }

            // Prepare
            secSid = null;
            // secSid is set to null just before the conversion, so a conversion that yields
            // nothing is seen as null below.
            CPTConvert.StringToSecureString(sSid, ref secSid);

            // Test
            if (m_collectionAdmins != null)
            {
                if (secSid != null)
                {
                    if (m_collectionAdmins.TryGetValue(secSid, out cWin32_UserAccount))
                    {
                        eUserType = enUserType.Admin;
                    }
                    else
                    {
                        eUserType = enUserType.NonAdmin;
                    }
                }
                else
                {
                    eUserType = enUserType.NonAdmin;
                }
            }
            else
            {
                eUserType = enUserType.NonAdmin;
            }

            return eUserType;
        }   // end of DetermineWindowsRole()


        /// <summary>
        /// Builds a DTC set-user request on the same lines as the DA builder, with the steps
        /// written inline. Differences: FixFullName is used instead of ImportNodes, so roles are
        /// copied as reported. The loop does not stop at the first match, and the token carries a
        /// Command holding eTokenCommand. NewAuthData is written as CDATA text, there is no AddUser
        /// fallback, and the keyboard layout is not passed through FormatKeyboardLayout.
        /// </summary>
        public CDTC_SetUserInput DtcSetUserFromHpmOutput(
                            string sDomain,
                            bool bIncludePasswordToken,
                            int iWindowHandle,
                            enTokenCommandValue eTokenCommand,
                            string sUser,
                            string sNtDomain,
                            string sSid,                            
                            SecureString secNewAuthData,
                            string sKeyboardLayout)
        {
            /// Sanity and Function Check.   
            bool bOneUser;
            bool bMatchSid;
            // Same mode rules as InitializeDaSetUserData, except that only an empty sNtDomain, not
            // a null one, becomes the machine name, and the keyboard layout keeps the caller's
            // value.
            if ((sSid != null) && (sSid != String.Empty))
            {
                bMatchSid = true;
                bOneUser = true;
            }
            else if ((sUser != null) && (sUser != string.Empty))
            {
                bMatchSid = false;
                bOneUser = true;
                if (sNtDomain == string.Empty)
                {
                    sNtDomain = Environment.MachineName;
                }
            }
            else
            {
                bMatchSid = false;
                bOneUser = false;
                // The caller's SecureString is disposed, and the new empty one stays local because
                // this parameter is not ref.
                secNewAuthData.Dispose();
                secNewAuthData = new SecureString();
                secNewAuthData.MakeReadOnly();

                sNtDomain = string.Empty;
            }

            CDTC_SetUserInput dtc = CDTC_SetUserInput.DTC_SetUserInputSkeleton;
            
            // Version.
            XmlNode xnLocal = null;
            XmlNodeList xnlLocal = null;
            XmlNode xnHandle = null;
            xnLocal = Document.SelectSingleNode(
                        VersionXpath,
                        NSMgr);
            if (xnLocal != null)
            {
                // Version copy, done the same way as SetDaVersion.
                xnHandle = dtc.Document.SelectSingleNode(
                        dtc.VersionXpath,
                        dtc.NSMgr);
                if (xnHandle != null)
                {
                    xnHandle.InnerText = xnLocal.InnerText;
                }
            }

            // Window Handle.
            xnHandle = dtc.Document.SelectSingleNode(
                        dtc.WindowHandleXpath,
                        dtc.NSMgr);
            if (xnHandle != null)
            {
                xnHandle.InnerText = iWindowHandle.ToString();
            }

            // Domain.
            xnLocal = null;
            xnHandle = null;
            xnlLocal = Document.SelectNodes(DomainXpath, NSMgr);
            bool bDomain = false;
            if (xnlLocal != null)
            {
                foreach (XmlNode xn in xnlLocal)
                {
                    if (bDomain == false)
                    {
                        xnLocal = xn.SelectSingleNode(
                            DomainNameFromDomainXpath,
                            NSMgr);
                        // Exact, case-sensitive name match, acted on for the first matching report
                        // domain only. Only the request's domain name is set here; no activation
                        // state is written.
                        if ((xnLocal != null) && (xnLocal.InnerText.Equals(sDomain)))
                        {
                            bDomain = true;
                            xnHandle = dtc.Document.SelectSingleNode(
                                        dtc.DomainNameXpath,
                                        dtc.NSMgr);
                            if (xnHandle != null)
                            {
                                xnHandle.InnerText = sDomain;
                            }
                        }
                    }
                }
            }
 
            // Remove place holders
            // .. get to the location in the DA Setter Tree.
            xnHandle = dtc.Document.SelectSingleNode(
                        dtc.UserPolicyXpath,
                        dtc.NSMgr);
            // From here on, xnHandle holds the cleared user-list node and must keep it until the
            // loop ends, because users are appended to it there.
            if (xnHandle != null)
            {
                xnHandle.RemoveAll();
            }


            XmlNode xnName = null;
            XmlNode xnDomain = null;
            XmlNode xnSid = null;
            
            XmlNode xnToken = null;

            XmlElement xeCommand = null;
            XmlElement xeNewAuthData = null;
            XmlCDataSection xmlCDataSection = null;
            string sNewAuthData = null;

            XmlElement xePassword = null;

            XmlElement xeTokens = null;
            XmlElement xeToken = null;

            XmlElement xeUser = null;

            XmlNode xnName2 = null;
            XmlNode xnDomain2 = null;
            XmlNode xnUserIncluded = null;

            bool bUserMatch = false;
            bool bUserAdded = false;

            // Xml Nodes.
            xnlLocal = Document.SelectNodes(UserXpath, NSMgr);
            // Iterates every report user. In single-user mode, each user whose SID, or domain and
            // name, match is copied, so duplicate entries in the report produce duplicate users in
            // the request.
            foreach (XmlNode xn in xnlLocal)
            {
                bUserMatch = false;
                xnName = xn.SelectSingleNode(
                    UserNameFromUserXpath,
                    NSMgr);
                xnDomain = xn.SelectSingleNode(
                    UserNTDomainFromUserXpath,
                    NSMgr);
                xnSid = xn.SelectSingleNode(
                    UserSIDFromUserXpath,
                    NSMgr);
                // With SID matching, a user missing its SID node keeps bUserMatch false.
                if (bMatchSid)
                {
                    if (xnSid != null)
                    {
                        if (xnSid.InnerText.ToLowerInvariant() == sSid.ToLowerInvariant())
                        {
                            bUserMatch = true;
                        }
                        else
                        {
                            bUserMatch = false;
                        }
                    }
                }
                else if ((xnName != null) && (xnDomain != null))
                {
                    if (xnName.InnerText.ToLowerInvariant() == sUser.ToLowerInvariant())
                    {
                        if (xnDomain.InnerText.ToLowerInvariant() == sNtDomain.ToLowerInvariant())
                        {
                            bUserMatch = true;
                        }
                        else
                        {
                            bUserMatch = false;
                        }
                    }
                    else
                    {
                        bUserMatch = false;
                    }
                }


                 
                bUserAdded = false;
                xnLocal = xn.SelectSingleNode(
                    UserIDFromUserXpath,
                    NSMgr);
                if (xnLocal != null)
                {
                    if (!bOneUser || (bOneUser && (bUserMatch == true)))
                    {
                        if (xnHandle != null)
                        {
                            xeUser = dtc.Document.CreateElement(
                                        enNodes.User.ToString(),
                                        dtc.NSMgr.DefaultNamespace);
                            if (xeUser != null)
                            {
                                xnUserIncluded = dtc.Document.ImportNode(xnLocal, true);
                                if (xnUserIncluded != null)
                                {
                                    xnName2 = xnUserIncluded;
                                    // FixFullName works on the imported copy, using this object's
                                    // namespace manager.
                                    FixFullName(ref xnName2, dtc.Document, NSMgr);

                                    xeUser.AppendChild(xnName2);

                                    xnHandle.AppendChild(xeUser);

                                    bUserAdded = true;
                                }
                            }
                        }
                    } 
                }

                // Only the password token is handled here.
                xnName2 = xn.SelectSingleNode(
                    UserTokenNameFromUserXpath,
                    NSMgr);
                
                // Only the first token name found for this user is tested, ignoring case.
                if (bIncludePasswordToken &&
                   (xnName2 != null) &&
                   (xnName2.InnerText.ToLowerInvariant() == TokenNameValue.Password.ToLowerInvariant()))
                {
                    // bUserAdded guarantees that xeUser is the element created for this same
                    // report user.
                    if (bUserAdded)
                    {
                        if (bOneUser && bUserMatch)
                        {
                            xnUserIncluded = dtc.Document.ImportNode(xnName2, true);
                            if ((xnUserIncluded != null) && (xeUser != null))
                            {
                                xeTokens = dtc.Document.CreateElement(
                                            enNodes.Tokens.ToString(),
                                            dtc.NSMgr.DefaultNamespace);
                                xeUser.AppendChild(xeTokens);

                                xeToken = dtc.Document.CreateElement(
                                            enNodes.Token.ToString(),
                                            dtc.NSMgr.DefaultNamespace);
                                xeTokens.AppendChild(xeToken);

                                xeToken.AppendChild(xnUserIncluded);

                                xeCommand = dtc.Document.CreateElement(
                                            enNodes.Command.ToString(),
                                            dtc.NSMgr.DefaultNamespace);
                                if (xeCommand != null)
                                {
                                    xeCommand.InnerText = eTokenCommand.ToString();
                                    xeToken.AppendChild(xeCommand);
                                }

                                xeNewAuthData = dtc.Document.CreateElement(
                                                enNodes.NewAuthData.ToString(),
                                                dtc.NSMgr.DefaultNamespace);

                                // The secret is turned into an ordinary string and stored in a
                                // CDATA section, so the returned request holds it as readable
                                // text. The saved copy is blanked below.
                                sNewAuthData = new String(CPTConvert.SecureStringToUnicodeCharArray(secNewAuthData));

                                xmlCDataSection = dtc.Document.CreateCDataSection(sNewAuthData);
                                if (xeNewAuthData != null)
                                {
                                    xeNewAuthData.AppendChild(xmlCDataSection);

                                    xeToken.AppendChild(xeNewAuthData);
                                }
                                    

                                // Initialize 
                                if (sKeyboardLayout == string.Empty)
                                {
                                    // An empty value, or NA in any casing, becomes the upper-cased
                                    // enum name, so "na" becomes "NA"; any other value is written
                                    // unchanged. The normalized value is kept for later matched
                                    // users.
                                    sKeyboardLayout = enHexValue.NA.ToString().ToUpperInvariant();
                                }
                                else if (sKeyboardLayout.ToUpperInvariant() == enHexValue.NA.ToString().ToUpperInvariant())
                                {
                                    sKeyboardLayout = enHexValue.NA.ToString().ToUpperInvariant();
                                }

                                xePassword = dtc.Document.CreateElement(
                                                enNodes.KeyboardLayout.ToString(),
                                                dtc.NSMgr.DefaultNamespace);
                                if (xePassword != null)
                                {
                                    xePassword.InnerText = sKeyboardLayout;

                                    // This can be empty elemnet, so it is important not to cut it off.  
                                    if (xeToken != null)
                                    {
                                        xeToken.AppendChild(xePassword); 
                                    }
                                }
                            }
                        }
                    }   // end of if (bUserAdded)
                }   // end of if password token.               
            }   // end of foreach in list of user nodes.

            // Handle saving the output.
            if (bIsSavingXMLAllowed)
            {
                if (m_LogggingLocation == String.Empty)
                {
                    CPTLog.SetLoggingLocation(ref m_LogggingLocation);
                }

                try
                {
                    // safe to blindly save as we only support activate only (administrator mode only)
                    string sUser2 = sUser.Replace(@"\", String.Empty);

                    // The saved copy must not contain the new authentication data.
                    XmlDocument xdSave = (XmlDocument)dtc.Document.CloneNode(true);
                    foreach (XmlNode xnAuthData in xdSave.GetElementsByTagName(
                                    enNodes.NewAuthData.ToString(),
                                    dtc.NSMgr.DefaultNamespace))
                    {
                        xnAuthData.InnerText = String.Empty;
                    }

                    xdSave.Save(
                                    m_LogggingLocation + @"\" +
                                    sDomain + sUser2 +
                                    m_sDtcSetUserFilename);
                }
                catch (Exception)
                {
                    // OK to eat exception (no XML for DEBUG purposes).
                }
            }

            return dtc;
        }   // end of DtcSetUserFromHpmOutput()


        /// <summary>
        /// Fills FullName only when it is missing or empty, joining NTDomain and Name with a
        /// backslash. A missing part just drops out: no Name gives "NT\", no NTDomain gives "u1",
        /// and neither gives an empty string. An existing empty FullName is re-appended, which
        /// moves it to be the last child of xnUserId. A missing one is created in the namespace
        /// manager's default namespace.
        /// </summary>
        private void FixFullName(
            ref XmlNode xnUserId,
            XmlDocument xDocOwner,
            XmlNamespaceManager nsmgr)
        {
            string s = UserFullNameFromUserIdXpath;
            XmlNode xnFullName = null;
            XmlNode xn2 = null;
            string sValue = String.Empty;

            /// There are 2 cases.
            /// 1 - We are at the level <UserID>, and there is no full name
            /// 2 - We are at the level <UserID>, and there is a full name

            // Get <FullName>
            xnFullName = xnUserId.SelectSingleNode(s, nsmgr);
            bool bCreate = false;
            if (xnFullName == null)
            {
                xnFullName = xDocOwner.CreateElement(
                                enNodes.FullName.ToString(),
                                nsmgr.DefaultNamespace);
                bCreate = true;
            }
            else
            {
                bCreate = false;
                if (xnFullName.InnerText == String.Empty)
                {
                    bCreate = true;
                }
                else
                {
                    bCreate = false;
                }
            }
            if (bCreate)
            {
                s = UserNameFromUserIdXpath;
                xn2 = xnUserId.SelectSingleNode(s, nsmgr);
                if (xn2 != null)
                {
                    sValue = xn2.InnerText;
                }

                s = UserNTDomainFromUserIdXpath;
                xn2 = xnUserId.SelectSingleNode(s, nsmgr);
                if (xn2 != null)
                {
                    sValue = xn2.InnerText + @"\" + sValue;
                }
                if (xnFullName != null)
                {
                    xnFullName.InnerText = sValue;
                    xnUserId.AppendChild(xnFullName);
                }
            } // end of if blank full name needs to get formulated.
        }   // end of FixFullName()


        /// <summary>
        /// Reads the first Policy whose PolicyType text equals the role's enum name and returns its
        /// MultiFactorRule. "or" and "and" in any case map to OR and AND; anything else, or no
        /// policy, gives Invalid. Tokens count only with both Name and Status. Known names are
        /// listed when Enabled or when bEnabledOnly is false. Example: rule "AND", Password Enabled
        /// and Fingerprint Disabled with bEnabledOnly true give [Password] and AND.
        /// </summary>
        public enMultiFactorRuleValue RetrieveTokenPolicy(
            enUserType eUserType,
            bool bEnabledOnly,
            out List<enTokenNameValue> listTokens)
        {
            string sMultiFactorRuleValue = String.Empty;
            // The list is always created, so callers get an empty list rather than null when
            // nothing applies.
            listTokens = new List<enTokenNameValue>();

            XmlDocument doc = Document;

            XmlNode xnPolicy = null;
            XmlNode xnLocal = null;
            XmlNodeList xnlLocal = null;

            // The XPath is assembled from enum names, with pt applied to the element parts; the
            // role value goes inside double quotes.
            xnPolicy = doc.SelectSingleNode(
                    @"//" + pt(enNodes.Policy.ToString() + "[") +
                            pt(enNodes.PolicyType.ToString() + @"=""") +
                            eUserType.ToString() + @"""]",
                            NSMgr);
            if (xnPolicy != null)
            {
                // Get Multi Factor Rule.
                xnLocal = xnPolicy.SelectSingleNode(
                    pt(enNodes.MultiFactorRule.ToString()),
                    NSMgr);

                if (xnLocal != null)
                {
                    sMultiFactorRuleValue = xnLocal.InnerText;
                }
                else
                {
                    sMultiFactorRuleValue = String.Empty;
                }

                // Handle Token.
                xnlLocal = xnPolicy.SelectNodes(
                                pt(enNodes.Tokens.ToString()) +
                                @"/" + pt(enNodes.Token.ToString()),
                                NSMgr);

                XmlNode xnLen = null;
                XmlNode xnSta = null;
                if (xnlLocal != null)
                {
                    foreach (XmlNode xn in xnlLocal)
                    {
                        xnLen = xn.SelectSingleNode(
                                    pt(enNodes.Name.ToString()),
                                    NSMgr);
                        xnSta = xn.SelectSingleNode(
                                    pt(enNodes.Status.ToString()),
                                    NSMgr);
                        if ((xnLen != null) && (xnSta != null))
                        {
                            if (xnLen.InnerText.ToLowerInvariant() == TokenNameValue.Password.ToLowerInvariant())
                            {                               
                                // Status is compared case-insensitively with the Enabled enum
                                // name; the same test repeats for each known token.
                                if ((xnSta.InnerText.ToLowerInvariant() == enStatusValue.Enabled.ToString().ToLowerInvariant()) ||
                                    (!bEnabledOnly))
                                {
                                    listTokens.Add(enTokenNameValue.Password);
                                }
                            }
                            else if (xnLen.InnerText.ToLowerInvariant() == TokenNameValue.JavaCard.ToLowerInvariant())
                            {
                                if ((xnSta.InnerText.ToLowerInvariant() == enStatusValue.Enabled.ToString().ToLowerInvariant()) ||
                                     (!bEnabledOnly))
                                {
                                    listTokens.Add(enTokenNameValue.JavaCard);
                                }
                            }
                            else if (xnLen.InnerText.ToLowerInvariant() == TokenNameValue.Fingerprint.ToLowerInvariant())
                            {
                                if ((xnSta.InnerText.ToLowerInvariant() == enStatusValue.Enabled.ToString().ToLowerInvariant()) ||
                                     (!bEnabledOnly))
                                {
                                    listTokens.Add(enTokenNameValue.Fingerprint);
                                }
                            }
                            // Added to hold all unknown tokens
                            else
                            {
                                // Unknown token names are added as Invalid regardless of Status or
                                // bEnabledOnly, so they are never filtered out, and several of
                                // them give several Invalid entries.
                                listTokens.Add(enTokenNameValue.Invalid);
                            }
                        }
                    }
                }
            }
            else
            {
                sMultiFactorRuleValue = string.Empty;
            }

            enMultiFactorRuleValue eMultiFactorRuleValue = enMultiFactorRuleValue.Invalid;
            // Empty text, as when no policy or rule node exists, falls through to Invalid.
            if (sMultiFactorRuleValue.ToLowerInvariant() == "or")
            {
                eMultiFactorRuleValue = enMultiFactorRuleValue.OR;
            }
            else if (sMultiFactorRuleValue.ToLowerInvariant() == "and")
            {
                eMultiFactorRuleValue = enMultiFactorRuleValue.AND;
            }
            else
            {
                eMultiFactorRuleValue = enMultiFactorRuleValue.Invalid;
            }

            return (eMultiFactorRuleValue);
        }   // end of RetrieveTokenPolicy()


        /// <summary>
        /// Appends to scolDomains the names of report domains that pass two optional filters. With
        /// bActivated, the state must be Activated, ActivationInProgress or DeactivationInProgress,
        /// in exact case; with bEnabled, the status must be Enabled. Domains lacking a name, state
        /// or status are skipped, and so are empty names. Returns true once any name is added.
        /// Existing entries are kept, duplicates stay, and scolDomains must not be null when the
        /// report has a domain list.
        /// </summary>
        public bool ExtractDomains(
            ref StringCollection scolDomains,
            bool bActivated,
            bool bEnabled)
        {
            bool bLocalResult = false;

            XmlNodeList xnl = Document.SelectNodes(
                DomainXpath,
                NSMgr);
            string sValue = string.Empty;
            XmlNode xn = null;

            XmlNode xnStatus = null;
            XmlNode xnActivated = null;
            string sXpath = String.Empty;

            bool bLocalActivated = false;
            bool bLocalHpmStatusIsEnabled = false;


            if (xnl != null)
            {
                foreach (XmlNode n in xnl)
                {
                    sXpath = DomainNameFromDomainXpath;
                    xn = n.SelectSingleNode(sXpath, NSMgr);

                    sXpath = DomainActivationStateFromDomainXpath;
                    xnActivated = n.SelectSingleNode(sXpath, NSMgr);

                    sXpath = DomainStatusFromDomainXpath;
                    xnStatus = n.SelectSingleNode(sXpath, NSMgr);

                    if ((xn != null) && (xnActivated != null) && (xnStatus != null))
                    {
                        // A filter that is off simply sets its flag to true. For example,
                        // bActivated false with bEnabled true keeps every Enabled domain whatever
                        // its activation state.
                        if (bActivated)
                        {
                            if ((xnActivated.InnerText.Equals(enActivationStateValue.Activated.ToString())) ||
                                (xnActivated.InnerText.Equals(enActivationStateValue.ActivationInProgress.ToString())) ||
                                (xnActivated.InnerText.Equals(enActivationStateValue.DeactivationInProgress.ToString())))
                            {
                                bLocalActivated = true;
                            }
                            else
                            {
                                bLocalActivated = false;
                            }
                        }
                        else
                        {
                            bLocalActivated = true;
                        }

                        if (bEnabled)
                        {
                            if (xnStatus.InnerText.Equals(enStatusValue.Enabled.ToString()))
                            {
                                bLocalHpmStatusIsEnabled = true;
                            }
                            else
                            {
                                bLocalHpmStatusIsEnabled = false;
                            }
                        }
                        else
                        {
                            bLocalHpmStatusIsEnabled = true;
                        }

                        if (bLocalHpmStatusIsEnabled)
                        {
                            if (bLocalActivated)
                            {
                                sValue = xn.InnerText;
                                if ((sValue != null) && (sValue != string.Empty))
                                {
                                    scolDomains.Add(sValue);
                                    bLocalResult = true;
                                }
                            }
                        }
                    }

                }
            }
            else
            {
                // Only when SelectNodes gives null is the caller's collection replaced by null.
                scolDomains = null;
                bLocalResult = false;
            }





            return (bLocalResult);
        }   // end of ExtractDomains()


        /// <summary>
        /// Converts each report user into a CPTUser keyed by its SID, with keys compared through
        /// SecureStringComparer. Text fields go in as read-only SecureStrings; role and token
        /// values map case-insensitively to enums, with Invalid for unknown text. Afterwards, an
        /// Invalid WindowsRole is left to TrySetWindowsRole, while a known one is checked against
        /// DetermineWindowsRole and the derived role is used if they differ. Always returns true. A
        /// second user with an equal SID makes Add throw.
        /// </summary>
        public bool ExtractPtUsers(out Dictionary<SecureString, CPTUser> collection)
        {
            /// Initialize.
            collection = null;
            string sXpath = UserXpath;
            XmlNode xn = null;
            SecureString sValue = null;
            XmlNodeList xnl;
            XmlNodeList xnlLocal;
            XmlNodeList xnlDomains;
            XmlNode xnLocalData;
            XmlNode xnLocalToken;
            XmlNode xnLocalDomain;
            XmlNode xnLocalDomainDomain;
            XmlNode xnLocalDomainName;
            CPTUser cPTUser = null;
            CPTToken cptToken = null;
            CPTTokenDomain cptTokenDomain = null;
            Dictionary<SecureString, CWin32_UserAccount> collectionAdmins = null;

            xnl = Document.SelectNodes(sXpath, NSMgr);
            if (xnl != null)
            {
                // Created only when users can be listed; otherwise the out value stays null while
                // the method still returns true.
                collection = new Dictionary<SecureString, CPTUser>(new SecureStringComparer());

                foreach (XmlNode XnLocal in xnl)
                {
                    /// Create user.
                    cPTUser = new CPTUser(collectionAdmins);

                    /// Parse.
                    // SID
                    xnLocalData = XnLocal.SelectSingleNode(
                                                UserSIDFromUserXpath,
                                                NSMgr);
                    if (xnLocalData != null)
                    {
                        // The same local is reused for each field: it is made read-only, passed to
                        // the CPTUser setter and then disposed.
                        CPTConvert.StringToSecureString(xnLocalData.InnerText, ref sValue);
                        sValue.MakeReadOnly();

                        cPTUser.SidSecure = sValue;
                        sValue.Dispose();
                    }

                    //Name
                    xnLocalData = XnLocal.SelectSingleNode(
                                                UserNameFromUserXpath,
                                                NSMgr);
                    if (xnLocalData != null)
                    {
                        CPTConvert.StringToSecureString(xnLocalData.InnerText, ref sValue);
                        sValue.MakeReadOnly();

                        cPTUser.Name = sValue;
                        sValue.Dispose();
                    }

                    //Full name
                    xnLocalData = XnLocal.SelectSingleNode(
                                                UserFullNameFromUserXpath,
                                                NSMgr);
                    if (xnLocalData != null)
                    {
                        CPTConvert.StringToSecureString(xnLocalData.InnerText, ref sValue);
                        sValue.MakeReadOnly();

                        cPTUser.FullName = sValue;
                        sValue.Dispose();
                    }
                             
                    // NT Domain
                    xnLocalData = XnLocal.SelectSingleNode(
                                                UserNTDomainFromUserXpath,
                                                NSMgr);
                    if (xnLocalData != null)
                    {
                        CPTConvert.StringToSecureString(xnLocalData.InnerText, ref sValue);
                        sValue.MakeReadOnly();

                        cPTUser.NtDomain = sValue;
                        sValue.Dispose();
                    }

                    // Windows Role
                    xnLocalData = XnLocal.SelectSingleNode(
                                                UserWindowsRoleFromUserXpath,
                                                NSMgr);
                    if (xnLocalData != null)
                    {
                        // Text other than Admin or NonAdmin, in any case, gives Invalid, which
                        // sends the user through TrySetWindowsRole below.
                        if (xnLocalData.InnerText.ToLowerInvariant() == enUserType.Admin.ToString().ToLowerInvariant())
                        {
                            cPTUser.WindowsRole = enUserType.Admin;
                        }
                        else if (xnLocalData.InnerText.ToLowerInvariant() == enUserType.NonAdmin.ToString().ToLowerInvariant())
                        {
                            cPTUser.WindowsRole = enUserType.NonAdmin;
                        }
                        else
                        {
                            cPTUser.WindowsRole = enUserType.Invalid;
                        }
                    }

                    // NT Domain Role
                    xnLocalData = XnLocal.SelectSingleNode(
                                                UserNTDomainRoleFromUserXpath,
                                                NSMgr);
                    if (xnLocalData != null)
                    {
                        if (xnLocalData.InnerText.ToLowerInvariant() == enNtDomainRoleValue.Domain.ToString().ToLowerInvariant())
                        {
                            cPTUser.NtDomainRole = enNtDomainRoleValue.Domain;
                        }
                        else if (xnLocalData.InnerText.ToLowerInvariant() == enNtDomainRoleValue.Standalone.ToString().ToLowerInvariant())
                        {
                            cPTUser.NtDomainRole = enNtDomainRoleValue.Standalone;
                        }
                        else
                        {
                            cPTUser.NtDomainRole = enNtDomainRoleValue.Invalid;
                        }
                    }

                    // BIOS Role
                    xnLocalData = XnLocal.SelectSingleNode(
                                                UserBiosRoleFromUserXpath,
                                                NSMgr);
                    // BIOS role is set only for Admin or NonAdmin text; anything else leaves the
                    // CPTUser's existing value.
                    if (xnLocalData != null)
                    {
                        if (xnLocalData.InnerText.ToLowerInvariant() == enUserType.Admin.ToString().ToLowerInvariant())
                        {
                            cPTUser.BIOSRole = enUserType.Admin;
                        }
                        
                        if (xnLocalData.InnerText.ToLowerInvariant() == enUserType.NonAdmin.ToString().ToLowerInvariant())
                        {
                            cPTUser.BIOSRole = enUserType.NonAdmin;
                        }
                    }

                    /// Handle Tokens - Traversal deep.
                    /// .. Token -> Name and Domains - Traversal deep.
                    /// .. Token -> Name and Domains -> Domain -> Name and State.
                    xnlLocal = XnLocal.SelectNodes(TokenFromUserXpath, NSMgr);

                    // Every Token becomes a CPTToken, even one without a Name node. Every Domain
                    // under it becomes a CPTTokenDomain with a name and a Configured,
                    // NotConfigured or Invalid state.
                    foreach (XmlNode XmlNodeLocalToken in xnlLocal)
                    {
                        /// Parse Token name.
                        cptToken = new CPTToken();
                        xnLocalToken = XmlNodeLocalToken.SelectSingleNode(
                                            TokenNameFromTokenXpath,
                                            NSMgr);
                        if (xnLocalToken != null)
                        {
                            // Token names are compared case-insensitively with the TokenNameValue
                            // constants; unknown names map to Invalid but the token is still
                            // added.
                            if (xnLocalToken.InnerText.ToLowerInvariant() ==
                                TokenNameValue.Password.ToLowerInvariant())
                            {
                                cptToken.Name = enTokenNameValue.Password;
                            }
                            else if (xnLocalToken.InnerText.ToLowerInvariant() ==
                                        TokenNameValue.Fingerprint.ToLowerInvariant())
                            {
                                cptToken.Name = enTokenNameValue.Fingerprint;
                            }
                            else if (xnLocalToken.InnerText.ToLowerInvariant() ==
                                        TokenNameValue.JavaCard.ToLowerInvariant())
                            {
                                cptToken.Name = enTokenNameValue.JavaCard;
                            }
                            else
                            {
                                cptToken.Name = enTokenNameValue.Invalid;
                            }
                        }

                        /// Parse domain.
                        xnlDomains = XmlNodeLocalToken.SelectNodes(
                                        TokenDomainFromTokenXpath,
                                        NSMgr);

                        if (xnlDomains != null)
                        {
                            foreach (XmlNode XmlNodeLocalTokenDomain in xnlDomains)
                            {
                                cptTokenDomain = new CPTTokenDomain();

                                // Name
                                xnLocalDomain = XmlNodeLocalTokenDomain.SelectSingleNode(
                                                    DomainNameFromDomainXpath,
                                                    NSMgr);
                                if ((xnLocalDomain != null) && (cptTokenDomain != null))
                                {
                                    cptTokenDomain.Name = new CDomainValue(xnLocalDomain.InnerText);
                                }

                                // State
                                xnLocalDomainDomain = XmlNodeLocalTokenDomain.SelectSingleNode(
                                                        DomainStateFromDomainXpath,
                                                        NSMgr);
                                if ((xnLocalDomainDomain != null) && (cptTokenDomain != null))
                                {
                                    if (xnLocalDomainDomain.InnerText.ToLowerInvariant() ==
                                        enTokenStateValue.Configured.ToString().ToLowerInvariant())
                                    {
                                        cptTokenDomain.DomainTokenState = enTokenStateValue.Configured;
                                    }
                                    else if (xnLocalDomainDomain.InnerText.ToLowerInvariant() ==
                                        enTokenStateValue.NotConfigured.ToString().ToLowerInvariant())
                                    {
                                        cptTokenDomain.DomainTokenState = enTokenStateValue.NotConfigured;
                                    }
                                    else
                                    {
                                        cptTokenDomain.DomainTokenState = enTokenStateValue.Invalid;    
                                    }
                                }

                                // Add domain to cptToken.
                                if (cptTokenDomain != null)
                                {
                                    cptToken.Domains.Add(cptTokenDomain);
                                }

                            }   // end of foreach domain.
                        }

                        // Add token to cPTUser.Tokens.
                        cPTUser.Tokens.Add(cptToken);

                    }   // end of foreach token.

                    /// Do some cleanup.    
                    /// At this point, if the user didn't have administrator or 
                    /// standard user privlage in windows, then the privlage level will not
                    /// be known until the process "queries back" and derrives this.
                    if (cPTUser.WindowsRole == enUserType.Invalid)
                    {
                        // Only users whose reported role was unknown reach TrySetWindowsRole, and
                        // its outcome is not checked here.
                        cPTUser.TrySetWindowsRole();
                    }
                    else
                    {
                        // DetermineWindowsRole returns NonAdmin for any SID missing from the
                        // shared admin dictionary. A reported Admin therefore becomes NonAdmin
                        // whenever that dictionary is null or lacks the SID. Both log lines write
                        // the domain and name as plain text.
                        string s = new String(CPTConvert.SecureStringToUnicodeCharArray(cPTUser.SidSecure));
                        enUserType eUserTypeOutput = cPTUser.WindowsRole;
                        enUserType eUserTypeNew = DetermineWindowsRole(s);
                        CPTLog cptLog = CPTLog.GetLog();
                        cptLog.LogInformationMessage(GetType().ToString(), "ExtractPTUsers", "eUserType for User, " + 
                                                     new String(CPTConvert.SecureStringToUnicodeCharArray(cPTUser.NtDomain)) + "\\" +
                                                     new String(CPTConvert.SecureStringToUnicodeCharArray(cPTUser.Name)) + 
                                                     ", == " + eUserTypeOutput.ToString());
                        cptLog.LogInformationMessage(GetType().ToString(), "ExtractPTUsers", "eNewUserType for User, " + 
                                                     new String(CPTConvert.SecureStringToUnicodeCharArray(cPTUser.NtDomain)) + "\\" +
                                                     new String(CPTConvert.SecureStringToUnicodeCharArray(cPTUser.Name)) + 
                                                     ", == " + eUserTypeNew.ToString());
                        if (eUserTypeNew != eUserTypeOutput)
                        {
                            cPTUser.WindowsRole = eUserTypeNew;
                        }
                    } 

                    // The key is the SID SecureString held by the user object, compared with the
                    // dictionary's SecureStringComparer.
                    collection.Add(cPTUser.SidSecure, cPTUser);

                }    // end of foreach User in Xml Document.

            }   // end of if xmlNodeList != null

            return (true);
        }   // end of ExtractPtUsers()



        #region CXmlBase extended functions
        /// <summary>
        /// All five AddSchema overloads throw, so callers cannot add schemas to this type. Its own
        /// two schemas are added during construction through base.AddSchema, which bypasses these
        /// overrides.
        /// </summary>
        public override void AddSchema(XmlDocument xsd)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHPM_GetOutput() derived from " +
                                          "XmlBase(). Instantiate XmlBase() instead");
        }


        public override void AddSchema(XmlReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHPM_GetOutput() derived from " +
                                          "XmlBase(). Instantiate XmlBase() instead");
        }


        public override void AddSchema(Stream xsdStream)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHPM_GetOutput() derived from " +
                                          "XmlBase(). Instantiate XmlBase() instead");
        }


        public override void AddSchema(string xsdString)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHPM_GetOutput() derived from " +
                                          "XmlBase(). Instantiate XmlBase() instead");
        }


        public override void AddSchema(TextReader xsdReader)
        {
            throw new ChpqXmlException("Invalid to AddSchema() to CHPM_GetOutput() derived from " +
                                          "XmlBase(). Instantiate XmlBase() instead");
        }
        #endregion
        #endregion // Public Functions

    }   // end of CHPM_GetOutput
}   // end of namespace
