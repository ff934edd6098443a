/*
 * Asks the Windows network API whether the local machine or a named computer is joined to a domain
 * or workgroup, and returns that name. The overloads funnel into one method that calls
 * NetGetJoinInformation, copies the name out of the buffer the API allocates, frees that buffer,
 * and reports the join status through a ref parameter. IsSystemDomainMember builds on it for the
 * local machine.
 */
namespace CalviRio
{
    using System;
    using System.Runtime.InteropServices;

    internal class DomainMembership
    {
        private const int ErrorSuccess = 0;

        [DllImport("Netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr Buffer);

        [DllImport("Netapi32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
        private static extern int NetGetJoinInformation([In, MarshalAs(UnmanagedType.LPWStr)] string server, out IntPtr domain, out NetJoinStatus status);

        public static string GetJoinedDomain()
        {
            return GetJoinedDomain(null);
        }

        public static string GetJoinedDomain(string computerName)
        {
            NetJoinStatus unknownStatus = NetJoinStatus.NetSetupUnknownStatus;
            return GetJoinedDomain(computerName, ref unknownStatus);
        }

        public static string GetJoinedDomain(string computerName, ref NetJoinStatus JoinStatus)
        {
            // An empty name becomes null, which makes the API query the local computer.
            if ((computerName != null) && (computerName.Length == 0))
            {
                computerName = null;
            }
            int num = 0;
            string s = null;
            IntPtr zero = IntPtr.Zero;
            // JoinStatus is reset first so a failed call leaves it at NetSetupUnknownStatus.
            NetJoinStatus status = JoinStatus = NetJoinStatus.NetSetupUnknownStatus;
            NetJoinStatus unknownStatus = status;
            try
            {
                num = NetGetJoinInformation(computerName, out zero, out unknownStatus);
                if (num == 0)
                {
                    JoinStatus = unknownStatus;
                    // Only the domain and workgroup statuses carry a name in the buffer; for any
                    // other status s stays null.
                    switch (unknownStatus)
                    {
                        case NetJoinStatus.NetSetupDomainName:
                        case NetJoinStatus.NetSetupWorkgroupName:
                            s = Marshal.PtrToStringUni(zero);
                            break;
                    }
                }
            }
            finally
            {
                // Freeing in finally releases the API-allocated buffer even if copying the string
                // throws.
                if (zero != IntPtr.Zero)
                {
                    NetApiBufferFree(zero);
                    zero = IntPtr.Zero;
                }
            }
            // Callers get an empty string rather than null. For example, an unjoined machine
            // reports status 1, s stays null, and the method returns "" with JoinStatus reset to
            // 0.
            if (s == null)
            {
                s = "";
                JoinStatus = NetJoinStatus.NetSetupUnknownStatus;
            }
            return s;
        }

        public static bool IsSystemDomainMember()
        {
            bool flag = false;
            NetJoinStatus unknownStatus = NetJoinStatus.NetSetupUnknownStatus;
            string joinedDomain = GetJoinedDomain(null, ref unknownStatus);
            // A workgroup name gives false, because only the domain status counts.
            if (((joinedDomain != null) || (joinedDomain.Length != 0)) && (unknownStatus == NetJoinStatus.NetSetupDomainName))
            {
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// The values mirror the NETSETUP_JOIN_STATUS codes the API returns.
        /// </summary>
        public enum NetJoinStatus
        {
            NetSetupDomainName = 3,
            NetSetupUnjoined = 1,
            NetSetupUnknownStatus = 0,
            NetSetupWorkgroupName = 2
        }
    }
}
