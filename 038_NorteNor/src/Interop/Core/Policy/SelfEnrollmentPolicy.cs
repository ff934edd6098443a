namespace NorteNor.Interop.Core.Policy
{
    /// <summary>
    /// Policy implementation for self enroll policy. Each policy must have
    /// user friendly name and key, where policy will exist.
    /// 
    /// Policy value is {@link CrednetialTypes[]} .
    /// </summary>
    internal class SelfEnrollmentPolicy : SimplePolicy<CredentialTypes[]>
    {
        /// <summary>
        /// Read-only for both users and admins. Without edit rights Initialize skips the group
        /// policy lookup, and Write and Delete always throw.
        /// </summary>
        public SelfEnrollmentPolicy()
            : base("SelfEnrollmentPolicy", PolicyNames.PolicyKeysMapping["58B77664-3602-406D-B428-23479CEBE4E3"], PolicyEditRights.CanReadByUser | PolicyEditRights.CanReadByAdmin, null)
        {
        }
    }
}
