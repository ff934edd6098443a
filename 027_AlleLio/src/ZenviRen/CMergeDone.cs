/*
 * Tracks four completion flags and reports whether all of them are set.
 */
using Microsoft.Win32;
using AlleLio.GalraRo.Xml;
using AlleLio.PTLog;

namespace ZenviRen
{
    public class CMergeDone
    {
        public bool m_SSODone;
        public bool m_DomainPolicyDone;
        public bool m_bAdminTokenPolicyDone;
        public bool m_bNonAdminTokenPolicyDone;

        protected bool m_bAllDone;

        /// <summary>
        /// Gives all four flags the same starting value.
        /// </summary>
        public CMergeDone(bool bDone)
        {
            m_SSODone = bDone;
            m_DomainPolicyDone = bDone;
            m_bAdminTokenPolicyDone = bDone;
            m_bNonAdminTokenPolicyDone = bDone;
        }

        /// <summary>
        /// Recomputes m_bAllDone on each read, so it is true only while all four public flags are
        /// true; nothing else shown here writes that field.
        /// </summary>
        public bool AllDone
        {
            get
            {           
                if(m_SSODone && m_DomainPolicyDone && m_bAdminTokenPolicyDone && m_bNonAdminTokenPolicyDone)
                    m_bAllDone = true;
                else
                    m_bAllDone = false;

                return m_bAllDone;
            }
        }
    }
}
