using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Xml;

namespace AlleLio.GalraRo
{
    /// <summary>
    /// Trust checks (IPtTrust) and the check of a file's ".hpsign" signature file.
    /// A signature file is XML: &lt;HPSign&gt;&lt;Certificate&gt;base64 DER X.509 certificate&lt;/Certificate&gt;
    /// &lt;Signature&gt;base64 RSA PKCS#1 SHA-256 signature of the file's bytes&lt;/Signature&gt;&lt;/HPSign&gt;.
    /// It is valid when the signature verifies with the certificate's key and the certificate
    /// stands in a TrustedPublisher store (current user or local machine).
    /// Assert methods throw on failure, TryAssert methods return the result, and Kill methods take
    /// the matching trust away for good.
    /// </summary>
    [ComVisible(false)]
    public class CValidator : CPTObject, IPtTrust
    {
        private bool m_bTrust = true;
        private bool m_bFullTrust = true;
        private bool m_bDebug = true;
        private bool m_bIsSameUser = true;
        private bool m_bIsAdminUser = true;
        private bool m_bError;
        private ChpqException m_exception;

        /// <summary>
        /// True after an Assert or TryAssert failed; Exception holds the failure.
        /// </summary>
        public bool Error
        {
            get { return m_bError; }
        }

        public ChpqException Exception
        {
            get { return m_exception; }
        }

        public static bool IsValidSignature(string sFile, string sSigFile)
        {
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.Load(sSigFile);
                X509Certificate2 cert = new X509Certificate2(Convert.FromBase64String(xDoc.SelectSingleNode("/HPSign/Certificate").InnerText));
                byte[] abySignature = Convert.FromBase64String(xDoc.SelectSingleNode("/HPSign/Signature").InnerText);
                if (!IsTrustedPublisher(cert))
                {
                    return false;
                }
                using (RSA rsa = cert.GetRSAPublicKey())
                {
                    return rsa.VerifyData(File.ReadAllBytes(sFile), abySignature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool IsTrustedPublisher(X509Certificate2 cert)
        {
            foreach (StoreLocation location in new StoreLocation[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
            {
                X509Store store = new X509Store(StoreName.TrustedPublisher, location);
                try
                {
                    store.Open(OpenFlags.ReadOnly);
                    if (store.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, false).Count > 0)
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    store.Close();
                }
            }
            return false;
        }

        private bool Check(ref bool bHeld, bool bNow, string sName)
        {
            bHeld = bHeld && bNow;
            if (!bHeld)
            {
                m_bError = true;
                m_exception = new ChpqException(sName + " assertion failed.");
            }
            return bHeld;
        }

        private void Assert(bool bResult)
        {
            if (!bResult)
            {
                throw m_exception;
            }
        }

        #region IPtTrust Members

        public bool TryAssertTrust()
        {
            CPTAssembly process = ProcessAssembly;
            return Check(ref m_bTrust, IsValidSignature(process.FileName, process.SignedFileName), "Trust");
        }

        public bool TryAssertFullTrust()
        {
            return Check(ref m_bFullTrust, AppDomain.CurrentDomain.IsFullyTrusted, "FullTrust");
        }

        /// <summary>
        /// Holds while no debugger is attached.
        /// </summary>
        public bool TryAssertDebug()
        {
            return Check(ref m_bDebug, !Debugger.IsAttached, "Debug");
        }

        /// <summary>
        /// Holds while the thread runs as the process user (no impersonation).
        /// </summary>
        public bool TryAssertIsSameUser()
        {
            return Check(ref m_bIsSameUser, WindowsIdentity.GetCurrent(true) == null, "IsSameUser");
        }

        public bool TryAssertIsAdminUser()
        {
            return Check(ref m_bIsAdminUser, IsProcessElevated, "IsAdminUser");
        }

        public bool TryAssertAll()
        {
            return TryAssertTrust() & TryAssertFullTrust() & TryAssertDebug() & TryAssertIsSameUser() & TryAssertIsAdminUser();
        }

        public void AssertTrust() { Assert(TryAssertTrust()); }
        public void AssertFullTrust() { Assert(TryAssertFullTrust()); }
        public void AssertDebug() { Assert(TryAssertDebug()); }
        public void AssertIsSameUser() { Assert(TryAssertIsSameUser()); }
        public void AssertIsAdminUser() { Assert(TryAssertIsAdminUser()); }
        public void AssertAll() { Assert(TryAssertAll()); }

        public void KillTrust() { m_bTrust = false; }
        public void KillFullTrust() { m_bFullTrust = false; }
        public void KillDebug() { m_bDebug = false; }
        public void KillIsSameUser() { m_bIsSameUser = false; }
        public void KillIsAdminUser() { m_bIsAdminUser = false; }

        public void KillAll()
        {
            KillTrust();
            KillFullTrust();
            KillDebug();
            KillIsSameUser();
            KillIsAdminUser();
        }

        #endregion
    }
}
