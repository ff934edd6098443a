using System;
using System.Runtime.CompilerServices;
using NorteNor.Interop;
using NorteNor.Interop.Core;

namespace NorteNor.OBVIZA.Management.Extensions
{
    /// <summary>
    /// The trace and enrollment helpers that the administrative page calls on its own objects.
    /// </summary>
    internal static class ManagementExtensions
    {
        public static IDisposable Hdr<T>(this T instance, [CallerMemberName] string methodName = null)
        {
            return DP.Trace.Hdr(instance, methodName);
        }

        public static void Error(this Exception exception)
        {
            DP.Trace.Error(exception);
        }

        /// <summary>The user operation's core records the enrollment state of a credential.</summary>
        public static void SetCredentialEnrollmentState(this IUserOperation userOperation, CredentialTypes credential, bool isEnrolled)
        {
            ((IUserOperationCore)userOperation).SetCredentialEnrollmentState(credential, isEnrolled);
        }
    }
}
