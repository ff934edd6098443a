using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;

using AlleLio.PTLog;

namespace AlleLio.GalraRo
{
    /// <summary>	
    /// This class encapsulates a Win32 GenericEvent.  For more information 
    /// on the Win32 API from which this class derives please reference MSDN.
    ///	</summary>
    [ComVisibleAttribute(false)]
    public class ChpqEvent : IDisposable
    {
        /// <summary>
        /// This wraps a named auto-reset Windows event. The handle is opened or created lazily by
        /// the Set, Reset, Pulse and Wait calls.
        /// </summary>
        private CPTLog m_log = CPTLog.GetLog();

        protected String m_sEventName = String.Empty;

        protected bool m_bUseSecureEvent;

        protected EventWaitHandle m_hHandle;

        //----------------------------
        protected bool m_bDisposed = false;
        //----------------------------
        /// <summary>
        /// Parameterized constructor.  This constructor will 
        /// intialize the internal Windows object and create it if
        /// required.
        /// </summary>
        /// <param name="lpEventName">
        /// UNICODE string based name for the event.
        /// </param>
        /// <param name="bCreateEvent">
        /// If true then the object is created and initialized otherwise
        /// any existing object is opened and initialized.
        /// </param>
        public ChpqEvent(String lpEventName, bool bCreateEvent)
        {
            m_hHandle = null;
            // lpEventName must not be null, because ToCharArray is called on it.
            m_sEventName = new String(lpEventName.ToCharArray());

            if (bCreateEvent)
            {
                cynotroCreateEvent();
            }
            else
            {
                cynotroOpenEvent();
            }

        }

        /// <summary>
        /// Only this constructor and the three-argument cynotroInitialize set m_bUseSecureEvent.
        /// The other paths keep its current value, which starts as false.
        /// </summary>
        public ChpqEvent(String lpEventName, bool bCreateEvent, bool bUseSecureEvent)
        {
            m_bUseSecureEvent = bUseSecureEvent;
            m_hHandle = null;
            m_sEventName = new String(lpEventName.ToCharArray());
            if (bCreateEvent)
            {
                m_log.LogInformationMessage(this.GetType().ToString(), "Constructor.", "Creating event.");
                cynotroCreateEvent();
            }
            else
            {
                m_log.LogInformationMessage(this.GetType().ToString(), "Constructor.", "Opening event.");
                cynotroOpenEvent();
            }

        }

        /// <summary>
        /// Default constructor.  This constructor was provided to 
        /// enable serialization.
        /// </summary>
        public ChpqEvent()
        {
            m_hHandle = null;
            m_sEventName = "";
        }

        /// <summary>
        /// This function is used to initialized the object after the object 
        /// has been created using the default constructor.
        /// </summary>
        /// <param name="lpEventName">
        /// UNICODE string based name for the event.
        /// </param>
        /// <param name="bCreateEvent">
        /// If true then the object is created and initialized otherwise
        /// any existing object is opened and initialized.
        /// </param>
        public void cynotroInitialize(String lpEventName, bool bCreateEvent)
        {
            // Re-initializing closes any handle that is already open, so only one named event is
            // held at a time.
            if (m_hHandle != null)
            {
                cynotroClose();
            }
            m_hHandle = null;
            m_sEventName = new String(lpEventName.ToCharArray());

            if (bCreateEvent)
            {
                cynotroCreateEvent();
            }
            else
            {
                cynotroOpenEvent();
            }
        }

        public void cynotroInitialize(String lpEventName, bool bCreateEvent, bool bUseSecureEvent)
        {
            m_bUseSecureEvent = bUseSecureEvent;
            cynotroInitialize(lpEventName, bCreateEvent);

        }
        /// <summary>
        /// This function closes the Windows object and resets the 
        /// object to an unintialized state.  The caller is expected to 
        /// close the object and re-intialize it.
        /// </summary>
        public void cynotroClose()
        {
            // Exceptions from Close are swallowed. The handle is always null afterwards, even if
            // closing failed.
            try
            {
                if (cynotroIsValidHandle())
                {
                    m_hHandle.Close();
                    m_hHandle = null;                    
                }
            }

            catch (System.Exception) { }

            finally
            {
                m_hHandle = null;
            }          
                        
        }

        /// <summary>
        /// This function creates the Windows object.  The created 
        /// handle is stored in the member variable m_hHandle.
        /// </summary>
        protected void cynotroCreateEvent()
        {
            try
            {
                if (m_bUseSecureEvent)
                {
                    cynotroCreateSecureEvent();
                }
                else
                {
                    //Already exists? Close first
                    if (cynotroIsValidHandle())
                        cynotroClose();

                    // Create Windows Event for "Everyone" Access (Cross LUA UAC instances)
                    EventWaitHandleSecurity objSecurity = new EventWaitHandleSecurity();
                    // Granting Modify and Synchronize to the world SID lets processes under other
                    // accounts or elevation levels open and use the same event.
                    SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                    EventWaitHandleAccessRule rule = new EventWaitHandleAccessRule(sid, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Allow);
                    objSecurity.SetAccessRule(rule);
                    bool bCreated = false;
                    // With auto-reset, one Set releases a single waiter. If an event with this
                    // name already exists, it is opened with its existing security, and bCreated
                    // is not checked.
                    m_hHandle = new EventWaitHandle(false, EventResetMode.AutoReset, m_sEventName, out bCreated, objSecurity);
                }
            }
            catch (Exception e)
            {
                // Creation failures are logged and leave m_hHandle null. Callers test for null
                // rather than catching exceptions.
                m_log.LogErrorMessage(this.GetType().ToString(), "cynotroCreateEvent", "Exception: " + ChpqException.GetMessages(e));
                m_hHandle = null;
            }
        }

        /// <summary>
        /// This function creates the Windows object restricted to the current user.
        /// It is used for cross process synchronization.
        /// The created handle is stored in the member variable m_hHandle.
        /// </summary>
        protected void cynotroCreateSecureEvent()
        {
            //Already exists? Close first
            if (cynotroIsValidHandle())
                cynotroClose();

            //DACL

            Boolean bCreateResult = false;
            EventWaitHandleSecurity objSecurity = new EventWaitHandleSecurity();
            //Purge admins for senstive stuff
            SecurityIdentifier sidAdmins = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            // The security object starts empty, so the purge leaves no administrator rule in place
            // before the user rule is added.
            objSecurity.PurgeAccessRules(sidAdmins);
            
            //add user rights
            SecurityIdentifier sidUser = WindowsIdentity.GetCurrent().User;
            // Only the current user gets a rule, and only Modify and Synchronize, which are the
            // rights that Set, Reset and Wait need.
            EventWaitHandleAccessRule ruleUser = new EventWaitHandleAccessRule(sidUser, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Allow);
            objSecurity.SetAccessRule(ruleUser);

            // Nothing is caught in this method. When it is reached through cynotroCreateEvent,
            // that method's catch logs the exception and clears the handle.
            m_hHandle = new EventWaitHandle(false, EventResetMode.AutoReset, m_sEventName, out bCreateResult, objSecurity);         

        }

        /// <summary>
        /// This function opens the Windows object.  The opened handle is 
        /// stored in the member variable m_hHandle.
        /// </summary>
        protected void cynotroOpenEvent()
        {
            //Already exists? Close first
            if (cynotroIsValidHandle())
                cynotroClose();

            if (m_hHandle == null)
            {
                try
                {
                    // These are the same rights the secure event grants, so opening succeeds on
                    // events created either way.
                    m_hHandle = EventWaitHandle.OpenExisting(m_sEventName, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize);
                }
                catch (Exception e)
                {
                    m_log.LogWarningMessage(GetType().ToString(), "cynotroOpenEvent", "Exception opening event: " + ChpqException.GetMessages(e));

                    //create
                    cynotroCreateEvent();
                }
            }
        }

        /// <summary>
        /// This function sets the Windows object.   If the object 
        /// is not initialized the object will be opened and then 
        /// accessed.
        /// </summary>
        /// <returns>
        /// true if the Windows SetEvent was called
        /// or the action was applied.
        /// false otherwise
        /// </returns>
        public bool cynotroSetEvent()
        {
            bool bRetVal = false;

            // Open For open and create
            if (!cynotroIsValidHandle())
                cynotroOpenEvent();

            //we opened properly
            if (m_hHandle != null)
            {
                bRetVal = m_hHandle.Set();
            }

            return bRetVal;
        }

        /// <summary>
        /// This function resets the Windows object.   If the object 
        /// is not initialized the object will be opened and then 
        /// accessed.
        /// </summary>
        /// <returns>
        ///  true if the Windows ResetEvent was called
        ///  or the action was applied.
        ///  false otherwise
        /// </returns>
        public bool cynotroResetEvent()
        {
            bool bRetVal = false;

            // Open For open and and create
            if (!cynotroIsValidHandle())
                cynotroOpenEvent();

            //we opened properly
            if (m_hHandle != null)
            {
                bRetVal = m_hHandle.Reset();
            }

            return bRetVal;
        }

        /// <summary>
        /// This function pulses the Windows object.   If the object 
        /// is not initialized the object will be opened and then 
        /// accessed.
        /// </summary>
        /// <returns>
        /// true if the Windows PulseEvent was called
        /// or the action was applied.
        /// false otherwise
        /// </returns>
        public bool cynotroPulseEvent()
        {
            bool bRetVal = false;

            // Open For open and create
            if (!cynotroIsValidHandle())
                cynotroOpenEvent();

            if (m_hHandle != null)
            {
                bool bLockTaken = false;
                EventWaitHandle hLock = null;
                try
                {
                    hLock = m_hHandle;
                    System.Threading.Monitor.Enter(hLock, ref bLockTaken);                                    
                    // The event is set and then reset, so a thread already waiting is released but
                    // the event is not left signalled. The return value reflects only the reset.
                    // The lock serializes pulses from this process only.
                    bRetVal = ChpqPlatformSDKFun.SetEvent(m_hHandle.SafeWaitHandle);
                    bRetVal = ChpqPlatformSDKFun.ResetEvent(m_hHandle.SafeWaitHandle);

                }
                finally
                {
                    if (bLockTaken)
                    {
                        System.Threading.Monitor.Exit(hLock);
                    }
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// This function waits for the Windows object to signal.   If the 
        /// object is not initialized the object will be created and then 
        /// accessed.  The class waits forever.
        /// </summary>
        /// <returns>
        /// true if the wait condition was met.
        /// false if the wait condition timed out.
        /// throws a ChpqException if an error condition occurs. 
        /// </returns>
        public bool cynotroWait()
        {
            string sMsg = "";

            bool bRetVal = false;
            // -1 means an infinite wait. The inner call throws on timeout, so this method never
            // returns false.
            bRetVal = cynotroWait(-1);
            if (!bRetVal)
            {
                sMsg = "ChpqEvent.cynotroWait(): WAIT_TIMEOUT while waiting forever for Event object to signal.";
                throw new ChpqException(sMsg);
            }

            return bRetVal;
        }

        /// <summary>
        /// This function waits for the Windows object to signal.   If the 
        /// object is not initialized the object will be created and then 
        /// accessed.  The caller provides the amount of time, in milliseconds
        /// to wait before timing out.  
        /// </summary>
        /// <param name="iTimeout">
        /// Wait time in milliseconds.  The default is is infinite.
        /// </param>
        /// <returns>
        /// true if the wait condition was met.
        /// false if the wait condition timed out.
        /// throws a ChpqException if an error condition occurs. 
        /// </returns>
        public bool cynotroWait(int iTimeout)
        {
            bool bRetVal = false;
            bool bExcept = false;
            string sMsg = "";

            // If creation fails, m_hHandle stays null. WaitOne then throws, and the general catch
            // below turns that into a ChpqException.
            if (!cynotroIsValidHandle())
                cynotroCreateEvent();                      

            try
            {                    
                bRetVal = m_hHandle.WaitOne(iTimeout, false);
                if (bRetVal)
                {
                    bRetVal = true;
                    bExcept = false;
                }
                else
                {
                    bRetVal = false;
                    // A timeout is treated as an error. Any wait that does not return a signal
                    // ends in a ChpqException.
                    bExcept = true;
                    sMsg = "ChpqEvent.cynotroWait(): TIMEOUT? while waiting for Event object to signal.";
                }
            }
            catch (ObjectDisposedException ex)
            {
                bRetVal = false;
                bExcept = true;
                sMsg = "ChpqEvent.cynotroWait(): ObjectDisposedException while waiting for Event object to signal.  " + ex.Message;
      
            }
            catch (ArgumentOutOfRangeException ex)
            {
                bRetVal = false;
                bExcept = true;
                sMsg = "ChpqEvent.cynotroWait(): ArgumentOutOfRangeException while waiting for Event object to signal.  " + ex.Message;

            }
            catch (AbandonedMutexException ex)
            {
                bRetVal = false;
                bExcept = true;
                sMsg = "ChpqEvent.cynotroWait(): AbandonedMutexException while waiting for Event object to signal.  " + ex.Message;

            }
            catch (InvalidOperationException ex)
            {
                bRetVal = false;
                bExcept = true;
                sMsg = "ChpqEvent.cynotroWait(): InvalidOperationException while waiting for Event object to signal.  " + ex.Message;

            }
            catch (Exception ex)
            {
                bRetVal = false;
                bExcept = true;
                sMsg = "ChpqEvent.cynotroWait(): Unknown Exception while waiting for Event object to signal.  " + ex.Message;
            }

            if (bExcept)
            {
                throw new ChpqException(sMsg);
            }

            return bRetVal;
        }

        /// <summary>
        /// This member function checks to see if the object 
        /// is still intialized.  
        /// </summary>
        /// <returns>
        /// true if the object is initialized.
        /// false if the object has been closed.
        /// </returns>
        public bool cynotroIsValidHandle()
        {
            bool bRetVal = false;

            // Only null is checked. A handle closed outside cynotroClose is still reported as
            // valid.
            if (m_hHandle != null)
            {
                bRetVal = true;
            }

            return bRetVal;
        }

        /// <summary>
        /// This member function returns the event handle.
        /// </summary>
        /// <returns>
        /// Returns the handle associated with this instantiation.
        /// </returns>
        //---------------------------------
        protected EventWaitHandle cynotroGetHandle()
        {
            return m_hHandle;
        }
        //---------------------------------
        /// <summary>
        ///  Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this); // suppress finalization run, because we're doing a finalization now 
        }
        //---------------------------------
        protected void Dispose(bool bDisposing)
        {
            // Repeated calls are harmless, because m_bDisposed stops the close from running a
            // second time.
            if (!this.m_bDisposed)
            {
                if (bDisposing)
                {
                    // Clean up.
                    cynotroClose();
                }
            }
            m_bDisposed = true;

        }

        ~ChpqEvent()
        {
            Dispose(true);
        }
        //---------------------------------

    }
}
