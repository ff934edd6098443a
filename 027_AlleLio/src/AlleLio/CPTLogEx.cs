/*
 * Exposes a COM-callable logging entry point that forwards each message to the shared PTLog.CPTLog
 * instance, converting the caller's ZenviRen log level into PTLog.enLogLevel.
 */
namespace AlleLio
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ClassInterface(ClassInterfaceType.None)]
    public class CPTLogEx : IPTLogEx
    {
        // Methods
        public CPTLogEx()
        {
        }

        [ComVisible(true)]
        public int LogMessageEx(global::ZenviRen.enLogLevelEx eLogLevel, string sIdentity, string sSubIdentity, string sMessage)
        {
            PTLog.CPTLog log = PTLog.CPTLog.GetLog();
            if (log != null)
            {
                // Mapped by name: Critical and User are numbered differently in the two enums.
                log.LogMessageEx((PTLog.enLogLevel)System.Enum.Parse(typeof(PTLog.enLogLevel), eLogLevel.ToString()), sIdentity, sSubIdentity, sMessage);
            }
            // Returns 0 whether or not a log instance was available to write to.
            return 0;
        }
    }
}
