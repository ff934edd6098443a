/*
 * Defines the COM contract for verifying identity: callers set dialog text, a parent window and an
 * optional dynamic policy, then call Authenticate or Identify.
 */
using System;
using System.Runtime.InteropServices;

namespace NorteNor.OBVIZA.Authentication.Com
{
    [ComVisible(true)]
    [Guid("B85001F3-A00E-4160-9B8C-EEDFBFFE309A")]
    public interface IVerifyIdentity
    {
        string Title { get; set; }
        string Description { get; set; }
        int AvailableUserType { get; set; }
        IntPtr ParentHwnd { get; set; }
        LanmeRel.IDynamicPolicyCompute DynamicPolicy { get; set; }
        bool Authenticate(uint operationHandle);
        uint Identify(string defaultUserName, int defaultUserNameType);
    }
}
