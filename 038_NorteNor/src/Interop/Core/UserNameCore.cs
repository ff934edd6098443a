/*
 * Picks one identifying name and its kind from an IUserName according to its user type, and throws
 * ArgumentException when that type has no usable name. ValidationExtensions.Validate builds one of
 * these for each user name it checks.
 */
namespace NorteNor.Interop.Core
{
    internal class UserNameCore
    {
        public string OriginalUserName { get; set; }
        public UserNameType OriginalUserNameType { get; set; }
        /// <summary>
        /// When construction succeeds, both properties are set, because every branch that leaves
        /// them unset throws.
        /// </summary>
        public UserNameCore(IUserName userName)
        {
            if (userName == null)
                throw new System.ArgumentNullException("userName");
            DP.Trace.Message("Tries get user name");
            if (userName.UserType == UserType.ActiveDirectoryUser)
            {
                // For directory users, the domain plus SAM name wins, and the UPN is used only
                // when either of those is blank or whitespace.
                if (!string.IsNullOrWhiteSpace(userName.SamName) && !string.IsNullOrWhiteSpace(userName.DomainName))
                {
                    OriginalUserName = userName.GetFullSamName();
                    OriginalUserNameType = UserNameType.DomainSamName;
                }
                else if (!string.IsNullOrWhiteSpace(userName.UpnName))
                {
                    OriginalUserName = userName.UpnName;
                    OriginalUserNameType = UserNameType.UpnName;
                }
                else
                    throw new System.ArgumentException("User name has invalid format for Active Directory user.", "userName");
            }
            else if (userName.UserType == UserType.AltusUser)
            {
                // Altus users need only the SAM name; the domain and UPN are not consulted.
                if (!string.IsNullOrWhiteSpace(userName.SamName))
                {
                    OriginalUserName = userName.SamName;
                    OriginalUserNameType = UserNameType.AltusUser;
                }
                else
                    throw new System.ArgumentException("User name has invalid format for Altus user.", "userName");
            }
            else
                throw new System.ArgumentException("User name has invalid type.", "userName");
            DP.Trace.Message("Calculated name: " + OriginalUserName + " Type " + OriginalUserNameType);
        }
    }
}
