/*
 * Wraps a reflected assembly. Whenever a non-null assembly is assigned, it caches the assembly's
 * manifest module, file location, a companion file name ending in ".hpsign", the module's signer
 * certificate and the public key from its name. Only the Assembly setter fills these fields. Until
 * an assembly is assigned, the read-only properties return null or empty strings. Assigning null
 * leaves the previously cached values in place.
 */
using System;
using System.Reflection;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;

namespace CalviRio
{
    [Serializable]
    [ComVisible(false)]
    public class CPTAssembly : CPTObject
    {
        #region Members
        #region Protected
        protected Assembly m_assembly;
        protected Module m_module;
        protected X509Certificate m_x509;
        protected AssemblyName m_name;
        protected byte[] m_abyPublicKey;
        protected string m_sFileName = string.Empty;
        protected string m_sSignedFileName = string.Empty;
        #endregion
        #endregion

        #region Constructor(s)
        public CPTAssembly()
            : base()
        {
        }
        public CPTAssembly(Assembly in_Assembly)
            : this()
        { 
            this.Assembly = in_Assembly;
        }
        #endregion
        #region Getters and Setters Public
        /// <summary>
        /// Set the data source for the file assertions ...
        /// </summary>
        public Assembly Assembly
        {
            get
            {
                return m_assembly;
            }
            set
            {
                m_assembly = value;
                if (m_assembly != null)
                {
                    this.LoadInformationFromAssembly();
                }
            }
        }
        protected void LoadInformationFromAssembly()
        {
            // Looks the manifest module up by its own name, so the result is normally that module;
            // the null check below covers GetModule finding none.
            m_module = m_assembly.GetModule(m_assembly.ManifestModule.Name);
            this.m_sFileName = m_assembly.Location;
            // For example, C:\app\x.dll yields C:\app\x.dll.hpsign; an assembly loaded from bytes
            // has an empty Location, giving just ".hpsign".
            this.m_sSignedFileName = this.m_sFileName + ".hpsign";
            if (m_module != null)
            {
                m_x509 = m_module.GetSignerCertificate();
            }
            m_name = m_assembly.GetName();
            if (m_name != null)
            {
                m_abyPublicKey = m_name.GetPublicKey();
            }
        }
        public Module Module
        {
            get
            {
                return m_module;
            }
        }
        public string FileName
        {
            get
            {
                return this.m_sFileName;
            }
        }
        public string SignedFileName
        {
            get
            {
                return this.m_sSignedFileName;
            }
        }
        public X509Certificate X509
        {
            get
            {
                return m_x509;
            }
        }
        public AssemblyName Name
        {
            get
            {
                return m_name;
            }
        }
        public byte[] PublicKey
        {
            get
            {
                return m_abyPublicKey;
            }
        }
        #endregion
    }
}
