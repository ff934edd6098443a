using System;

namespace Intel.Authenticate.Face.Helpers
{
    // The sample's helper contracts, as its PTD PIN copy (017) declares them.
    public interface IIaAccessor : IDisposable
    {
        uint EnrollFactorEx(IntPtr hSession, string factorName, string userSID, uint uiMode, byte[] data, int dataSize, IntPtr ctx);
        uint AuthenticatedUnenrollFactorEx(IntPtr hSession, string factorName, string userSID, IntPtr ctx);
        uint CheckFactorEnrollmentEx(IntPtr hSession, string factorName, string userSID, byte[] data, int dataSize);
    }

    public interface IIaDllFinder
    {
        string GetDllPath();
        IntPtr LoadLibrary(string mfaLibraryPath);
        bool UnloadLibrary(IntPtr mfaDllPtr);
    }

    public interface IPageControl
    {
        IIaAccessor GetIaAccessor();
        void SetIaAccessor(IIaAccessor iaAccessor);
        void ExecuteAction(IaAction action);
    }

    /// <summary>
    /// The actions of the enrollment page on the MFA library.
    /// </summary>
    public enum IaAction
    {
        Check,
        Enroll,
        UnEnroll
    }

    /// <summary>
    /// The page that shows the result of an action; the page control hands each result to it.
    /// </summary>
    public interface IResultPage
    {
        void UpdatePage(ControlResponse response);
    }
}
