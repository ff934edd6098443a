/*
 * Runs host-service commands from a fixed command set behind a COM-visible class. Each public Get
 * or Set call packs its arguments into a CHostServicesData record and stores it in a static table
 * under a fresh GUID. CallDo then runs Do, either inline or on a short-lived STA thread that is
 * joined. Do dispatches to Get2 or Set2, writes the outcome back into the same record, and the
 * public method copies it to its out parameters and removes the entry. The GetB and SetB wrappers
 * turn those results into a bool and an XmlDocument. One named system mutex, shared by all
 * instances, is created with explicit access rules.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using AlleLio.GalraRo;
using AlleLio.GalraRo.Xml;
using AlleLio.PTLog;
using AlleLio.PTPolicy;
using ZenviRen.GalraRo.NET;
using ZenviRen.GalraRo.NET.BIOS;

namespace ZenviRen
{
    /// <summary>
    /// The fixed Guid attribute pins the identity COM uses for this class, so it has to stay the
    /// same across builds for existing registrations to keep resolving.
    /// </summary>
    [Guid("95D303E0-E140-499D-9FE6-138FF17410D0")]
    public class CHostServices : IZenviRen
    {
        /// <summary>
        /// Because the mutex is named, every Mutex created with this same name in any process on
        /// the machine refers to one operating-system object, so the name has to stay unchanged for
        /// them to coordinate.
        /// </summary>
        private const string m_sMutexName = @"{67967742-E3F5-4b01-BB3E-2F900AFAEE10}Mutex";
        /// <summary>
        /// Static table of in-flight commands keyed by per-call GUID strings. Each entry lives only
        /// from the start of one Get or Set call until that call reads its result back. Every
        /// access goes through m_opsLock, and volatile makes the null check in Get and Set see the
        /// table the constructor assigned.
        /// </summary>
        private static volatile Dictionary<string, CHostServicesData> m_opsDict;
        /// <summary>
        /// Guards every read and write of the shared operation table.
        /// </summary>
        private static readonly object m_opsLock = new object();
        /// <summary>
        /// Out value of the Mutex constructor: true when that call created the operating-system
        /// mutex, false when it opened one that already existed under the same name.
        /// </summary>
        private static bool m_bNewMutexCreated;
        /// <summary>
        /// Shared by all instances and created by the first constructor that finds it null. It
        /// stays null when creation threw, which makes IsWizardRunning report false without
        /// waiting.
        /// </summary>
        private static Mutex m_mutex;

        /// <summary>
        /// Global policy fetched once per instance. bIsSavingXMLAllowed is copied from it at
        /// construction, so a policy change made later is not seen by an existing instance.
        /// </summary>
        private CPTPolicy cPTPolicy;
        private bool bIsSavingXMLAllowed;
        private StringDictionary m_dictPtHostExes;
        /// <summary>
        /// May be null. Every logging helper checks for null, so the class works without a log.
        /// m_LogggingLocation is filled only when a log exists.
        /// </summary>
        private CPTLog m_Log;
        private string m_LogggingLocation = string.Empty;

        #region Constructor

        /// <summary>
        /// Each instance gets its own policy and log state, but it joins the shared operation table
        /// and mutex. The table is created under the lock. The mutex is created in a try block, so
        /// a failure there, including one while building its access rules, leaves m_mutex null
        /// instead of failing construction.
        /// </summary>
        public CHostServices()
        {
            cPTPolicy = CPTPolicy.GetPolicy(CPTPolicy.enPolicyType.Global);
            bIsSavingXMLAllowed = cPTPolicy.BIsSavingXMLEnabled;
            m_dictPtHostExes = PTSignedFiles.PTHostExes;

            m_Log = CPTLog.GetLog();
            if (m_Log != null)
            {
                // Only called with a log present. Without one the location stays empty, and the
                // XML save paths used later then start directly with a backslash.
                CPTLog.SetLoggingLocation(ref m_LogggingLocation);
            }
            // The check-then-assign is guarded, so instances constructed at the same moment
            // share one table.
            lock (m_opsLock)
            {
                if (m_opsDict == null)
                {
                    m_opsDict = new Dictionary<string, CHostServicesData>();
                }
            }
            try
            {
                if (m_mutex == null)
                {
                    LogInformationMessage(this.GetType().ToString(), "CHostServices()", "m_mutex is null. creatting new instance.");
                    // initiallyOwned is false, so creating the mutex does not take ownership.
                    // IsWizardRunning takes ownership later with WaitOne. MutexRightsToApply is
                    // evaluated inside this try, so a failing account translation is also caught
                    // below.
                    m_mutex = new Mutex(false, m_sMutexName, out m_bNewMutexCreated, MutexRightsToApply);

                    if (m_mutex != null)
                    {
                        LogInformationMessage(this.GetType().ToString(), "CHostServices()", "m_mutex created new instance successfully.");
                    }
                }
            }
            catch (Exception e)
            {
                LogErrorMessage(this.GetType().ToString(), "CHostServices()", "Exception creating Mutex: " + ChpqException.GetMessages(e));
                // Reset explicitly so that a half-finished creation never leaves a usable-looking
                // mutex behind.
                m_mutex = null;
            }
        }

        #endregion Constructor

        #region Interface Get Methods

        /// <summary>
        /// Method to handle interface Get calls
        /// </summary>
        /// <param name="eCommand"></param>
        /// <param name="ovarInput"></param>
        /// <param name="ovarOutput"></param>
        /// <param name="iResult"></param>
        /// <param name="pbstrError"></param>
        /// <param name="ovarReserved"></param>
        /// <param name="opvarReserved"></param>
        /// <returns></returns>
        public int Get(enHS_GET_CMD eCommand, object ovarInput, out object ovarOutput, out int iResult, out string pbstrError, object ovarReserved, out object opvarReserved)
        {
            // C# requires every out parameter to be assigned before the method returns. These
            // defaults also seed the record, so a command that never runs reports E_UNEXPECTED
            // with an empty error.
            ovarOutput = null;
            iResult = (int)HpqMSRCode.E_UNEXPECTED;
            pbstrError = "";
            opvarReserved = null;

            // The record is a reference object that Do changes in place. Together with its GUID
            // key, it is the only channel between this call and the thread that does the work.
            CHostServicesData ocData = new CHostServicesData();

            ocData.eGetCommand = eCommand;
            ocData.iResult = iResult;
            ocData.opvarReserved = opvarReserved;
            ocData.ovarInput = ovarInput;
            ocData.ovarOutput = ovarOutput;
            ocData.ovarReserved = ovarReserved;
            ocData.pbstrError = pbstrError;
            ocData.eCommandType = eCommandType.GET;

            string newGuid = string.Empty;

            // When the table is null no work runs, and the method returns the record's untouched
            // iReturn, which is the int default 0.
            if (m_opsDict != null)
            {
                // A new GUID per call keeps concurrent calls from different threads or instances
                // from overwriting each other's entries in the shared table.
                newGuid = Guid.NewGuid().ToString();

                lock (m_opsLock) { m_opsDict[newGuid] = ocData; }

                // CallDo returns only after Do has finished, either run inline or joined on its
                // thread. That ordering is what makes the read-back below see the final result.
                CallDo(newGuid);

                // Read back under the lock. Do wrote the same object, or an error-filled copy of
                // it, back under this key before CallDo returned.
                lock (m_opsLock) { ocData = m_opsDict[newGuid]; }
                eCommand = ocData.eGetCommand;
                iResult = ocData.iResult;
                opvarReserved = ocData.opvarReserved;
                ovarInput = ocData.ovarInput;
                ovarOutput = ocData.ovarOutput;
                ovarReserved = ocData.ovarReserved;
                pbstrError = ocData.pbstrError;
                int iReturn = ocData.iReturn;
                // Removing the entry keeps the static table from growing with every call. The key
                // is unique to this call, so no other call is affected.
                lock (m_opsLock) { m_opsDict.Remove(newGuid); }
            }

            // Get2 always returns S_OK when it completes. If Do caught an exception, iReturn was
            // never assigned and keeps its default, while iResult carries Unhandled_Exception.
            return ocData.iReturn;
        }

        /// <summary>
        /// Worker body for both the inline and the threaded path. oData is the GUID key, and
        /// eCommandType picks Get2 or Set2. Every exception is caught here and turned into iResult
        /// and pbstrError on the record, so nothing propagates to the joining caller.
        /// </summary>
        private void Do(object oData)
        {
            string sGuid = string.Empty;
            bool bAbortCaught = false;
            string sAbortMsg = string.Empty;
            CHostServicesData ocData = null;

            try
            {
                sGuid = (string)oData;
                lock (m_opsLock) { ocData = m_opsDict[sGuid]; }
                if (ocData.eCommandType == eCommandType.GET)
                {
                    // The out arguments are fields of the shared record, so Get2 writes its
                    // results straight into the object the caller will read.
                    ocData.iReturn = Get2(ocData.eGetCommand, ocData.ovarInput, out ocData.ovarOutput, out ocData.iResult, out ocData.pbstrError, ocData.ovarReserved, out ocData.opvarReserved);
                }
                else
                {
                    ocData.iReturn = Set2(ocData.eSetCommand, ocData.ovarInput, out ocData.ovarOutput, out ocData.iResult, out ocData.pbstrError, ocData.ovarReserved, out ocData.opvarReserved);
                }

                // Writes the reference back under the lock. The object was already changed in
                // place, but the write keeps the entry current when the table is read.
                lock (m_opsLock) { m_opsDict[sGuid] = ocData; }
            }
            catch (ThreadAbortException taexc)
            {
                // ResetAbort cancels the pending abort. Without it the runtime would re-raise the
                // ThreadAbortException at the end of this catch block. The abort is instead
                // reported like any other failure.
                System.Threading.Thread.ResetAbort();
                bAbortCaught = true;
                sAbortMsg = "Thread is aborting: " + ChpqException.GetMessages(taexc);
                LogWarningMessage(typeof(CHostServices).ToString(), "Do()", sAbortMsg);
            }
            catch (AccessViolationException ave)
            {
                bAbortCaught = true;
                sAbortMsg = "AccessViolationException: " + ChpqException.GetMessages(ave);
                LogErrorMessage(typeof(CHostServices).ToString(), "Do()", sAbortMsg);
            }
            catch (System.Exception exc)
            {
                bAbortCaught = true;
                sAbortMsg = "Exception: " + ChpqException.GetMessages(exc);
                LogErrorMessage(typeof(CHostServices).ToString(), "Do()", sAbortMsg);
            }
            finally
            {
                // ocData is null when the failure came before the table lookup, for example when
                // oData was not a string. In that case nothing can be written, and the caller gets
                // the defaults it stored.
                if (bAbortCaught && ocData != null)
                {
                    ocData.iResult = (int)Hpq_Err_Code.Unhandled_Exception;
                    ocData.pbstrError = sAbortMsg;

                    // The empty catch keeps a failing write-back from raising a new exception out
                    // of the finally block.
                    try
                    {
                        lock (m_opsLock) { m_opsDict[sGuid] = ocData; }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// IsBackground keeps this thread from holding the process open. The STA apartment state
        /// must be set before Start, and it gives the command code a single-threaded apartment
        /// whatever the caller's apartment is. The name embeds the delegate's ToString text for
        /// diagnostics.
        /// </summary>
        private Thread StartThread(System.Threading.ParameterizedThreadStart start, string data)
        {
            Thread tempThread = new Thread(start);
            tempThread.Name = "StartThread(" + ((start == null) ? "null" : start.ToString()) + ")";
            tempThread.IsBackground = true;
            tempThread.SetApartmentState(System.Threading.ApartmentState.STA);
            tempThread.Start(data);

            return tempThread;
        }

        /// <summary>
        /// Runs one Get command. The return value is S_OK whenever the method completes, and the
        /// real outcome travels in iResult and pbstrError. Each case that catches exceptions first
        /// rethrows ThreadAbortException so that Do, not the case, handles an abort.
        /// </summary>
        private int Get2(enHS_GET_CMD eCommand, object ovarInput, out object ovarOutput, out int iResult, out string pbstrError, object ovarReserved, out object opvarReserved)
        {
            if (m_Log != null)
            {
                // Logs the apartment and thread details of the thread running the command, which
                // shows whether the inline or the STA thread path was taken.
                LogInformationMessage(this.GetType().ToString(), "Get", "Thread information at construction: " + ThreadData);
            }
            LogTraceInMessage(this.GetType().ToString(), "Get", "Started " + eCommand.ToString());

            ovarOutput = null;
            iResult = (int)HpqMSRCode.E_UNEXPECTED;
            pbstrError = "";
            opvarReserved = null;

            try
            {
                switch (eCommand)
                {
                    case enHS_GET_CMD.eGET_HOST_STATUS:
                        {
                            try
                            {
                                // Success is set first, so only an exception in the steps below
                                // changes the result. A failed optional save does not.
                                iResult = (int)HpqMSRCode.E_SUCCESS;

                                // The resource supplies the XML skeleton. The Status entries below
                                // are appended to its root element, so the resource must hold a
                                // document with a root element.
                                string sHostStatusOutput = AlleLio.ZenviRen.Properties.Resources.HS_GetHostStatusOutput;

                                XmlDocument myXmlDoc = null;
                                myXmlDoc = new XmlDocument();
                                {
                                    myXmlDoc.LoadXml(sHostStatusOutput);
                                    if (myXmlDoc != null)
                                    {
                                        string sHostFolderPath = string.Empty;
                                        // The version file is looked up in a fixed folder under
                                        // the ProgramFiles environment folder.
                                        sHostFolderPath = System.Environment.GetEnvironmentVariable("ProgramFiles") + @"\IXVEVO\IXVEVO ProtectTools Security Manager";

                                        ChpqFileVersion myFilever = new ChpqFileVersion();

                                        string sHostVersion = myFilever.hpqGetVersion(sHostFolderPath + @"\hstver.exe");
                                        AddStatusNameValueType(myXmlDoc, sHostVersion, "HostVersion", "string");

                                        string sHostDisplayVersion = myFilever.hpqGetDisplayVersion(sHostFolderPath + @"\hstver.exe");
                                        AddStatusNameValueType(myXmlDoc, sHostDisplayVersion, "HostDisplayVersion", "string");

                                        // Presence of any process with the name gives "1",
                                        // otherwise "0". For example, two PTHOST processes running
                                        // still report HostRunning as "1" with type int16.
                                        Process[] processModuleListForPTHST = Process.GetProcessesByName("PTHOST");
                                        if (processModuleListForPTHST.GetLength(0) != 0)
                                        {
                                            AddStatusNameValueType(myXmlDoc, "1", "HostRunning", "int16");
                                        }
                                        else
                                        {
                                            AddStatusNameValueType(myXmlDoc, "0", "HostRunning", "int16");
                                        }

                                        Process[] processModuleListForPTHSTTR = Process.GetProcessesByName("PTHOSTTR");
                                        if (processModuleListForPTHSTTR.GetLength(0) != 0)
                                        {
                                            AddStatusNameValueType(myXmlDoc, "1", "HostTrayIconRunning", "int16");
                                        }
                                        else
                                        {
                                            AddStatusNameValueType(myXmlDoc, "0", "HostTrayIconRunning", "int16");
                                        }

                                        // The output is captured before the optional save, so a
                                        // save failure cannot change what the caller receives.
                                        ovarOutput = myXmlDoc.OuterXml;

                                        if (bIsSavingXMLAllowed)
                                        {
                                            try
                                            {
                                                // The copy goes under the logging location only when
                                                // the global policy allows saving XML. Its
                                                // exceptions are logged and swallowed.
                                                myXmlDoc.Save(m_LogggingLocation + @"\HS_GetHostStatusOutput.XML");
                                            }
                                            catch (Exception e)
                                            {
                                                LogErrorMessage(this.GetType().ToString(), "CallActiveAuthentication()", "Exception saving " + m_LogggingLocation + "HS_GetHostStatusOutput.XML: " + ChpqException.GetMessages(e));
                                            }
                                        }
                                    }
                                }
                            }
                            catch (ThreadAbortException)
                            {
                                throw;
                            }
                            catch (Exception e)
                            {
                                iResult = (int)Hpq_Err_Code.Unhandled_Exception;
                                LogErrorMessage(this.GetType().ToString(), "Get", "Exception occurred: " + ChpqException.GetMessages(e));
                                // After an exception iResult holds Unhandled_Exception and
                                // pbstrError stays empty; the message only goes to the log.
                                break;
                            }
                            break;
                        }
                    case enHS_GET_CMD.eGET_HOST_POLICY:
                        {
                            // Here ovarInput is the policy name. An exception thrown by
                            // GetHostPolicy has no catch in this case and reaches the general
                            // catch at the end of Get2.
                            GetHostPolicy(ovarInput, ref ovarOutput, ref iResult, ovarReserved);
                            break;
                        }
                    case enHS_GET_CMD.eGET_HOST_SETTINGS:
                        {
                            GetHostSettings(eCommand, ref ovarOutput, ref iResult, ref pbstrError);
                            break;
                        }
                    case enHS_GET_CMD.eGET_HOST_CAPABILITIES:
                        {
                            // Only ChpqException is caught in this case. Any other exception from
                            // building the capabilities reaches the general catch of Get2 with the
                            // "A General Get Exception" prefix.
                            CHostCapabilities myHostCaps = null;
                            try
                            {
                                myHostCaps = new CHostCapabilities();
                                if (myHostCaps != null)
                                {
                                    ovarOutput = myHostCaps.Document.OuterXml;
                                    iResult = (int)HpqMSRCode.E_SUCCESS;
                                }
                                else
                                {
                                    iResult = (int)Hpq_Err_Code.COM_Get_Set_Unavailable;
                                }
                            }
                            catch (ThreadAbortException)
                            {
                                throw;
                            }
                            catch (ChpqException cpqexc)
                            {
                                iResult = (int)Hpq_Err_Code.Unhandled_Exception;
                                pbstrError = ChpqException.GetMessages(cpqexc);
                                LogErrorMessage(this.GetType().ToString(), "Get", pbstrError);
                            }
                            break;
                        }
                    case enHS_GET_CMD.eGET_VERIFY_PT_USER_IN_BIOS:
                        {
                            try
                            {
                                CBiosWmi biosWmi = new CBiosWmi();

                                if (biosWmi != null)
                                {
                                    uint iValue = 0;
                                    LogInformationMessage(this.GetType().ToString(), "Get", "User PT User " + ((ovarInput == null) ? "null" : (string)ovarInput));
                                    // The input must be a string or null, and any other type
                                    // throws InvalidCastException, which becomes
                                    // Unhandled_Exception below. The verification code goes
                                    // straight into iResult, and the value it fills is returned
                                    // only on success.
                                    iResult = (int)biosWmi.VerifyPTUser((string)ovarInput, ref iValue);
                                    if (iResult == (int)HpqMSRCode.E_SUCCESS)
                                    {
                                        ovarOutput = iValue;
                                    }
                                }
                            }
                            catch (ThreadAbortException)
                            {
                                throw;
                            }
                            catch (Exception e)
                            {
                                iResult = (int)Hpq_Err_Code.Unhandled_Exception;
                                pbstrError = "Exception: " + ChpqException.GetMessages(e);
                            }
                            break;
                        }
                    case enHS_GET_CMD.eGET_TOKEN_POLICY_INFO:
                        {
                            // The template resource is the default answer. It is returned
                            // unchanged whenever the policy read fails, in that case with the
                            // failing iResult.
                            ovarOutput = AlleLio.ZenviRen.Properties.Resources.HS_GetTokenPolicyInfoOutput;
                            iResult = (int)HpqMSRCode.E_UNEXPECTED;

                            try
                            {
                                LogTraceInMessage(this.GetType().ToString(), "Get", "Started eGET_TOKEN_POLICY_INFO case");
                                XmlDocument policyXML = new XmlDocument();
                                CPTHostPolicyManager policyManager = new CPTHostPolicyManager();
                                if (policyManager != null)
                                {
                                    iResult = (int)HpqMSRCode.E_UNEXPECTED; ;
                                    policyManager.Get(enHPM_GET_CMD.eDPM_GET_ALL_POLICIES, null, ref policyXML, ref iResult, ref pbstrError);

                                    // The ModifyPolicy flag is switched to Yes only when all
                                    // policies were read successfully and none of their domains
                                    // has Enabled status. For example, if every domain shows
                                    // Disabled, "<ModifyPolicy>No</ModifyPolicy>" in the template
                                    // becomes Yes; if one domain shows Enabled, the template stays
                                    // unchanged.
                                    if (iResult == (int)HpqMSRCode.E_SUCCESS && !IsAnyDomainEnabled(policyXML))
                                    {
                                        // A plain text replacement, so it matches only that exact
                                        // element spelling with no spaces or attributes.
                                        ovarOutput = ovarOutput.ToString().Replace("<ModifyPolicy>No</ModifyPolicy>", "<ModifyPolicy>Yes</ModifyPolicy>");
                                    }
                                }
                                else
                                {
                                    iResult = (int)Hpq_Err_Code.COM_Get_Set_Unavailable;
                                    pbstrError = "Unable to communicate with Host Policy Manager";
                                }
                                LogTraceOutMessage(this.GetType().ToString(), "Get", "Finished eGET_TOKEN_POLICY_INFO case");
                            }
                            catch (ThreadAbortException)
                            {
                                throw;
                            }
                            catch (Exception exc)
                            {
                                iResult = (int)Hpq_Err_Code.Unhandled_Exception;
                                pbstrError = "Exception: " + ChpqException.GetMessages(exc);
                            }
                            break;
                        }
                    case enHS_GET_CMD.eGET_ALL_POLICIES:
                        {
                            try
                            {
                                LogTraceInMessage(this.GetType().ToString(), "Get", "Started eGET_ALL_POLICIES case");
                                XmlDocument policyXML = new XmlDocument();
                                CPTHostPolicyManager policyManager = null;
                                policyManager = new CPTHostPolicyManager();
                                if (policyManager != null)
                                {
                                    iResult = (int)HpqMSRCode.E_UNEXPECTED; ;
                                    // The policy manager writes the result code and error text
                                    // through the ref arguments. The XML is returned only when
                                    // that code is E_SUCCESS.
                                    policyManager.Get(enHPM_GET_CMD.eGET_ALL_POLICIES, null, ref policyXML, ref iResult, ref pbstrError);
                                    if (iResult == (int)HpqMSRCode.E_SUCCESS)
                                    {
                                        ovarOutput = policyXML.OuterXml;
                                    }
                                }
                                else
                                {
                                    iResult = (int)Hpq_Err_Code.COM_Get_Set_Unavailable;
                                    pbstrError = "Unable to communicate with Host Policy Manager";
                                }
                                LogTraceOutMessage(this.GetType().ToString(), "Get", "Finished eGET_ALL_POLICIES case");
                            }
                            catch (ThreadAbortException)
                            {
                                throw;
                            }
                            catch (Exception exc)
                            {
                                iResult = (int)Hpq_Err_Code.Unhandled_Exception;
                                pbstrError = "Exception: " + ChpqException.GetMessages(exc);
                            }
                            break;
                        }
                    case enHS_GET_CMD.eGET_EVAL_COPY_PREFIX:
                        {
                            try
                            {
                                // The input must be a string or null. The output is the prefix
                                // string, while iResult reports which copy kind was detected
                                // instead of a plain success code.
                                string pbstrParam = (string)ovarInput;
                                string sPrefix = CPTObject.EvalPrefix(pbstrParam);
                                ovarOutput = sPrefix;

                                enPtCopy ePtCopy = CPTObject.EvalCopy;

                                switch (ePtCopy)
                                {
                                    case enPtCopy.ShippingCopy:
                                        {
                                            iResult = (int)Hpq_Err_Code.Shipping_Copy;
                                            break;
                                        }
                                    case enPtCopy.EvaluationCopy:
                                        {
                                            iResult = (int)Hpq_Err_Code.Evaluation_Copy;
                                            break;
                                        }
                                    case enPtCopy.InternalCopy:
                                        {
                                            iResult = (int)Hpq_Err_Code.Internal_Copy;
                                            break;
                                        }
                                    // Any enPtCopy value not listed above maps to Authorized_Copy.
                                    default:
                                        {
                                            iResult = (int)Hpq_Err_Code.Authorized_Copy;
                                            break;
                                        }
                                }

                                pbstrError = string.Empty;
                            }
                            catch (Exception exc)
                            {
                                iResult = (int)Hpq_Err_Code.Unhandled_Exception;
                                pbstrError = "Exception: " + ChpqException.GetMessages(exc);
                            }
                            break;
                        }
                    case enHS_GET_CMD.eGET_CHECK_BIOS_SECURITY_KEYS:
                        {
                            // The BIOS key check runs only when the authentication capability is
                            // present. Without it the command reports success and checks nothing.
                            // This case has no inner try, so an exception from CheckBios goes to
                            // the general catch.
                            if (CPTObject.AuthNextCapability)
                            {
                                bool bKeysAreInSync = CBiosCommunication.CheckBios(m_Log, true);
                                if (bKeysAreInSync == false)
                                {
                                    iResult = (int)Hpq_Err_Code.Bios_Security_Keys_Out_Of_Sync;
                                    pbstrError = "BIOS Security keys are out of sync.";
                                    break;
                                }
                                else
                                {
                                    iResult = (int)HpqMSRCode.E_SUCCESS;
                                    pbstrError = string.Empty;
                                    break;
                                }
                            }
                            else
                            {
                                iResult = (int)HpqMSRCode.E_SUCCESS;
                                pbstrError = string.Empty;
                                break;
                            }
                        }
                    // eGET_HOST_FILE_LIST is grouped with default on purpose, so it is rejected
                    // with E_INVALIDARG just like an unknown command.
                    case enHS_GET_CMD.eGET_HOST_FILE_LIST:
                    default:
                        {
                            iResult = (int)HpqMSRCode.E_INVALIDARG;
                            pbstrError = "Case mismatch: Invalid Command";
                            LogErrorMessage(this.GetType().ToString(), "Get", pbstrError);
                            break;
                        }
                }
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception exc)
            {
                iResult = (int)Hpq_Err_Code.Unhandled_Exception;
                pbstrError = "A General Get Exception" + ChpqException.GetMessages(exc);
                LogErrorMessage(this.GetType().ToString(), "Get", pbstrError);
            }

            LogTraceOutMessage(this.GetType().ToString(), "Get", "Completed with: " + iResult.ToString("X"));
            // Returning S_OK even after failures separates transport success from command success.
            // GetB and SetB check both values.
            return (int)HpqMSRCode.S_OK;
        }

        /// <summary>
        /// Returns true as soon as one Domain element under SystemPolicy, DomainPolicy and Domains
        /// has a Status child whose text equals the Enabled enum name, ignoring case. Domains
        /// without a Status child are skipped, and an empty list gives false.
        /// </summary>
        private bool IsAnyDomainEnabled(XmlDocument xDoc)
        {
            LogTraceInMessage(this.GetType().ToString(), "IsAnyDomainEnabled", "Started");

            bool bAnyDomainEnabled = false;

            CXmlBase cXmlDoc = new CXmlBase(xDoc);

            XmlNode docElem = xDoc.DocumentElement;

            // Each path step is formed through cXmlDoc.pt so the query can be resolved against
            // cXmlDoc.NSMgr. DomainPolicy and Domains carry their trailing slash inside the pt
            // argument, so the steps join without extra separators.
            string sPolicyDataDomainsXPath = "//" + cXmlDoc.pt(enNodes.SystemPolicy.ToString()) +
            "/" + cXmlDoc.pt(enNodes.DomainPolicy + "/") +
            cXmlDoc.pt(enNodes.Domains + "/") +
            cXmlDoc.pt(enNodes.Domain.ToString());

            XmlNodeList domainList = docElem.SelectNodes(sPolicyDataDomainsXPath, cXmlDoc.NSMgr);
            string sStatusXPath = cXmlDoc.pt(enNodes.Status.ToString());
            if (domainList != null)
            {
                foreach (XmlNode domElem in domainList)
                {
                    XmlNode statusNode = domElem.SelectSingleNode(sStatusXPath, cXmlDoc.NSMgr);
                    if (statusNode != null)
                    {
                        LogInformationMessage(typeof(CHostServices).ToString(), "IsAnyDomainEnabled", "Domain: " + domElem + "Status: " + statusNode.InnerText);

                        // Both sides are lower-cased with the invariant culture, so "ENABLED",
                        // "Enabled" and "enabled" all match, while surrounding whitespace in the
                        // text does not.
                        if (statusNode.InnerText.ToLowerInvariant() == enStatusValue.Enabled.ToString().ToLowerInvariant())
                        {
                            bAnyDomainEnabled = true;
                            break;
                        }
                    }
                }
            }

            LogTraceOutMessage(typeof(CHostServices).ToString(), "IsAnyDomainEnabled", "Completed with " + bAnyDomainEnabled.ToString());

            return bAnyDomainEnabled;
        }
        /// <summary>
        /// Appends one Status element with Name, Value and Type children, in that order, to the
        /// document root, all in the document's default namespace. For example, ("1",
        /// "HostRunning", "int16") adds Status with Name HostRunning, Value 1 and Type int16. The
        /// document must already have a root element.
        /// </summary>
        static void AddStatusNameValueType(XmlDocument xmlDoc, string sValue, string sName, string sType)
        {
            CXmlBase cXmlDoc = new CXmlBase(xmlDoc);

            XmlNode statusNode = xmlDoc.CreateNode(XmlNodeType.Element, "Status", cXmlDoc.DefaultNamespace);
            XmlNode nameNode = xmlDoc.CreateNode(XmlNodeType.Element, "Name", cXmlDoc.DefaultNamespace);
            nameNode.InnerText = sName;
            XmlNode valueNode = xmlDoc.CreateNode(XmlNodeType.Element, "Value", cXmlDoc.DefaultNamespace);
            valueNode.InnerText = sValue;
            XmlNode typeNode = xmlDoc.CreateNode(XmlNodeType.Element, "Type", cXmlDoc.DefaultNamespace);
            typeNode.InnerText = sType;

            statusNode.AppendChild(nameNode);
            statusNode.AppendChild(valueNode);
            statusNode.AppendChild(typeNode);

            xmlDoc.DocumentElement.AppendChild(statusNode);
        }
        /// <summary>
        /// Reads one global policy by name into iResult. The policy data itself is copied to
        /// sPolicyData.
        /// </summary>
        private void GetHostPolicy(object sPolicyName, ref object sPolicyData, ref int iResult, object ovarLocation)
        {
            LogTraceInMessage(this.GetType().ToString(), "GetHostPolicy", "Started");

            // A fresh Global policy object is fetched for each call, not the one cached at
            // construction.
            CPTPolicy policy = CPTPolicy.GetPolicy(CPTPolicy.enPolicyType.Global);

            // A null policy name throws NullReferenceException here. Get2's general catch then
            // reports it.
            string sStringPolicyName = sPolicyName.ToString();

            object obPolicyData = null;
            string sSettingsResponse = null;
            string sLocResponse = null;
            string sSettingsReqXml = null;
            string sSettingsRespXml = null;

            // The policy's own return code becomes iResult directly. The response and request
            // strings it also returns are discarded; only the policy data is passed on.
            iResult = policy.Get(sStringPolicyName, out obPolicyData, out sSettingsResponse, out sSettingsReqXml, out sSettingsRespXml, out sLocResponse);
            sPolicyData = obPolicyData;

            LogTraceOutMessage(this.GetType().ToString(), "GetHostPolicy", "Completed");
        }

        /// <summary>
        /// Returns the settings resource after parsing it as XML, so a resource that does not parse
        /// fails the command instead of returning raw text. Success is set before the optional
        /// save, so a save failure only gets logged.
        /// </summary>
        private void GetHostSettings(enHS_GET_CMD eCommand, ref object ovarOutput, ref int iResult, ref string pbstrError)
        {
            try
            {
                string sHostSettingsOutput = AlleLio.ZenviRen.Properties.Resources.HS_GetHostSettingsOutput;

                XmlDocument GetHostSettingsDoc = new XmlDocument();
                GetHostSettingsDoc.LoadXml(sHostSettingsOutput);

                ovarOutput = GetHostSettingsDoc.InnerXml;

                iResult = (int)HpqMSRCode.E_SUCCESS;

                if (bIsSavingXMLAllowed)
                {
                    try
                    {
                        GetHostSettingsDoc.Save(m_LogggingLocation + @"\HS_GetHostSettingsOutput.XML");
                    }
                    catch (Exception e)
                    {
                        LogErrorMessage(this.GetType().ToString(), "CallActiveAuthentication()", "Exception saving " + m_LogggingLocation + "HS_GetHostSettingsOutput.XML: " + ChpqException.GetMessages(e));
                    }
                }
            }
            catch (Exception exc)
            {
                // On an exception the result is the literal code 22, not one of the named codes
                // used elsewhere, and the command name is appended to the error text.
                iResult = 22;
                pbstrError = "ZenviRen Exception: " + ChpqException.GetMessages(exc) + " " + eCommand.ToString();
                LogErrorMessage(this.GetType().ToString(), "Get", pbstrError);
            }
        }

        /// <summary>
        /// Builds a multi-line description of the current thread for the trace log. If reading a
        /// property throws, the text gathered so far is logged with the error and also returned.
        /// </summary>
        private string ThreadData
        {
            get
            {
                Thread thisThread = System.Threading.Thread.CurrentThread;
                String data = String.Empty;

                try
                {
                    if (thisThread != null)
                    {
                        data += "ApartmentState == ApartmentState." + thisThread.GetApartmentState().ToString() + "\n";
                        if (thisThread.ExecutionContext != null)
                        {
                            data += "ExecutionContext == " + thisThread.ExecutionContext.ToString() + "\n";
                        }
                        data += "IsBackground == " + thisThread.IsBackground.ToString() + "\n";
                        data += "IsThreadPoolThread == " + thisThread.IsThreadPoolThread.ToString() + "\n";
                        data += "ManagedThreadId == " + thisThread.ManagedThreadId.ToString() + "\n";
                        if (thisThread.Name == null)
                        {
                            data += "Name == null" + "\n";
                        }
                        else
                        {
                            data += "Name == " + thisThread.Name.ToString() + "\n";
                        }
                        data += "Priority == " + thisThread.Priority.ToString() + "\n";
                        data += "ThreadState == " + thisThread.ThreadState.ToString() + "\n";
                    }
                }
                catch (Exception e)
                {
                    if (m_Log != null)
                    {
                        LogErrorMessage(this.GetType().ToString(), "ThreadData poperty", "Exception: " + ChpqException.GetMessages(e) + "  " + data);
                    }
                }
                return data;
            }
        }
        #endregion Interface Get Methods

        #region Interface Set Methods

        /// <summary>
        /// Method to handle interface Set calls
        /// </summary>
        /// <param name="eCommand"></param>
        /// <param name="ovarInput"></param>
        /// <param name="ovarOutput"></param>
        /// <param name="iResult"></param>
        /// <param name="pbstrError"></param>
        /// <param name="ovarReserved"></param>
        /// <param name="opvarReserved"></param>
        /// <returns></returns>
        public int Set(enHS_SET_CMD eCommand, object ovarInput, out object ovarOutput, out int iResult, out string pbstrError, object ovarReserved, out object opvarReserved)
        {
            // Same pattern as Get: defaults for the out parameters that also seed the record. Here
            // iReturn starts at E_UNEXPECTED, so with no table the call reports E_UNEXPECTED and
            // not 0.
            ovarOutput = null;
            iResult = (int)HpqMSRCode.E_UNEXPECTED;
            pbstrError = "";
            opvarReserved = null;

            CHostServicesData ocData = new CHostServicesData();

            ocData.eSetCommand = eCommand;
            ocData.iResult = iResult;
            ocData.opvarReserved = opvarReserved;
            ocData.ovarInput = ovarInput;
            ocData.ovarOutput = ovarOutput;
            ocData.ovarReserved = ovarReserved;
            ocData.pbstrError = pbstrError;
            ocData.eCommandType = eCommandType.SET;

            string newGuid = string.Empty;
            int iReturn = (int)HpqMSRCode.E_UNEXPECTED;

            if (m_opsDict != null)
            {
                newGuid = Guid.NewGuid().ToString();

                // The unique key and the lock keep this call's record apart from concurrent Get
                // and Set calls in the shared table.
                lock (m_opsLock) { m_opsDict[newGuid] = ocData; }

                // Blocks until Do has finished with this key, so the read below always sees the
                // completed record.
                CallDo(newGuid);

                lock (m_opsLock) { ocData = m_opsDict[newGuid]; }
                eCommand = ocData.eSetCommand;
                iResult = ocData.iResult;
                opvarReserved = ocData.opvarReserved;
                ovarInput = ocData.ovarInput;
                ovarOutput = ocData.ovarOutput;
                ovarReserved = ocData.ovarReserved;
                pbstrError = ocData.pbstrError;
                iReturn = ocData.iReturn;
                // Removes the entry so each call leaves the table as it found it.
                lock (m_opsLock) { m_opsDict.Remove(newGuid); }
            }

            return iReturn;
        }

        /// <summary>
        /// Runs the command inline when CPTObject.IsPtHostExe is true. Otherwise the command runs
        /// on a new background STA thread, and Join blocks the caller until it ends. Either way Do
        /// has finished when this method returns, which Get and Set depend on.
        /// </summary>
        private void CallDo(string sGuid)
        {
            if (CPTObject.IsPtHostExe)
            {
                Do(sGuid);
            }
            else
            {
                ParameterizedThreadStart myThreadStart = new System.Threading.ParameterizedThreadStart(this.Do);
                Thread callThread = StartThread(myThreadStart, sGuid);

                callThread.Join();
            }
        }

        /// <summary>
        /// Runs one Set command. Like Get2, it returns S_OK whenever it completes and puts the
        /// outcome in iResult and pbstrError, and it rethrows ThreadAbortException so Do handles
        /// aborts.
        /// </summary>
        private int Set2(enHS_SET_CMD eCommand, object ovarInput, out object ovarOutput, out int iResult, out string pbstrError, object ovarReserved, out object opvarReserved)
        {
            LogTraceInMessage(this.GetType().ToString(), "Set", "Started " + eCommand.ToString());

            iResult = (int)HpqMSRCode.E_UNEXPECTED;
            pbstrError = "";

            ovarOutput = null;
            opvarReserved = null;

            try
            {
                switch (eCommand)
                {
                    case enHS_SET_CMD.eSET_VALIDATE_XML_DATA:
                        {
                            try
                            {
                                // Validates the caller's XML text. A validation failure comes back
                                // as iResult -1 with the validator's message, not as an exception.
                                ValidateXmlData(ovarInput, out iResult, out pbstrError, ovarReserved, out opvarReserved);
                            }
                            catch (ThreadAbortException)
                            {
                                throw;
                            }
                            catch (Exception exc)
                            {
                                pbstrError = "PTHstSrvcs Exception: " + ChpqException.GetMessages(exc) + " -- For command: " + enHS_SET_CMD.eSET_VALIDATE_XML_DATA.ToString();
                                LogErrorMessage("ZenviRen", "Set", pbstrError);
                                iResult = (int)Hpq_Err_Code.XML_Validation_Failure;
                            }
                            break;
                        }
                    case enHS_SET_CMD.eSET_ALL_DEFAULT_POLICIES:
                        {
                            try
                            {
                                // The flag starts at true, so the defaults are applied only when
                                // the value after the policy read is false. Any other outcome
                                // skips straight to success.
                                bool bDefaultDomainTokenPolicyHasBeenSet = true;
                                CPTPolicy policy = CPTPolicy.GetPolicy(CPTPolicy.enPolicyType.Global);

                                policy.Get("DefaultDomainTokenPolicyHasBeenSet", ref bDefaultDomainTokenPolicyHasBeenSet);
                                if (bDefaultDomainTokenPolicyHasBeenSet == false)
                                {
                                    XmlDocument setDefaultPolicies = new XmlDocument();
                                    // The default policies come from an embedded resource. They
                                    // are checked by the same validator callers use before the
                                    // policy manager receives them.
                                    setDefaultPolicies.LoadXml(AlleLio.ZenviRen.Properties.Resources.Default_DPMSetAllPoliciesInput);

                                    // First validate the data
                                    ValidateXmlData(setDefaultPolicies.InnerXml, out iResult, out pbstrError, ovarReserved, out opvarReserved);
                                    if (iResult == (int)HpqMSRCode.E_SUCCESS)
                                    {
                                        // Then set it
                                        SetDefaultPolicies(setDefaultPolicies, ref ovarOutput, ref iResult, ref pbstrError, ovarReserved, ref opvarReserved);
                                        if (iResult == (int)HpqMSRCode.E_SUCCESS)
                                        {
                                            // Finally, change value in Global Policy
                                            iResult = policy.Set("DefaultDomainTokenPolicyHasBeenSet", true);
                                            if (iResult == (int)HpqMSRCode.E_SUCCESS)
                                            {
                                                LogInformationMessage("ZenviRen", "Set", "SetDefaultPolicies Succeeded");
                                            }
                                            else
                                            {
                                                LogErrorMessage(this.GetType().ToString(), "Set", "policy.Set failed with " + iResult.ToString("X"));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        LogErrorMessage(this.GetType().ToString(), "Set", "ValidateXmlData failed with " + iResult.ToString("X"));
                                    }
                                }
                                else
                                {
                                    iResult = (int)HpqMSRCode.E_SUCCESS;
                                }
                            }
                            catch (ThreadAbortException)
                            {
                                throw;
                            }
                            catch (Exception exc)
                            {
                                iResult = (int)Hpq_Err_Code.Unhandled_Exception;
                                pbstrError = "enHS_SET_CMD.eSET_ALL_DEFAULT_POLICIES exception. Error msg: " + ChpqException.GetMessages(exc);
                                LogErrorMessage(this.GetType().ToString(), "Set", pbstrError);
                            }

                            break;
                        }
                    case enHS_SET_CMD.eSET_SEED_ADMINS_LIST:
                        {
                            // This command is rejected with E_UNEXPECTED and a "Not supported"
                            // message, and both outputs are set to new empty objects.
                            iResult = (int)(HpqMSRCode.E_UNEXPECTED);
                            pbstrError = "Not supported";
                            ovarOutput = new object();
                            opvarReserved = new object();
                            break;
                        }
                    default:
                        {
                            // Unknown commands get E_INVALIDARG with an empty error string, unlike
                            // Get2, which also fills in a message.
                            iResult = (int)HpqMSRCode.E_INVALIDARG;
                            break;
                        }
                }
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception exc)
            {
                iResult = (int)Hpq_Err_Code.Unhandled_Exception;
                pbstrError = "A General Set Exception" + ChpqException.GetMessages(exc);
                LogErrorMessage(this.GetType().ToString(), "Set", pbstrError);
            }
            LogTraceOutMessage(this.GetType().ToString(), "Set", "Completed with Result: " + iResult.ToString("X"));

            return (int)HpqMSRCode.S_OK;
        }

        #region PTPlugin_GetEx Master Process Command

        /// <summary>
        /// Returns a validated master-output wrapper, or null when the input is null, empty or
        /// fails validation. A non-string input throws InvalidCastException out of this method.
        /// </summary>
        private CPTPlugin_GetEx_MasterOutput CheckInterfaces(object ovarInput)
        {
            CPTPlugin_GetEx_MasterOutput cMaster = null;
            bool ret = false;
            string sInput = String.Empty;

            if (ovarInput != null)
            {
                sInput = (string)ovarInput;
                if ((sInput != null) && (sInput != String.Empty))
                {
                    cMaster = new CPTPlugin_GetEx_MasterOutput(sInput);
                    cMaster.Validate();
                    ret = cMaster.ValidationSuccessful;
                }
            }
            if (ret == false)
            {
                cMaster = null;
            }

            return cMaster;
        }
        #endregion PTPlugin_GetEx Master Process Command

        /// <summary>
        /// Check "wizardRunning" mutex to see if it's already running. Also, lock the mutex.
        /// </summary>
        private bool IsWizardRunning()
        {
            LogTraceInMessage(this.GetType().ToString(), "IsWizardRunning", "Started.");

            bool bWizardRunning = false;

            if (m_mutex != null)
            {
                try
                {
                    // A zero timeout makes WaitOne return at once. true means this thread now owns
                    // the mutex and keeps it, because the method never releases it; false means
                    // another owner holds it, and that is reported as running.
                    bWizardRunning = (m_mutex.WaitOne(0, false) != true);
                }
                catch (AbandonedMutexException e)
                {
                    // An abandoned mutex means its previous owner ended without releasing it. In
                    // that case ownership still passes to this thread, so launching is allowed.
                    bWizardRunning = false;
                    LogInformationMessage(this.GetType().ToString(), "IsWizardRunning", "AbandonedMutexException controlling wizard launch. Wizard will launch: " + ChpqException.GetMessages(e));
                }
                catch (Exception e)
                {
                    // Any other failure is treated as running, so an unreadable mutex state blocks
                    // the launch.
                    bWizardRunning = true;
                    LogErrorMessage(this.GetType().ToString(), "IsWizardRunning", "Exception controlling wizard launch. Wizard will NOT launch: " + ChpqException.GetMessages(e));
                }
            }

            LogTraceOutMessage(this.GetType().ToString(), "IsWizardRunning", "Exited bWizRunning == " + bWizardRunning.ToString());

            return bWizardRunning;
        }

        private void SetDefaultPolicies(XmlDocument xmlInput, ref object ovarOutput, ref int iResult, ref string pbstrError, object ovarReserved, ref object opvarReserved)
        {
            LogTraceInMessage(this.GetType().ToString(), "SetDefaultPolicies", "Started");

            // Success is assumed first; the policy manager overwrites iResult and pbstrError
            // through the ref arguments. Both outputs become new empty objects, and the policy
            // manager's own output document is not returned.
            iResult = (int)HpqMSRCode.E_SUCCESS;
            pbstrError = "";
            opvarReserved = new object();
            ovarOutput = new object();

            XmlDocument tempSet = new XmlDocument();

            try
            {
                CPTHostPolicyManager policyManager = new CPTHostPolicyManager();
                policyManager = new CPTHostPolicyManager();
                if (policyManager != null)
                {
                    policyManager.Set(enHPM_SET_CMD.eDPM_SET_ALL_POLICIES, xmlInput, ref tempSet, ref iResult, ref pbstrError);
                }
                else
                {
                    iResult = (int)Hpq_Err_Code.COM_Get_Set_Unavailable;
                }
            }
            catch (Exception e)
            {
                iResult = (int)Hpq_Err_Code.Unhandled_Exception;
                pbstrError = ChpqException.GetMessages(e);
                LogErrorMessage(this.GetType().ToString(), "SetDefaultPolicies", pbstrError);
            }

            LogTraceOutMessage(this.GetType().ToString(), "SetDefaultPolicies", "Completed with " + iResult.ToString("X8"));
        }


        /// <summary>
        /// ComVisible(false) hides the method from COM clients. Validation picks a typed wrapper by
        /// the root element name, for example a root named HPM_SetInput gets CHPM_SetInput, and
        /// then runs that wrapper's Validate.
        /// </summary>
        [ComVisible(false)]
        private void ValidateXmlData(object ovarInput, out int iResult, out string pbstrError, object ovarReserved, out object opvarReserved)
        {
            LogTraceInMessage(this.GetType().ToString(), "ValidateXmlData", "Started");

            iResult = (int)HpqMSRCode.E_SUCCESS;
            pbstrError = "";
            opvarReserved = new object();

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Null input throws NullReferenceException and non-XML text throws XmlException.
                // Both end in the catch below with XML_Validation_Failure instead of -1.
                xmlDoc.LoadXml(ovarInput.ToString());
                XmlElement root = xmlDoc.DocumentElement;

                CXmlBase cXmlDoc = null;

                if (root.Name == enNodes.DA_GetAllInfoOutput.ToString())
                {
                    cXmlDoc = new CDA_GetAllInfoOutput(xmlDoc);
                }
                else if (root.Name == enNodes.DA_SetUserInput.ToString())
                {
                    cXmlDoc = new CDA_SetUserInput(xmlDoc);
                }
                else if (root.Name == enNodes.DPM_GetAllPoliciesOutput.ToString())
                {
                    cXmlDoc = new CDPM_GetAllPoliciesOutput(xmlDoc);
                }
                else if (root.Name == enNodes.DPM_GetCapabilitiesOutput.ToString())
                {
                    cXmlDoc = new CDPM_GetCapabilitiesOutput(xmlDoc);
                }
                else if (root.Name == enNodes.DPM_SetAllPoliciesInput.ToString())
                {
                    cXmlDoc = new CDPM_SetAllPoliciesInput(xmlDoc);
                }
                else if (root.Name == enNodes.DTC_GetUserSpecificDataInput.ToString())
                {
                    cXmlDoc = new CDTC_GetUserSpecificDataInput(xmlDoc);
                }
                else if (root.Name == enNodes.DTC_GetUserSpecificDataOutput.ToString())
                {
                    cXmlDoc = new CDTC_GetUserSpecificDataOutput(xmlDoc);
                }
                else if (root.Name == enNodes.DTC_GetUserTokensOutput.ToString())
                {
                    cXmlDoc = new CDTC_GetUserTokensOutput(xmlDoc);
                }
                else if (root.Name == enNodes.DTC_SetUserInput.ToString())
                {
                    cXmlDoc = new CDTC_SetUserInput(xmlDoc);
                }
                else if (root.Name == enNodes.HPM_GetInput.ToString())
                {
                    cXmlDoc = new CHPM_GetInput(xmlDoc);
                }
                else if (root.Name == enNodes.HPM_GetOutput.ToString())
                {
                    cXmlDoc = new CHPM_GetOutput(xmlDoc);
                }
                else if (root.Name == enNodes.HPM_SetInput.ToString())
                {
                    cXmlDoc = new CHPM_SetInput(xmlDoc);
                }
                else if (root.Name == enNodes.HS_ActivatePageInput.ToString())
                {
                    cXmlDoc = new CHS_ActivatePageInput(xmlDoc);
                }
                else if (root.Name == enNodes.HS_GetAuthStatusOutput.ToString())
                {
                    cXmlDoc = new CHS_GetAuthStatusOutput(xmlDoc);
                }
                else if (root.Name == enNodes.HS_GetHostCapabilitiesOutput.ToString())
                {
                    cXmlDoc = new CHS_GetHostCapabilitiesOutput(xmlDoc);
                }
                else if (root.Name == enNodes.HS_GetHostSettingsOutput.ToString())
                {
                    cXmlDoc = new CHS_GetHostSettingsOutput(xmlDoc);
                }
                else if (root.Name == enNodes.HS_GetHostStatusOutput.ToString())
                {
                    cXmlDoc = new CHS_GetHostStatusOutput(xmlDoc);
                }
                else if (root.Name == enNodes.HS_SendDesktopNotificationInput.ToString())
                {
                    cXmlDoc = new CHS_SendDesktopNotificationInput(xmlDoc);
                }
                else if (root.Name == enNodes.HS_SetHostSettingsInput.ToString())
                {
                    cXmlDoc = new CHS_SetHostSettingsInput(xmlDoc);
                }
                else if (root.Name == enNodes.PTPlugin_GetExOutput.ToString())
                {
                    cXmlDoc = new CPTPlugin_GetExOutput(xmlDoc);
                }
                else if (root.Name == enNodes.PTPlugin_GetEx_MasterOutput.ToString())
                {
                    cXmlDoc = new CPTPlugin_GetEx_MasterOutput(xmlDoc);
                }
                else if (root.Name == enNodes.TCM_GetTokenStatusInput.ToString())
                {
                    cXmlDoc = new CTCM_GetTokenStatusInput(xmlDoc);
                }
                else if (root.Name == enNodes.TCM_GetTokenStatusOutput.ToString())
                {
                    cXmlDoc = new CTCM_GetTokenStatusOutput(xmlDoc);
                }
                else if (root.Name == enNodes.TCM_SetUserInput.ToString())
                {
                    cXmlDoc = new CTCM_SetUserInput(xmlDoc);
                }

                // There are two -1 outcomes. One is a known root whose validation failed, with the
                // validator's message. The other is an unknown root, which is never validated and
                // always counts as a failure.
                if (cXmlDoc != null)
                {
                    cXmlDoc.Validate();
                    if (cXmlDoc.ValidationSuccessful == false)
                    {
                        iResult = -1;
                        pbstrError = cXmlDoc.ValidationError;
                    }
                }
                else
                {
                    iResult = -1;
                    pbstrError = "Invalid XML document passed for validation. Validation was therefore not tried but must be considered UNSUCCESSFUL.";
                    LogErrorMessage(this.GetType().ToString(), "ValidateXMLData", pbstrError);
                }
            }
            catch (Exception exc)
            {
                pbstrError = "ZenviRen Exception: " + ChpqException.GetMessages(exc) + " -- For command: " + enHS_SET_CMD.eSET_VALIDATE_XML_DATA.ToString();
                LogErrorMessage(this.GetType().ToString(), "ValidateXMLData", pbstrError);
                iResult = (int)Hpq_Err_Code.XML_Validation_Failure;
            }

            LogTraceOutMessage(this.GetType().ToString(), "ValidateXmlData", "Completed with Result: " + iResult.ToString("X"));
        }

        /// <summary>
        /// Reads the text of the first ModuleName and the first TabName element found anywhere in
        /// the XML. Each output stays null when its element is absent, and a parse failure throws
        /// to the caller.
        /// </summary>
        private void FindModuleAndTab(object ovarInput, out string sModuleName, out string sTabName)
        {
            sModuleName = null;
            sTabName = null;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(ovarInput.ToString());
            CXmlBase cXmlDoc = new CXmlBase(xmlDoc);

            string findXPath = "//" + cXmlDoc.pt("ModuleName");
            XmlNode modNode = xmlDoc.SelectSingleNode(findXPath, cXmlDoc.NSMgr);
            if (modNode != null)
            {
                sModuleName = modNode.InnerText;
            }

            findXPath = "//" + cXmlDoc.pt("TabName");
            XmlNode tabNode = xmlDoc.SelectSingleNode(findXPath, cXmlDoc.NSMgr);
            if (tabNode != null)
            {
                sTabName = tabNode.InnerText;
            }
        }

        /// <summary>
        /// All outputs start at Unknown or null. DataType and Action are parsed as unsigned
        /// integers, and a conversion failure is logged and leaves that value Unknown. Action is
        /// looked up only when a DataType element exists. For example, DataType "abc" logs a
        /// FormatException, and Action is still read.
        /// </summary>
        private void ParseSetData(XmlDocument xmlDoc, out uint uiDataType, out uint uiAction, out object ovarOldData, out object ovarNewData)
        {
            uiDataType = (uint)enDataType.Unknown;
            uiAction = (uint)enActionType.Unknown;
            ovarOldData = null;
            ovarNewData = null;

            CXmlBase cXmlDoc = new CXmlBase(xmlDoc);

            string findXPath = "//" + cXmlDoc.pt("DataType");
            XmlNode dtypeNode = xmlDoc.SelectSingleNode(findXPath, cXmlDoc.NSMgr);
            if (dtypeNode != null)
            {
                try
                {
                    uiDataType = Convert.ToUInt32(dtypeNode.InnerText);
                }
                catch (Exception e)
                {
                    LogErrorMessage(this.GetType().ToString(), "ParseSetData", ChpqException.GetMessages(e));
                }
                findXPath = "//" + cXmlDoc.pt("Action");
                XmlNode actionNode = xmlDoc.SelectSingleNode(findXPath, cXmlDoc.NSMgr);
                if (actionNode != null)
                {
                    try
                    {
                        uiAction = Convert.ToUInt32(actionNode.InnerText);
                    }
                    catch (Exception e)
                    {
                        LogErrorMessage(this.GetType().ToString(), "ParseSetData", ChpqException.GetMessages(e));
                    }
                }
            }
        }
        #endregion Interface Set Methods

        #region Xml Validation Methods

        /// <summary>
        /// Convenience overload that sends an empty document. The OuterXml of a new XmlDocument is
        /// an empty string, so the command receives "" as input.
        /// </summary>
        [ComVisible(false)]
        public bool GetB(enHS_GET_CMD cmd, out XmlDocument xOut)
        {
            XmlDocument xEmpty = new XmlDocument();

            int iResult = Int32.MinValue;
            string sError = string.Empty;

            return GetB(cmd, xEmpty, out xOut, out iResult, out sError);
        }

        [ComVisible(false)]
        public bool GetB(enHS_GET_CMD cmd, XmlDocument xIn, out XmlDocument xOut)
        {
            int iResult = Int32.MinValue;
            string sError = string.Empty;

            return GetB(cmd, xIn, out xOut, out iResult, out sError);
        }

        [ComVisible(false)]
        public bool GetB(enHS_GET_CMD cmd, out XmlDocument xOut, out int iResult, out string sError)
        {
            XmlDocument xEmpty = new XmlDocument();

            return GetB(cmd, xEmpty, out xOut, out iResult, out sError);
        }


        /// <summary>
        /// Returns true only when the transport code is S_OK and the command result is E_SUCCESS,
        /// and the output then parses as XML. A null output becomes an empty string, and loading it
        /// fails, so for GetB a successful command with no output still ends as false with a load
        /// error in sError.
        /// </summary>
        [ComVisible(false)]
        public bool GetB(enHS_GET_CMD cmd, XmlDocument xIn, out XmlDocument xOut, out int iResult, out string sError)
        {
            bool bReturn = false;

            object ovarReserved = new object();
            object opvarReserved = new object();
            string sOutData = string.Empty;
            object ovarOut = new object();

            // xIn must not be null, because its OuterXml is read before any call is made.
            int iReturn = this.Get(cmd, xIn.OuterXml, out ovarOut, out iResult, out sError, ovarReserved, out opvarReserved);

            if (ovarOut != null)
            {
                sOutData = ovarOut.ToString();
            }
            else
            {
                sOutData = string.Empty;
            }
            if (iReturn != (int)HpqMSRCode.S_OK) // i.e., communication error
            {
                if (m_Log != null)
                {
                    LogErrorMessage(this.GetType().ToString(), "GetB()", "Communication error attempting to Get() in PTChangeFilterService. Command == " + cmd.ToString() + ". iReturn == " + iReturn.ToString("X"));
                }
                bReturn = false;
            }
            if (iResult != (int)HpqMSRCode.E_SUCCESS) // i.e., the service could not complete for a non-communication reason whose result will be indicated in this iResult
            {
                if (m_Log != null)
                {
                    LogErrorMessage(this.GetType().ToString(), "GetB()", "Non-communication error attempting to Get(). Command == " + cmd.ToString() + ".  iResult == " + iResult.ToString("X") + ". sError == " + sError);
                }
                bReturn = false;
            }
            if ((iResult == (int)HpqMSRCode.E_SUCCESS) && (iReturn == (int)HpqMSRCode.S_OK))
            {
                bReturn = true;
            }

            // xOut is always assigned, null in every failure path, because C# requires out
            // parameters to be set before returning.
            xOut = null;
            if (bReturn == true) // Only write XML data to xOut if the command seems to have worked.
            {
                try
                {
                    xOut = new XmlDocument();
                    xOut.LoadXml(sOutData);
                }
                catch (Exception e)
                {
                    // The load error is appended after any existing error text with a comma
                    // separator, so earlier messages are kept.
                    if (sError != string.Empty) { sError = sError + ", "; }
                    sError = sError + "GetB() error loading XML data into return XmlDocument. Error: " + ChpqException.GetMessages(e);
                    if (m_Log != null)
                    {
                        LogErrorMessage(this.GetType().ToString(), "GetB()", sError);
                    }
                    xOut = null;
                    bReturn = false;
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Passes a fresh document as the out target only because the full overload needs one. The
        /// document is overwritten and the XML output is dropped.
        /// </summary>
        [ComVisible(false)]
        public bool SetB(enHS_SET_CMD cmd, XmlDocument xIn)
        {
            XmlDocument xEmpty = new XmlDocument();
            int iResult = Int32.MinValue;
            string sError = String.Empty;

            return SetB(cmd, xIn, out xEmpty, out iResult, out sError);
        }

        [ComVisible(false)]
        public bool SetB(enHS_SET_CMD cmd, XmlDocument xIn, out XmlDocument xOut)
        {
            int iResult = Int32.MinValue;
            string sError = string.Empty;

            return SetB(cmd, xIn, out xOut, out iResult, out sError);
        }

        [ComVisible(false)]
        public bool SetB(enHS_SET_CMD cmd, XmlDocument xIn, out int iResult, out string sError)
        {
            XmlDocument xEmpty = new XmlDocument();

            return SetB(cmd, xIn, out xEmpty, out iResult, out sError);
        }

        /// <summary>
        /// Mirrors GetB for Set commands. A successful command with a null output returns true and
        /// leaves xOut null.
        /// </summary>
        [ComVisible(false)]
        public bool SetB(enHS_SET_CMD cmd, XmlDocument xIn, out XmlDocument xOut, out int iResult, out string sError)
        {
            bool bReturn = false;

            object ovarReserved = new object();
            object opvarReserved = new object();
            string sOutData = string.Empty;
            object ovarOut = new object();


            // Same two-level check as GetB. iReturn is the transport result from Set, and iResult
            // is the command's own result.
            int iReturn = this.Set(cmd, xIn.OuterXml, out ovarOut, out iResult, out sError, ovarReserved, out opvarReserved);
            sOutData = (ovarOut != null) ? ovarOut.ToString() : string.Empty;

            if (iReturn != (int)HpqMSRCode.S_OK) // i.e., communication error
            {
                if (m_Log != null)
                {
                    LogErrorMessage(this.GetType().ToString(), "Set()", "Communication error attempting to Set() in PTChangeFilterService. Command == " + cmd.ToString() + ". iReturn == " + iReturn.ToString("X"));
                }
                bReturn = false;
            }
            if (iResult != (int)HpqMSRCode.E_SUCCESS) // i.e., the service could not complete for a non-communication reason whose result will be indicated in this iResult
            {
                if (m_Log != null)
                {
                    LogErrorMessage(this.GetType().ToString(), "Set()", "Non-communication error attempting to Set(). Command == " + cmd.ToString() + ".  iResult == " + iResult.ToString("X") + ". sError == " + sError);
                }
                bReturn = false;
            }
            if ((iResult == (int)HpqMSRCode.E_SUCCESS) && (iReturn == (int)HpqMSRCode.S_OK))
            {
                bReturn = true;
            }

            xOut = null;
            // Unlike GetB, empty output is not parsed, so commands that return nothing can still
            // succeed with xOut null.
            if (bReturn == true && sOutData != string.Empty) // Only write XML data to xOut if the command seems to have worked and gave any.
            {
                try
                {
                    xOut = new XmlDocument();
                    xOut.LoadXml(sOutData);
                }
                catch (Exception e)
                {
                    if (sError != string.Empty) { sError = sError + ", "; }
                    sError = sError + "SetB() error loading XML data into return XmlDocument. Error: " + ChpqException.GetMessages(e);
                    if (m_Log != null)
                    {
                        LogErrorMessage(this.GetType().ToString(), "GetB()", sError);
                    }
                    xOut = null;
                    bReturn = false;
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Builds access rules that let the current Windows user, the built-in Users group and the
        /// built-in Administrators group synchronize with and modify the mutex. The SID-to-account
        /// translation can throw, and the constructor's try block catches that.
        /// </summary>
        private System.Security.AccessControl.MutexSecurity MutexRightsToApply
        {
            get
            {
                MutexSecurity mSec = new MutexSecurity();
                CPTWindowsUser user = CPTWindowsUser.CurrentUser;
                SecurityIdentifier SId = user.WindowsIdentityValue.User;
                NTAccount NTAName = (NTAccount)SId.Translate(typeof(NTAccount));
                MutexAccessRule mSecRule = new MutexAccessRule(NTAName, MutexRights.Synchronize | MutexRights.Modify, AccessControlType.Allow);
                mSec.AddAccessRule(mSecRule);
                SId = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                NTAName = (NTAccount)SId.Translate(typeof(NTAccount));
                mSecRule = new MutexAccessRule(NTAName.Value, MutexRights.Synchronize | MutexRights.Modify, AccessControlType.Allow);
                mSec.AddAccessRule(mSecRule);
                SId = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                NTAName = (NTAccount)SId.Translate(typeof(NTAccount));
                mSecRule = new MutexAccessRule(NTAName.Value, MutexRights.Synchronize | MutexRights.Modify, AccessControlType.Allow);
                mSec.AddAccessRule(mSecRule);
                return mSec;
            }
        }
        #region Logging Methods

        /// <summary>
        /// Each logging helper skips the call when no log exists and swallows any exception, so
        /// logging can never change a command's result or break its control flow.
        /// </summary>
        private void LogTraceInMessage(string sIdentity, string sSubIdentity, string sMessage)
        {
            try
            {
                if (m_Log != null)
                {
                    m_Log.LogTraceInMessage(sIdentity, sSubIdentity, sMessage);
                }
            }
            catch (Exception)
            {
            }
        }

        private void LogTraceOutMessage(string sIdentity, string sSubIdentity, string sMessage)
        {
            try
            {
                if (m_Log != null)
                {
                    m_Log.LogTraceOutMessage(sIdentity, sSubIdentity, sMessage);
                }
            }
            catch (Exception)
            {
            }
        }

        private void LogInformationMessage(string sIdentity, string sSubIdentity, string sMessage)
        {
            try
            {
                if (m_Log != null)
                {
                    m_Log.LogInformationMessage(sIdentity, sSubIdentity, sMessage);
                }
            }
            catch (Exception)
            {
            }
        }

        private void LogWarningMessage(string sIdentity, string sSubIdentity, string sMessage)
        {
            try
            {
                if (m_Log != null)
                {
                    m_Log.LogWarningMessage(sIdentity, sSubIdentity, sMessage);
                }
            }
            catch (Exception)
            {
            }
        }

        private void LogErrorMessage(string sIdentity, string sSubIdentity, string sMessage)
        {
            try
            {
                if (m_Log != null)
                {
                    m_Log.LogErrorMessage(sIdentity, sSubIdentity, sMessage);
                }
            }
            catch (Exception)
            {
            }
        }

        private void LogCriticalMessage(string sIdentity, string sSubIdentity, string sMessage)
        {
            try
            {
                if (m_Log != null)
                {
                    m_Log.LogCriticalMessage(sIdentity, sSubIdentity, sMessage);
                }
            }
            catch (Exception)
            {
            }
        }

        private void LogUserMessage(string sIdentity, string sSubIdentity, string sMessage)
        {
            try
            {
                if (m_Log != null)
                {
                    m_Log.LogUserMessage(sIdentity, sSubIdentity, sMessage);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion Logging Methods
        #endregion Xml Validation Methods

        /// <summary>
        /// Carries one command between the public Get or Set call and the worker in Do through the
        /// shared table. eCommandType decides whether eGetCommand or eSetCommand is read, and the
        /// other command field is ignored. iReturn is the transport code and iResult the command
        /// result.
        /// </summary>
        public class CHostServicesData
        {
            public string sClassID = string.Empty;
            public string sGuid = string.Empty;
            public eCommandType eCommandType;
            public enHS_SET_CMD eSetCommand;
            public enHS_GET_CMD eGetCommand;
            public object ovarInput;
            public object ovarOutput;
            public int iResult;
            public int iReturn;
            public string pbstrError;
            public object ovarReserved;
            public object opvarReserved;
            public int iSubCmd;
        }

        /// <summary>
        /// GET is 0 and SET is 1. Do treats every value other than GET as a Set command.
        /// </summary>
        public enum eCommandType
        {
            GET = 0,
            SET
        }
    }
}
