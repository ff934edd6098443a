/*
 * Declares a policy surface with three write-only strings (IA, IAPK, IATP), three read-only status
 * strings and a Reset call.
 */
namespace Brivovik.WMI.Provider
{
    public enum IntelAuthenticateSupportEnum
    {
        Supported,
        HardwareNotSupported,
        SoftwareNotSupported,
        /// <summary>
        /// NotSupported is pinned to 4, so the values run 0, 1, 2 and 4, with no 3.
        /// </summary>
        NotSupported = 4
    }
    public enum IntelAuthenticateStateEnum
    {
        NotInstalled,
        Active
    }

    public interface ICM_IntelAuthPolicy
    {
        string IA { set; }
        string IAPK { set; }
        string IATP { set; }

        string IAState { get; }
        string Supported { get; }
        string IsValidPolicyInstalled { get; }

        void Reset();
    }
}
