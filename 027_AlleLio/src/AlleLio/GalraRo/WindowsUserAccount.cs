/*
 * Looks up one Windows account by domain and name through a WMI query on Win32_Account, and keeps
 * a snapshot of its SID, SID type, local flag, caption, description, status and install date. All
 * the work happens in the constructor, and the properties only return the stored values. EscapeWql
 * prepares the quoted values in the query, and ToDateTime turns the DMTF install date into a
 * DateTime. Any exception during the query or parsing is caught, which leaves each field with
 * whatever value it held at that point.
 */
using System;
using System.Management;
using AlleLio.GalraRo.WmiClassesStrongTyped;
using System.Runtime.InteropServices;

namespace AlleLio.GalraRo
{
    [ComVisible(false)]
    public class WindowsUserAccount
    {
        private string _sDomain = null;
        private string _sName = null;
        private string _sSid = null;
        private bool _bLocalAccount = false;
        /// <summary>
        /// These defaults are what the properties return when no account matches: an invalid SID
        /// type, empty text, a null SID, and the object's creation time as the install date.
        /// </summary>
        private CWin32_UserAccount.SIDTypeValue _eSidType = CWin32_UserAccount.SIDTypeValue.SidTypeInvalid;
        private string _sCaption = "";
        private string _sDescription = "";
        private string _sStatus = "";
        private DateTime _dtInstallDate = DateTime.Now;

        public WindowsUserAccount(System.String sDomain, System.String sName)
        {
            _sDomain = sDomain;
            _sName = sName;
            try
            {
                // Both values are escaped before being placed inside the double-quoted WQL
                // literals, and a null value adds nothing to the string.
                string strQuery =
                        @"SELECT * from Win32_Account where Domain=""" +
                        EscapeWql(sDomain) + @""" and Name=""" + EscapeWql(sName) + @"""";

                ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(strQuery);
                ManagementObjectCollection oReturnCollection = oSearcher.Get();
                // If several objects match, each one overwrites the fields, so the last one
                // returned wins.
                foreach (ManagementObject oReturn in oReturnCollection)
                {
                    // A missing property makes ToString throw here, and the exception is caught
                    // below, so fields already set in this pass keep their new values.
                    _sCaption = oReturn["Caption"].ToString();
                    _sDescription = oReturn["Description"].ToString();
                    _sSid = oReturn["SID"].ToString();
                    _eSidType = (CWin32_UserAccount.SIDTypeValue)byte.Parse(oReturn["SIDType"].ToString());
                    _bLocalAccount = bool.Parse(oReturn["LocalAccount"].ToString());
                    _sStatus = oReturn["Status"].ToString();
                    if (oReturn["InstallDate"] == null)
                    {
                        _dtInstallDate = DateTime.MinValue;
                    }
                    else
                    {
                        _dtInstallDate = ToDateTime(oReturn["InstallDate"].ToString());
                        // The parsed time is shifted back by the local zone's current UTC offset,
                        // for example three hours earlier at an offset of plus three hours.
                        _dtInstallDate = _dtInstallDate.AddTicks(-TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Ticks);
                    }
                }
            }
            catch (Exception e)
            {
                string s = e.Message;
            }
        }

        public System.String Domain
        {
            get
            {
                return _sDomain;
            }
        }

        public System.String Name
        {
            get
            {
                return _sName;
            }
        }

        public System.String Sid
        {
            get
            {
                return _sSid;
            }
        }

        public CWin32_UserAccount.SIDTypeValue SidType
        {
            get
            {
                return _eSidType;
            }
        }

        public System.Boolean LocalAccount
        {
            get
            {
                return _bLocalAccount;
            }
        }

        public System.String Description
        {
            get
            {
                return _sDescription;
            }
        }
        public System.String Caption
        {
            get
            {
                return _sCaption;
            }
        }
        public System.String Status
        {
            get
            {
                return _sStatus;
            }
        }
        public System.DateTime InstallDate
        {
            get
            {
                return _dtInstallDate;
            }
        }

        /// <summary>
        /// Backslashes are doubled first, and then each double quote gets a backslash, so a name
        /// such as x"y becomes x\"y and the backslashes added for quotes are not doubled again.
        /// </summary>
        private static string EscapeWql(string sValue)
        {
            if (sValue == null)
            {
                return null;
            }
            return sValue.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Expects the 25-character layout yyyymmddHHMMSS.mmmmmmsUUU, and any other length or an
        /// empty string gives DateTime.MinValue. A field of asterisks keeps its default: the
        /// current year, month and day 1, and zero for the time parts. Only the first three of the
        /// six fractional digits are read, as milliseconds, and the trailing sign and offset are
        /// never read.
        /// </summary>
        private DateTime ToDateTime(String sDmtfDate)
        {
            int year = DateTime.Now.Year;
            int month = 1;
            int day = 1;
            int hour = 0;
            int minutes = 0;
            int seconds = 0;
            int milliseconds = 0;

            // Validate the length of the datetime string
            string dmtfDateTime = sDmtfDate;
            if (dmtfDateTime == "" || dmtfDateTime == null)
            {
                return DateTime.MinValue;
            }
            if (dmtfDateTime.Length != 25)
            {
                return DateTime.MinValue;
            }

            // Get the year.
            string sSubStr = dmtfDateTime.Substring(0, 4);
            if (("****" != sSubStr))
            {
                year = int.Parse(sSubStr);
            }
            // Get the month.
            sSubStr = dmtfDateTime.Substring(4, 2);
            if ("**" != sSubStr)
            {
                month = int.Parse(sSubStr);
            }
            // Get the day.
            sSubStr = dmtfDateTime.Substring(6, 2);
            if ("**" != sSubStr)
            {
                day = int.Parse(sSubStr);
            }
            // Get the hour.
            sSubStr = dmtfDateTime.Substring(8, 2);
            if ("**" != sSubStr)
            {
                hour = int.Parse(sSubStr);
            }
            // Get the minute.
            sSubStr = dmtfDateTime.Substring(10, 2);
            if ("**" != sSubStr)
            {
                minutes = int.Parse(sSubStr);
            }
            // Get the second.
            sSubStr = dmtfDateTime.Substring(12, 2);
            if ("**" != sSubStr)
            {
                seconds = int.Parse(sSubStr);
            }
            // Get the milliseconds.
            sSubStr = dmtfDateTime.Substring(15, 3);
            if ("***" != sSubStr)
            {
                milliseconds = int.Parse(sSubStr);
            }

            // Out-of-range parts, such as a month of 13, make this constructor throw instead of
            // returning MinValue, and non-digit text makes int.Parse throw earlier.
            return new DateTime(year, month, day, hour, minutes, seconds, milliseconds);
        }
    }
}
