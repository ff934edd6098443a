/*
 * Adds trust checks to the logging base by handing each one to a CValidator created in both
 * constructors and held in m_validator. The Assert and Kill methods and the ProcessAssembly,
 * AllAssemblies, Error and Exception properties pass straight through to that object. Each
 * TryAssert method also writes a warning through the inherited LogWarningMessage when its check
 * returns false. Both constructors first run a CPTLogger constructor, so a missing log throws
 * ChpqException before any validator is created.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.DirectoryServices;
using System.Collections.Generic;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;

namespace AlleLio.GalraRo
{
    using AlleLio.PTLog;

    /// <summary>
    /// CPTLoggerValidator
    ///   This class is a direct sub-class of the CPTLogger class, and therefore does everything
    ///   the CPTLogger class can do.  In addition, this class implements IPtTrust by
    ///   delegating the trust checks to a CValidator object.
    /// </summary>
    [ComVisible(false)]
    public class CPTLoggerValidator : CPTLogger, IPtTrust
    {

        /// <summary>
        /// Set by SetValidator in both constructors; the members below use it without a null check.
        /// </summary>
        protected CValidator m_validator;

        /// <summary>
        /// Declared with new, so this validator value is reached only through a
        /// CPTLoggerValidator-typed reference, not through a base-class one.
        /// </summary>
        new public CPTAssembly ProcessAssembly
        {
            get { return m_validator.ProcessAssembly; }
        }
        new public Dictionary<Assembly, CPTAssembly> AllAssemblies
        {
            get { return m_validator.AllAssemblies; }
        }

        /// <summary>
        /// Reports the validator's state; nothing in the logging side of this class changes it.
        /// </summary>
        public bool Error
        {
            get { return m_validator.Error; }
        }
        public ChpqException Exception
        {
            get { return m_validator.Exception; }
        }


        // Default Constructor
        public CPTLoggerValidator()
        {
            SetValidator();
        }

        // Constructor used to create a validator with a specific, provided log object.
        public CPTLoggerValidator(CPTLog log)
            : base(log)
        {
            SetValidator();
        }

        /// <summary>
        /// Replaces any existing validator with a fresh CValidator, so a later call drops the state
        /// behind Error and Exception.
        /// </summary>
        protected void SetValidator()
        {
            m_validator = new CValidator();
        }



        #region IPtTrust Members

        /// <summary>
        /// Passes straight to the validator and writes no log entry, unlike TryAssertTrust.
        /// </summary>
        public void AssertTrust()
        {
            m_validator.AssertTrust();
        }

        public void AssertFullTrust()
        {
            m_validator.AssertFullTrust();
        }

        public void AssertDebug()
        {
            m_validator.AssertDebug();
        }

        public void AssertIsSameUser()
        {
            m_validator.AssertIsSameUser();
        }
        public void AssertIsAdminUser()
        {
            m_validator.AssertIsAdminUser();
        }        


        public void AssertAll()
        {
            m_validator.AssertAll();
        }


        /// <summary>
        /// The Kill methods also pass straight through, because this class keeps no trust state of
        /// its own.
        /// </summary>
        public void KillTrust()
        {
            m_validator.KillTrust();
        }

        public void KillFullTrust()
        {
            m_validator.KillFullTrust();
        }

        public void KillDebug()
        {
            m_validator.KillDebug();
        }

        public void KillIsSameUser()
        {
            m_validator.KillIsSameUser();
        }
        public void KillIsAdminUser()
        {
            m_validator.KillIsAdminUser();
        }

        public void KillAll()
        {
            m_validator.KillAll();
        }


        /// <summary>
        /// The warning uses the runtime type name as identity and the method name as sub-identity,
        /// so a subclass's name shows in the log; nothing is written when the log is null or
        /// Warning is below its MinLogLevel.
        /// </summary>
        public bool TryAssertTrust()
        {
            bool bAssertTrust = m_validator.TryAssertTrust();

            if ( !bAssertTrust )
            {
                LogWarningMessage(this.GetType().ToString(), "TryAssertTrust()", "AssertionFailed");
            }

            return bAssertTrust;
        }
        public bool TryAssertFullTrust()
        {
            bool bAssertFullTrust = m_validator.TryAssertFullTrust();

            if ( !bAssertFullTrust )
            {
                LogWarningMessage(this.GetType().ToString(), "TryAssertFullTrust()", "AssertionFailed");
            }

            return bAssertFullTrust;
        }
        public bool TryAssertDebug()
        {
            bool bAssertDebug = m_validator.TryAssertDebug();

            if ( !bAssertDebug )
            {
                LogWarningMessage(this.GetType().ToString(), "TryAssertDebug()", "AssertionFailed");
            }

            return bAssertDebug;
        }
        public bool TryAssertIsSameUser()
        {
            bool bAssertIsSameUser = m_validator.TryAssertIsSameUser();

            if ( !bAssertIsSameUser )
            {
                LogWarningMessage(this.GetType().ToString(), "TryAssertIsSameUser()", "AssertionFailed");
            }

            return bAssertIsSameUser;
        }
        public bool TryAssertIsAdminUser()
        {
            bool bAssertIsAdminUser = m_validator.TryAssertIsAdminUser();

            if ( !bAssertIsAdminUser )
            {
                LogWarningMessage(this.GetType().ToString(), "TryAssertIsAdminUser()", "AssertionFailed");
            }

            return bAssertIsAdminUser;
        }


        /// <summary>
        /// The validator decides what the combined check covers; this wrapper only adds one warning
        /// when that check fails.
        /// </summary>
        public bool TryAssertAll()
        {
            bool bAssertAll = m_validator.TryAssertAll();

            if ( !bAssertAll )
            {            
                LogWarningMessage(this.GetType().ToString(), "TryAssertAll()", "AssertionFailed");
            }

            return bAssertAll;
        }

        #endregion



    }
}
