namespace NorteNor.Interop
{
    public interface IUserName
    {
        string DisplayName { get; }
        string DomainName { get; }
        string SamName { get; }
        string UpnName { get; }
        UserType UserType { get; }
    }

    /// <summary>
    /// Name formats, numbered as the native DP_USER_NAME_TYPE they are passed as.
    /// </summary>
    public enum UserNameType : uint
    {
        DomainSamName = 3,
        Sam = DomainSamName,
        SamUser = DomainSamName,
        NT4 = DomainSamName,
        DownLevelLogonName = DomainSamName,
        SamUserName = 4,
        UpnName = 6,
        Sid = 8,
        SidString = Sid,
        AltusUser = 9
    }

    public enum UserType
    {
        ActiveDirectoryUser,
        eVUT_WINDOWS = ActiveDirectoryUser,
        AltusUser
    }

    public static class UserNameExtensions
    {
        /// <summary>
        /// "DOMAIN\sam", or the SAM name alone when there is no domain, or the UPN when there is
        /// no SAM name.
        /// </summary>
        public static string GetFullSamName(this IUserName userName)
        {
            if (string.IsNullOrEmpty(userName.SamName))
                return userName.UpnName;
            return string.IsNullOrEmpty(userName.DomainName) ? userName.SamName : userName.DomainName + "\\" + userName.SamName;
        }
    }
}
