/*
 * Creates UserOperation wrappers from a user name, an existing operation handle, or another
 * operation made by this factory. Each path loads the enrolled credentials before returning, so
 * the wrapper joins the shared per-user cache and its EnrolledCredentials can be read.
 */
using System;
using System.Runtime.InteropServices;
using NorteNor.Interop.Core;

namespace NorteNor.Interop
{
    public class UserOperationFactory : IUserOperationFactory
    {
        public IUserOperation Create(IUserName userName)
        {
            using (DP.Trace.Hdr(this, "Create"))
            {
                // Validation fails here before any COM object is created.
                userName.Validate();
                var operation = new UserOperation(userName);
                operation.LoadEnrolledCredentials();
                // A user with nothing enrolled is refused with the exception that Marshal builds
                // from this HRESULT.
                if (operation.EnrolledCredentials == CredentialTypes.None)
                {
                    DP.Trace.Error("Credentials not enrolled: " + userName.GetFullSamName());
                    throw Marshal.GetExceptionForHR(unchecked((int)0x80070525));
                }
                return operation;
            }
        }
        public IUserOperation Create(UInt32 userOperationHandle)
        {
            using (DP.Trace.Hdr(this, "Create"))
            {
                // Handle 0 is rejected before attaching.
                if (userOperationHandle == 0)
                {
                    throw new ArgumentException("Operation handle cannot be 0.");
                }
                // Ownership is not taken, so disposing this wrapper calls Destroy only if the COM
                // object still reports IsOwner.
                var operation = new UserOperation(userOperationHandle);
                operation.LoadEnrolledCredentials();
                return operation;
            }
        }
        public IUserOperation Create(IUserOperation userOperation)
        {
            using (DP.Trace.Hdr(this, "Create"))
            {
                if (userOperation == null)
                {
                    throw new ArgumentNullException("userOperation");
                }
                var core = userOperation as IUserOperationCore;
                // Only wrappers that expose IUserOperationCore, such as those made here, can be
                // copied.
                if (!(userOperation is IUserOperationCore))
                {
                    throw new InvalidOperationException("Can not create user operation from instance, that created in another factory.");
                }
                // CreateFrom copies the COM operation and loads credentials itself, so no separate
                // load is needed.
                return UserOperation.CreateFrom(core);
            }
        }
    }
}
