namespace AlleLio.GalraRo
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;

    using AlleLio.GalraRo.Xml;

    /// <summary>
    /// Base for domain records. It holds a domain name value and the dispose pattern that
    /// subclasses override.
    /// </summary>
    [ComVisible(false)]
    public abstract class CPTDomain : CPTObject, IDisposable {
   
        protected CDomainValue m_domainName;

        #region Instance Objects
        protected bool m_bDisposed; //indicates whether disposed method has been called
        #endregion

        public CDomainValue Name {
            get { return m_domainName; }
            set { m_domainName = value; }
        }

        public CPTDomain()
            : base() {
            // Name starts as a new value object rather than null.
            m_domainName = new CDomainValue();
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method
        // does not get called.

        #region IDispose Members
        #region IDisposable Members

        [ComVisible(false)]
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        [ComVisible(false)]
        protected virtual void Dispose(bool bDisposing)
        {
            // Holds no resources, so this only records that disposal happened. A second call does
            // nothing.
            if (m_bDisposed == false) {
            }
            m_bDisposed = true;
        }

        [ComVisible(false)]
        ~CPTDomain() {
            Dispose(false);
        }
        #endregion

    }
}
