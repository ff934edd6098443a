using System;
using System.Management;

namespace ZenviRen.GalraRo.NET.BIOS
{
    /// <summary>
    /// Invokes commands to the BIOS through its WMI interface
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CNativeBiosWmi
    {

        #region local variables

        private AlleLio.PTLog.CPTLog m_log = null;
        /// <summary>
        /// Flag that indicates that the system determined at run time is supported. Set to true if supported.
        /// Defaults to false, will be set to true in Init() only if system is supported
        /// </summary>
        private bool m_bSupportedSystem = false;

        private ManagementObject m_moBIntM = null;
        private ManagementClass m_mcBDataIn = null;
        #endregion

        #region Construction

        /// <summary>
        /// Construction never throws for an unsupported system. Init leaves m_bSupportedSystem
        /// false and logs the failure instead.
        /// </summary>
        public CNativeBiosWmi()
        {
            Init();
        }

        private void Init()
        {
            m_log = AlleLio.PTLog.CPTLog.GetLog();
            m_log.LogTraceInMessage(GetType().ToString(), "Init", "Started");
            m_bSupportedSystem = InitMgmtClassObjects();
            m_log.LogTraceOutMessage(GetType().ToString(), "Init", "Completed");
        }

        /// <summary>
        /// Returns true only if both WMI classes were reached without an exception, and stores the
        /// result in m_bSupportedSystem. If hpqBIntM has several instances, the last one enumerated
        /// is kept. If it has none, m_moBIntM stays null and NativeExecMethod fails through its
        /// general catch.
        /// </summary>
        private bool InitMgmtClassObjects()
        {
            m_log.LogTraceInMessage(GetType().ToString(), "InitMgmtClassObjects", "Started");
            m_bSupportedSystem = true;
            try
            {
                // hpqBIntM
                if (m_bSupportedSystem)
                {
                    ManagementPath mpbIntM = new ManagementPath();
                    m_log.LogInformationMessage(GetType().ToString(), "InitMgmtClassObjects", "ManagementPath object for hpqBIntM instantiated.");
                    mpbIntM.ClassName = @"hpqBIntM";
                    mpbIntM.NamespacePath = @"root\wmi";
                    ManagementClass mcBIntM = new ManagementClass(mpbIntM);
                    m_log.LogInformationMessage(GetType().ToString(), "InitMgmtClassObjects", "ManagementClass object for hpqBIntM instantiated.");
                    foreach (ManagementObject mo in mcBIntM.GetInstances())
                    {
                        m_moBIntM = mo;
                        // Get binds the instance and loads its properties. This lets
                        // GetMethodParameters and InvokeMethod run against it later.
                        m_moBIntM.Get();
                    }

                    // hpqBDataIn
                    ManagementPath mpbDataIn = new ManagementPath();
                    m_log.LogInformationMessage(GetType().ToString(), "InitMgmtClassObjects", "ManagementPath object for hpqBDataIn instantiated.");
                    mpbDataIn.ClassName = @"hpqBDataIn";
                    mpbDataIn.NamespacePath = @"root\wmi";
                    // Only the class is kept here. NativeExecMethod creates a fresh hpqBDataIn
                    // instance for every command, so input values are never carried over between
                    // calls.
                    m_mcBDataIn = new ManagementClass(mpbDataIn);
                    m_log.LogInformationMessage(GetType().ToString(), "InitMgmtClassObjects", "ManagementClass object for hpqBDataIn instantiated.");
                }
            }
            catch (ManagementException me)
            {
                string sErrorCode = me.ErrorInformation.ToString();
                m_log.LogFormatErrorMessage(GetType().ToString(), "InitMgmtClassObjects", "ManagementException received '{0}', e.Message='{1}'", sErrorCode, me.Message);
                m_bSupportedSystem = false;
            }
            catch (System.Exception e)
            {
                m_log.LogFormatErrorMessage(GetType().ToString(), "InitMgmtClassObjects", "Exception received: '{0}'", e.Message);
                m_bSupportedSystem = false;
            }

            finally
            {
                m_log.LogTraceOutMessage(GetType().ToString(), "InitMgmtClassObjects", "Completed");
            }
            return m_bSupportedSystem;
        }

        /// <summary>
        /// REDUNDANT
        /// Checks CMI support for the system by doing a WMI query, looking for hpqBIntM
        /// </summary>
        /// <returns>true if we can find hpqBIntM, false otherwise</returns>
        private bool IsSystemSupported()
        {
            bool bSupported = false;

            try
            {
                ManagementScope scope = new ManagementScope(@"\\.\root\WMI");

                String sSQLQuery = "SELECT * FROM hpqBIntM";
                ObjectQuery query = new ObjectQuery(sSQLQuery);                   // WQL query

                //Execute the query
                ManagementObjectSearcher mosCMIObjects = new ManagementObjectSearcher(scope, query);
                ManagementObjectCollection mocCMIObjects = mosCMIObjects.Get();                  // Returns back all ManagementObject's

                if (mocCMIObjects.Count > 0)
                {
                    bSupported = true;
                }
            }
            catch (ManagementException )
            {
                bSupported = false;
            }

            return bSupported;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="iCmdType"></param>
        /// <param name="iSizeIn"></param>
        /// <param name="iRetCode"></param>
        /// <param name="abyCmdData"></param>
        /// <remarks>
        /// This is the original native BIOS command, but with added params to run the CMI InToutBuffer command. 
        /// </remarks>
        public int NativeExecMethod(enBIOSCommands eCmd, uint iCmdType, uint iSizeIn, enSizeOut eSizeOut,
                                               ref uint iRetCode, byte[] abyDataIn, ref byte[] abyDataOut)
        {
            m_log.LogTraceInMessage(GetType().ToString(), "NativeExecMethod", "Started. CmdType: " + iCmdType.ToString());
            int iRV = 0;
            try
            {
                #region create hpqBDataIn object for input data

                // create input parameters

                ManagementObject mngDataIn = m_mcBDataIn.CreateInstance();

                // Every command carries the same fixed signature bytes from m_abySign in the Sign
                // field.
                mngDataIn["Sign"] = m_abySign;
                mngDataIn["Command"] = (uint)eCmd;
                mngDataIn["CommandType"] = iCmdType;
                mngDataIn["Size"] = iSizeIn;
                mngDataIn["hpqBData"] = abyDataIn;

                #endregion

                #region call InOutBuffer method

                // get inout parameters
                string sMethodName = "hpqBIOSInt" + ((uint)eSizeOut).ToString();
                // The method name is built from the numeric value of eSizeOut. For example, if
                // (uint)eSizeOut is 4, the method invoked is hpqBIOSInt4, so the enum values must
                // match the method suffixes the firmware class exposes.
                ManagementBaseObject inParams = m_moBIntM.GetMethodParameters(sMethodName);

                // setup method parameters for inoutbuffer call
                inParams["InData"] = mngDataIn;

                // call method
                ManagementBaseObject outParamsMth = m_moBIntM.InvokeMethod(sMethodName, inParams, null);

                // extract results

                ManagementBaseObject result = (ManagementBaseObject)outParamsMth["OutData"];

                // This is an unboxing cast, so rwReturnCode must arrive as a uint32 or the general
                // catch turns it into 53.
                iRetCode = (uint)result["rwReturnCode"];

                if (iRetCode == 0)
                {
                    // Output is copied only on firmware success, for a size other than eSIZE_0, and
                    // when the caller passed a non-null array. A null abyDataOut therefore means
                    // no output is wanted, and it stays null.
                    if ((eSizeOut != enSizeOut.eSIZE_0) && (abyDataOut != null))
                    {
                        abyDataOut = (byte[])result["Data"];
                    }
                }
                else
                {
                    string sError = "NativeExecMethod: " + iCmdType.ToString("X") + " returned " + iRetCode.ToString("X");
                }
            }
            #endregion
            catch (ManagementException me)
            {
                string sError = "NativeExecMethod ManagementException: " + me.ErrorInformation.ToString();
                iRV = (int)me.ErrorCode;
            }
            catch (Exception e)
            {
                string sError = "NativeExecMethod Exception: " + e.Message;
                iRV = 53;
            }
            m_log.LogTraceOutMessage(GetType().ToString(), "NativeExecMethod", "CompletedCmdType " + iCmdType.ToString() + " RetCode " + iRetCode.ToString("X"));
            return iRV;
        }

        #endregion
        /// <summary>
        /// This is sent as the Sign property of every hpqBDataIn instance.
        /// </summary>
        private static byte[] m_abySign = new byte[] { (byte)'S', (byte)'E', (byte)'C', (byte)'U' };

    }
}
