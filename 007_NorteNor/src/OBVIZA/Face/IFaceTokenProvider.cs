/*
 * Contract implemented by FaceTokenProvider, which FaceModule registers per lifetime scope. It
 * covers support and connection checks, per-user enrollment and deletion, and authentication
 * sessions.
 */
using NorteNor.Interop;

namespace NorteNor.OBVIZA.Face {
    public interface IFaceTokenProvider {
        bool IsSupported();
        bool IsConnected();
        bool IsPreEnrolled(IUserOperation userOperation);
        void Enroll(IUserOperation userOperation);
        void Delete(IUserOperation userOperation);
        IAuthenticationScope GetAuthenticationScope(IUserOperation userOperation);
    }
}
