/*
 * Holds a string value that is accepted only when it fits a maximum length and matches a regular
 * expression, both fixed when the instance is built. Every write, from a constructor or the Value
 * setter, goes through Set. Set leaves the old value in place when either check fails.
 */
using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace AlleLio.GalraRo.Xml
{
    [ComVisible(false)]
    public class CRegExValidatedType
    {
        protected uint uMaxLen = UInt32.MaxValue;

        protected string sValue = "";

        /// <summary>
        /// An empty pattern makes Validate return false, so an instance with no pattern rejects
        /// every value.
        /// </summary>
        protected string sRegEx = "";

        public CRegExValidatedType()
        {
        }

        public CRegExValidatedType(string sInput, string sRegEx)
        {
            this.sRegEx = sRegEx;
            Set(sInput);
        }
        
        public CRegExValidatedType(string sInput, string sRegExInput, uint uLen)
        {
            uMaxLen = uLen;
            sRegEx = sRegExInput;
            Set(sInput);
        }
       
        protected void Set(string sInput)
        {
            // A null input throws from Length before validation.
            if (sInput.Length > uMaxLen)
            {
                throw (new ChpqXmlException("Invalid RegExValidated value passed. Length is greater than 1024 characters."));
            }

            if (Validate(sInput))
            {
                sValue = sInput;
            }
            else
            {
                throw (new ChpqXmlException("Invalid RegExValidated value passed. Format check failed."));
            }
        }

        public bool Validate(string sInput)
        {
            bool bRet = false;

            if (sRegEx == "")
            {
                bRet = false;
            }
            else
            {
                // Regex.IsMatch succeeds when the pattern matches anywhere in the input, unless
                // the pattern itself is anchored with ^ and $.
                bRet = Regex.IsMatch(sInput, sRegEx);
            }

            return bRet;
        }

        public override string ToString()
        {
            return sValue;
        }

        public string Value
        {
            get { return sValue; }
           set { Set(value); }
        }

        public virtual string Pattern
        {
            get { return sRegEx; }
            set { sRegEx = value; }
        }
    }
}
