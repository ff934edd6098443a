/*
 * A static helper that reports whether a user still lacks a credential a policy calls for.
 */
using System.Linq;
using NorteNor.Interop;

namespace NorteNor.OBVIZA.Management {
	#region helper functions
	/// <summary>
	/// Provides methods to validate polices
	/// </summary>
	static class PolicyValidator {
		/// <summary>
		/// An empty or all-None policy returns false. Swipe, Rfid and None are ignored, and any
		/// remaining type found in EnrolledCredentials through HasFlag returns false.
		/// </summary>
		public static bool HasUncompletedPolicy(IUserOperation userOperation, CredentialTypes[] policy) {
			if (policy.Length == 0)
				return false;
			if (policy.All(p => p == CredentialTypes.None))
				return false;
			return !policy.Where(p => p != CredentialTypes.Swipe && p != CredentialTypes.Rfid && p != CredentialTypes.None)
				.Any(p=> userOperation.EnrolledCredentials.HasFlag(p));
		}	
	}
	#endregion
}
