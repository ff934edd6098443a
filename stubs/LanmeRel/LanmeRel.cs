// Stand-in for the LanmeRel COM type library: the dynamic policy class. There is no COM here, so
// it is a .NET class; it reads the operation's user and logon policy from the DPFPApi stand-in.
using System;
using System.Runtime.InteropServices;

namespace LanmeRel
{
    /// <summary>
    /// Shadows the embedded-type marker on 025's declaration compiled here, so it is a plain
    /// interop type that other assemblies can name and implement.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
    }

    public interface IDynamicPolicyConfig
    {
        void SetAdditionalPolicy(object additionalPolicy);
    }

    /// <summary>
    /// CLSID 4CD473FD-B6D8-4EB1-883F-FD157005C625: the policy that applies to one operation or user,
    /// each entry of the user's logon policy with the additional credentials added. Identification
    /// has no user yet, so it has no dynamic policy (an empty one: the caller keeps its default).
    /// </summary>
    [Guid("4CD473FD-B6D8-4EB1-883F-FD157005C625")]
    public class DynamicPolicyImpl : IDynamicPolicyConfig, IDynamicPolicyCompute
    {
        private ulong additional;

        public void SetAdditionalPolicy(object additionalPolicy)
        {
            additional = Convert.ToUInt64(additionalPolicy);
        }

        public ulong[] GetPolicyByOperation(uint operation)
        {
            IntPtr auth;
            Check(DPFPGetAuthenticationInfo(operation, 1, out auth));
            try
            {
                return GetPolicyByUserName(Marshal.PtrToStringUni(Marshal.ReadIntPtr(auth)), 3);
            }
            finally
            {
                DPFPBufferFree(auth);
            }
        }

        public ulong[] GetPolicyByUserName(string userName, uint type)
        {
            IntPtr info = IntPtr.Zero;
            Check(DPFPGetUserInfo(userName, type, 4, ref info));
            try
            {
                var result = new ulong[Marshal.ReadInt32(info, 4)];
                for (int i = 0; i < result.Length; i++)
                    result[i] = (ulong)Marshal.ReadInt64(info, 8 + 8 * i) | additional;
                return result;
            }
            finally
            {
                DPFPBufferFree(info);
            }
        }

        public ulong[] GetIdentificationPolicy()
        {
            return new ulong[0];
        }

        private static void Check(int hresult)
        {
            if (hresult < 0)
                Marshal.ThrowExceptionForHR(hresult);
        }

        [DllImport("DPFPApi.dll")] private static extern int DPFPGetAuthenticationInfo(uint operation, int level, out IntPtr info);
        [DllImport("DPFPApi.dll")] private static extern int DPFPGetUserInfo([MarshalAs(UnmanagedType.LPWStr)] string userName, uint nameType, uint level, ref IntPtr info);
        [DllImport("DPFPApi.dll")] private static extern void DPFPBufferFree(IntPtr buffer);
    }
}
