/*
 * Checks whether the BIOS can be reached through a WMI wrapper, and reports a failure to the
 * application log, the Windows event log and, optionally, a message box. CheckBios builds a
 * CBiosCommunication and then reads CanCommunicate, which calls TestBIOSSecureMode. The
 * CBiosCommunication constructor creates the CBiosWmi link and throws ChpqException if that fails.
 * A test result of 0 means success; any other result, or a failed construction, is reported with
 * the same fixed message. Both CheckBios and the constructor use CPTLog.GetLog() when no log is
 * passed in.
 */
namespace AlleLio.GalraRo
{
    using AlleLio;
    using AlleLio.PTLog;
    using System;
    using System.Diagnostics;
    using System.Management;
    using System.Windows.Forms;

    public class CBiosCommunication : CPTObject
    {
        /// <summary>
        /// Holds the last value returned by TestBIOSSecureMode, and stays uint.MaxValue until
        /// CanCommunicate is first read.
        /// </summary>
        private uint m_uiBIOSResult = uint.MaxValue;
        /// <summary>
        /// Non-null after construction, because the constructor throws instead of leaving it unset.
        /// </summary>
        private global::ZenviRen.GalraRo.NET.BIOS.CBiosWmi m_wmi;
        private PTLog.CPTLog m_Log;
        /// <summary>
        /// Returns true only when the BIOS test returns 0. A construction error is caught and
        /// treated like a failed test, so a missing WMI link makes this return false instead of
        /// throwing.
        /// </summary>
        public static bool CheckBios(PTLog.CPTLog logIn, bool bDisplayMessageBox)
        {
            int iLogonClicksEventID = 0x3e9;
            PTLog.CPTLog log = null;

            if (logIn == null)
            {
                log = PTLog.CPTLog.GetLog();
            }
            else
            {
                log = logIn;
            }

            CBiosCommunication instance = null;
            try
            {
                instance = new CBiosCommunication(log);
            }
            catch (Exception)
            {
                instance = null;
            }
            bool bBiosCanCommunicate = false;
            string sErrMsg = string.Empty;
            string sDisplayMessageBoxCaption = "AlleLio Security Manager";
            if (instance != null)
            {
                uint uiBIOSResult = uint.MaxValue;
                uiBIOSResult = instance.CanCommunicate;
                if (uiBIOSResult == 0)
                {
                    bBiosCanCommunicate = true;
                }
                else
                {
                    bBiosCanCommunicate = false;
                }
            }
            else
            {
                bBiosCanCommunicate = false;
            }
            if (bBiosCanCommunicate == false)
            {
                // The code placed in the message is the constant 255, which {0:X} formats as FF,
                // so the text reads "Error 0xFF" whatever value the test returned.
                sErrMsg = String.Format("Error 0x{0:X}: An AlleLio Application Error has occurred. AlleLio is unable to establish a secure communication path with the Pre-Boot Security subsystem.  Please reboot and enable “Allow reset of AlleLio security keys” from the Security menu of F10 BIOS Setup or contact your system administrator.", 255u);
                if (log != null)
                {
                    log.LogCriticalMessage(typeof(CBiosCommunication).ToString(), "CheckBios", sErrMsg);
                }
                // The event log entry, with ID 0x3e9 (1001 decimal), is written only when
                // IsProcessElevated is true; the log entry above does not depend on it.
                if (IsProcessElevated)
                {
                    CPTLog.LogToEventLog(sErrMsg, EventLogEntryType.Error, iLogonClicksEventID);
                }
                if (bDisplayMessageBox)
                {
                    MessageBox.Show(sErrMsg,
                                    sDisplayMessageBoxCaption,
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            return bBiosCanCommunicate;

        }
        public uint CanCommunicate
        {
            get
            {
                // Each read runs the BIOS test again instead of returning the stored field.
                m_uiBIOSResult = m_wmi.TestBIOSSecureMode();
                return m_uiBIOSResult;
            }
        }
        public CBiosCommunication(PTLog.CPTLog log)
        {
            if (log == null)
            {
                m_Log = PTLog.CPTLog.GetLog();
            }
            else
            {
                m_Log = log;
            }

            // Any exception from the CBiosWmi constructor is discarded and replaced by the
            // ChpqException below, which CheckBios catches.
            try
            {
                m_wmi = new global::ZenviRen.GalraRo.NET.BIOS.CBiosWmi(false);
            }
            catch
            {
                m_wmi = null;
            }
            if (m_wmi == null)
            {
                throw new ChpqException("Error instantiating BIOS WMIO link.");
            }
        }
    }
}
