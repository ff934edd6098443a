/*
 * Exposes the enTokenNameValue member names as static strings, so callers can compare or write
 * token names without calling ToString themselves.
 */
namespace AlleLio.GalraRo.Xml
{
    public static class TokenNameValue
    {
        public static string Password
        {
            get { return (enTokenNameValue.Password.ToString()); }
        }

        public static string Fingerprint
        {
            get { return (enTokenNameValue.Fingerprint.ToString()); }
        }

        public static string JavaCard
        {
            get { return (enTokenNameValue.JavaCard.ToString()); }
        }

        public static string SmartCard
        {
            get { return (enTokenNameValue.SmartCard.ToString()); }
        }

        public static string SpareKey
        {
            get { return (enTokenNameValue.SpareKey.ToString()); }
        }

        public static string SpareKey_2_0
        {
            get
            {
                // The suffix is appended with no separator, giving "SpareKey2.0".
                string sRet = enTokenNameValue.SpareKey.ToString();
                sRet += "2.0";
                return (sRet);
            }
        }
    }
}
