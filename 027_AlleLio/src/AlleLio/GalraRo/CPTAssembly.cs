/*
 * Wraps a reflection Assembly and, once one is assigned, copies out the details a caller checks
 * about it: its manifest module, its file location, a companion file name built from that
 * location, the module's signer certificate, its AssemblyName and its public key. The constructor
 * that takes an assembly and the Assembly setter both run LoadInformationFromAssembly, so the
 * read-only properties at the end are filled only after a non-null assembly has been set.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;


namespace AlleLio.GalraRo
{
    /// <summary>
	/// This class defines an assembly object.  It has properties related to the .NET assembly 
    /// object, but it is it's own object.
    /// </summary>
	[Serializable]
    [ComVisible(false)]
    public class CPTAssembly : CPTObject
    {
        #region Protected Member Data

        /// <summary>
        /// These fields stay null or empty until a non-null assembly is assigned, and the read-only
        /// properties return them directly.
        /// </summary>
        protected Assembly               m_assembly     = null;
        protected Module                 m_module       = null;
        protected X509Certificate        m_x509         = null;
        protected AssemblyName           m_name         = null;
        protected byte []                m_abyPublicKey = null;
        protected string                 m_sFileName = string.Empty;
        protected string                 m_sSignedFileName = string.Empty;

        #endregion
        #region Public Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public CPTAssembly() : base()
        {

        }

        /// <summary>
        /// Overloaded Constructor
        /// </summary>
        /// <param name="in_Assembly">Assembly</param>
        public CPTAssembly( Assembly in_Assembly ) : base()
        {
            // Goes through the property setter, so the derived fields are loaded here as well.
            Assembly = in_Assembly;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// This is the Assembly
        /// </summary>
        public Assembly Assembly { 
            get 
            {
                return m_assembly;
            }
            set 
            {
                // Assigning null skips loading, so the module, file names, certificate, name and
                // key from any earlier assembly are kept.
                m_assembly = value;
                if ( m_assembly != null ) 
                {
                    LoadInformationFromAssembly();
                }
            }
        }

        
        protected void LoadInformationFromAssembly()
        {
            m_module       = m_assembly.GetModule( m_assembly.ManifestModule.Name );
            m_sFileName = m_assembly.Location;
            // The companion name is the assembly path with a fixed suffix appended, and nothing
            // here checks that such a file exists.
            m_sSignedFileName = m_sFileName + ".hpsign";
            if( m_module != null )
                m_x509 = m_module.GetSignerCertificate();

            m_name = m_assembly.GetName();
            if( m_name != null )
                m_abyPublicKey = m_name.GetPublicKey();
        }

        #endregion
        public Module Module { get { return m_module; } }
        public string FileName { get { return m_sFileName; } }
        public string SignedFileName { get { return m_sSignedFileName; } }
        public X509Certificate X509 { get { return m_x509; } }
        public AssemblyName Name { get { return m_name; } }
        public byte [] PublicKey { get { return m_abyPublicKey; } }
    }
}
