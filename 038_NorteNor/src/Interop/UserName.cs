using System;

namespace NorteNor.Interop
{
    public sealed class UserName : IUserName
    {
        public string DisplayName { get; private set; }
        public string DomainName { get; private set; }
        public string SamName { get; private set; }
        public string UpnName { get; private set; }
        public UserType UserType { get; private set; }

        public static IUserName GetCurrent()
        {
            return Parse(GetDomainName() + "\\" + Environment.UserName);
        }

        public static string GetDomainName()
        {
            return Environment.UserDomainName;
        }

        /// <summary>The domain a typed name signs in to; this machine's domain while none is typed.</summary>
        public static string GetDomainName(string userName)
        {
            if (string.IsNullOrWhiteSpace(userName))
                return GetDomainName();
            var at = userName.IndexOf('@');
            return at < 0 ? Parse(userName).DomainName : userName.Substring(at + 1);
        }

        /// <summary>
        /// "DOMAIN\sam" and "user@domain" are read as such; a bare name is a local account of
        /// this machine. A name with an empty part or a second separator throws FormatException.
        /// </summary>
        public static IUserName Parse(string userName)
        {
            if (string.IsNullOrWhiteSpace(userName))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(userName));
            if (userName.Contains("\\"))
                return Parse(userName, UserNameType.DomainSamName);
            if (userName.Contains("@"))
                return Parse(userName, UserNameType.UpnName);
            return Parse(Environment.MachineName + "\\" + userName, UserNameType.DomainSamName);
        }

        public static IUserName Parse(string userName, UserNameType nameType)
        {
            if (string.IsNullOrWhiteSpace(userName))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(userName));
            var result = new UserName { DisplayName = userName, UserType = UserType.ActiveDirectoryUser };
            switch (nameType)
            {
                case UserNameType.AltusUser:
                    result.UserType = UserType.AltusUser;
                    result.SamName = userName;
                    break;
                case UserNameType.UpnName:
                    if (userName.Split('@').Length != 2 || userName.StartsWith("@") || userName.EndsWith("@"))
                        throw new FormatException("Malformed user name: " + userName);
                    result.UpnName = userName;
                    break;
                case UserNameType.DomainSamName:
                case UserNameType.SamUserName:
                    var i = userName.IndexOf('\\');
                    if (i == 0 || i != userName.LastIndexOf('\\') || userName.EndsWith("\\"))
                        throw new FormatException("Malformed user name: " + userName);
                    result.DomainName = i < 0 ? null : userName.Substring(0, i);
                    result.SamName = userName.Substring(i + 1);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(nameType), nameType, null);
            }
            return result;
        }

        public override string ToString()
        {
            return this.GetFullSamName();
        }
    }
}
