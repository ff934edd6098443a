/*
 * Adds a per-domain token state to the domain record inherited from CPTDomain, and its disposal
 * only marks the object as disposed.
 */
namespace AlleLio.GalraRo
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;

    using AlleLio.GalraRo.Xml;

    [ComVisible(false)]
    public class CPTTokenDomain : CPTDomain, System.IDisposable {
   
        public enTokenStateValue DomainTokenState {
            get { return m_eDomainTokenState; }
            set { m_eDomainTokenState = value; }
        }
 
        /// <summary>
        /// Starts at Invalid until a caller assigns a state.
        /// </summary>
        protected enTokenStateValue m_eDomainTokenState = enTokenStateValue.Invalid;

        public CPTTokenDomain() :base() {
        }
        /// <summary>
        /// base.Dispose(true) runs CPTDomain's Dispose(bool) directly and sets m_bDisposed, so the
        /// override called next finds the flag already set. GC.SuppressFinalize is not called here,
        /// so the finalizer still runs later; each Dispose(bool) in the chain only sets the flag.
        /// </summary>
        [ComVisible(false)]
        public override void Dispose()
        {
            base.Dispose(true);
            Dispose(true);
        }

        [ComVisible(false)]
        protected override void Dispose(bool bDisposing)
        {
            if (m_bDisposed == false)
            {
                // No unmanaged resources here.
            }
            m_bDisposed = true;
        }

        [ComVisible(false)]
        ~CPTTokenDomain()
        {
            // call the Dispose(false) here indirectly since we don't want to touch
            // any other managed objects accidentally.
            base.Dispose(false);
            Dispose(false);
        }
       
    }
}
