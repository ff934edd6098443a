using System;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.DirectoryServices;
using System.Security;
using System.Security.Permissions;
using Microsoft.Win32;

namespace CalviRio
{
	/// 		CPTUser contains a representation of a user's identity
	/// 		information.
	[ComVisible(false)]
	public class CPTUser : CPTObject, IDisposable 
	{
		#region Instance Data

		protected bool m_bDisposed;																		// This flag must be set to true when Disposed() completes.
	
		protected SecureString m_secSid;															// Holds the user's NT SID (Security Identifier)
		protected SecureString m_secName;															// Holds the user's logon name.
		protected SecureString m_secPassword;													// Holds the user's password.
		protected SecureString m_secNtDomain;															// Holds the domain in which the user exists (if in a domain).
		protected SecureString m_secFullName;															// Holds the user's full name in the form "dom/user".

		protected enNtDomainRoleValue m_eNtDomainRole = enNtDomainRoleValue.Invalid;				// Holds the machine's NT domain role.
		protected enUserType m_eBIOSRole = enUserType.Invalid;										// Holds the user's system BIOS password role.
		protected enUserType m_eWindowsRole = enUserType.Invalid;									// Holds the user's Windows role.

		#endregion // Instance Data

		#region Public Interface

		#region Properties

		/// 		Name property is a SecureString containing the user's logon name.
		public SecureString Name
		{
			get
			{
				return m_secName;
			}	// get
	
			// The previous copy is disposed first, and a read-only copy of value is stored, so a
			// null value throws and the caller keeps ownership of its own instance. The getter
			// hands out the internal instance, so disposing what it returns disposes this object's
			// name.
			set
			{
				if(m_secName != null)
				{
					m_secName.Dispose();
					m_secName = null;
				}	// if...then
		
				m_secName = value.Copy();
												
				m_secName.MakeReadOnly();

			}	// set

		}	// Name

		/// 		SidSecure property is a SecureString containing the user's NT SID
		/// 		(not defined for windows 9X.)
		public SecureString SidSecure
		{
			get
			{
				return m_secSid;
			}	// get
	
			// Same rule as Name: the old value is disposed, a read-only copy is stored, and a null
			// value throws.
			set
			{
				if(m_secSid != null)
				{
					m_secSid.Dispose();
					m_secSid = null;
				}	// if...then
		
				m_secSid = value.Copy();
			
				m_secSid.MakeReadOnly();

			}	// set

		}	// SidSecure

		/// 		Password property is a SecureString containing the user's password.
		public SecureString Password
		{
			get
			{
				return m_secPassword;
			}	// get

			// Same rule as Name: the old value is disposed, a read-only copy is stored, and a null
			// value throws.
			set
			{
				if(m_secPassword != null)
				{
					m_secPassword.Dispose();
					m_secPassword = null;
				}

				m_secPassword = value.Copy();

				m_secPassword.MakeReadOnly();

			}	// set
		
		}	// Password

		/// 		NtDomain property is a SecureString containing the user's NT domain
		/// 		(not defined for windows 9X.)
		public SecureString NtDomain
		{
			get
			{
				return m_secNtDomain;
			}	// get
	
			// Same rule as Name: the old value is disposed, a read-only copy is stored, and a null
			// value throws.
			set
			{
				if(m_secNtDomain != null)
				{
					m_secNtDomain.Dispose();
					m_secNtDomain = null;
				}	// if...then

				m_secNtDomain = value.Copy();

				m_secNtDomain.MakeReadOnly();

			}	// set

		}	// NtDomain

		/// 		NtDomainRole property contains the user's NT domain roles, i.e.
		/// 		whether the machine that this instance of CPTUser represents is a
		/// 		stand-alone server, a member of a domain, a primary domain
		/// 		controller, or a backup domain controller.
		public enNtDomainRoleValue NtDomainRole 
		{
			get 
			{
				return m_eNtDomainRole;	
			}	// get

			set 
			{
				m_eNtDomainRole = value;
			}	// set

		}	// NtDomainRole
	
		/// 		FullName property contains the user's full name in the form
		/// 		"dom/user".
		public SecureString FullName
		{
			get 
			{
				// The full name is looked up lazily on the first read while it is null or empty.
				// Any exception from the lookup, including a directory bind failure, falls back to
				// a copy of Name.
				if(
						(null == m_secFullName)
					||	(0 == m_secFullName.Length)
					)
				{
					try 
					{
						SetFullName();
					}	// try
					catch
					{
						m_secFullName = Name.Copy();
					}

				}	// if...then
				
				return m_secFullName;
			
			}	// get

			// Same rule as Name. A value set here stops the lazy lookup in the getter unless it is
			// empty.
			set 
			{
				if(m_secFullName != null)
				{
					m_secFullName.Dispose();
					m_secFullName= null;
				}	// if...then
	
				m_secFullName = value.Copy();
				m_secFullName.MakeReadOnly();
				
			}	// set

		}	// FullName

		/// 		BIOSRole property contains the user's system BIOS password role,
		/// 		which may be "master," "user," or "invalid."  The term invalid
		/// 		means that the role could not be determined.
		public enUserType BIOSRole
		{
			get 
			{
				return m_eBIOSRole;
			}	// get

			set
			{
				m_eBIOSRole = value;
			}	// set

		}	// BIOSRole

		/// 		WindowsRole property contains the user's system role, which may be
		/// 		"Administrator," "User," or "Invalid."  The term invalid
		/// 		means that the role could not be determined.
		public enUserType WindowsRole
		{
			get 
			{
				return m_eWindowsRole;
			}	// get

			set
			{
				m_eWindowsRole = value;
			}	// set
		
		}	// WindowsRole
	
		#endregion // Properties

		#region Instance Methods

		public static void SetAppDomainPermission() 
		{
			// Makes Thread.CurrentPrincipal a WindowsPrincipal for this AppDomain. It only affects
			// threads whose principal has not been read yet, so every factory calls it before
			// construction.
			AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);

		}   // SetAppDomainPermission

		[ComVisible(false)]
		public string		DefaultKeyboardLayout
		{
			get
			{
				string	sKbdLayout			= string.Empty;
				string	sSid						= string.Empty;

				// The SID leaves protected memory as a plain string because the registry path
				// needs one. A fresh object's SID is empty, which gives an empty layout.
				sSid = new string(CPTConvert.SecureStringToUnicodeCharArray(SidSecure));

				sKbdLayout = DefaultKeyboardLayoutForUser (sSid);

				return sKbdLayout;

			}	// getter

		}	// DefaultKeyboardLayout

	//-----------------------------------------------------------------------

		[ComVisible(false)]
		protected static string DefaultKeyboardLayoutForUser(string sSid)
		{
			bool		bError						= false;
			string	sKbdLayout				= string.Empty;
			String[]	sKeys							= null;
			string		sIndex						= string.Empty;
			object 		objSubst					= null;
			String		value						= String.Empty;

			// An empty SID skips the registry and returns an empty string.
			if(sSid != string.Empty)
			{
				// Get the layouts

				RegistryKey layouts = 
					Registry.Users.OpenSubKey(sSid + @"\Keyboard Layout\Preload");

				// The per-user key is tried first, then the .DEFAULT profile. A SID whose hive is
				// not loaded under HKEY_USERS also falls back here.
				if(layouts == null) 
				{
					layouts = 
						Registry.Users.OpenSubKey(@".DEFAULT\Keyboard Layout\Preload");
				}

				// Get substitutions

				RegistryKey substitutions = 
					Registry.Users.OpenSubKey(sSid + @"\Keyboard Layout\Substitutes");

				if(substitutions == null) 
				{
					substitutions = 
						Registry.Users.OpenSubKey(@".DEFAULT\Keyboard Layout\Substitutes");
				}

				// With no Preload key in either place, the result is an empty string.
				if(layouts == null) 
				{
					bError = true;
				}	// if...then
				else 
				{
					sKeys = layouts.GetValueNames();

					// Preload value names are tried in the order the registry returns them. The
					// entry named "1" wins and ends the loop; otherwise the last non-empty layout
					// seen is kept. Example: Preload "2"=A, "3"=B with no "1" gives B if returned
					// in that order.
					foreach(string skey in sKeys)
					{
						sIndex = layouts.GetValue(skey).ToString();

						if(substitutions != null) 
						{
							// A Substitutes value named after the preload layout replaces it. A
							// layout without a substitute is used as is.
							objSubst = substitutions.GetValue(sIndex);

							if(objSubst != null) 
							{
								sIndex = objSubst.ToString();
							}	//if...then
						}	// if...then

						if(sIndex != null && sIndex != string.Empty) 
						{
							// The preload entry named "1" is the user's default
							// layout; take it and stop looking.
							if("1" == skey)
							{
								value = new string(sIndex.ToCharArray());
								sKbdLayout = value;
								break;

							}	// if...then

							sKbdLayout = sIndex;

						}	// if...then

					}	// foreach

					layouts.Close();

					if(substitutions != null)
					{
						substitutions.Close();
					}	// if...then

				}	// if...else

			}	// if...then
			else
			{
				bError = true;

			}	// if...else

			if(bError) 
			{
				sKbdLayout = string.Empty;
			}	// if...then
			
			return sKbdLayout;

		}	// DefaultKeyboardLayoutForUser

	//-----------------------------------------------------------------------

		/// 		CreateUserObject is called by a program that wants to create a
		/// 		CPTUser object.
		/// 
		/// 		If successful, returns a new CPTUser object.  Otherwise bError
		/// 		is true, sError contains the error message, and null is returned.
		public static CPTUser CreateUserObject(out bool bError, out string sError)
		{
			SetAppDomainPermission();

			CPTUser		userObj						= null;
			bError									= false;
			sError									= string.Empty;

			// Any construction failure, including the SecurityException for an unauthenticated
			// principal, is reported only through bError and the exception Message, and the result
			// is null.
			try
			{
				userObj = new CPTUser();
				bError = false;
				sError = string.Empty;
				
			}	// try
			catch(Exception ex)
			{
				bError = true;
				sError = ex.Message;
				userObj = null;

			}	// catch(Exception);
							
			return userObj;

		}	// CreateUserObject

	//-----------------------------------------------------------------------

		/// 		CreateWindowsUserObject is called by a program that wants to create a
		/// 		CPTWindowsUser object given a WindowsIdentity object.
		/// 
		/// 	If successful, returns a new CPTWindowsUser object.  Otherwise bError
		/// 	is true, sError contains the error message, and null is returned.
		public static CPTWindowsUser CreateWindowsUserObject(WindowsIdentity id, out bool bError, out string sError)
		{
			SetAppDomainPermission();

			CPTWindowsUser	userObj					= null;
			bError									= false;
			sError									= string.Empty;

			// Failures are reported through bError and sError only, and the result is then null.
			try
			{
				userObj = new CPTWindowsUser(id);
				bError = false;
				sError = string.Empty;
				
			}	// try
			catch(Exception ex)
			{
				bError = true;
				sError = ex.Message;
				userObj = null;

			}	// catch(Exception);
							
			return userObj;

		}	// CreateWindowsUserObject

	//-----------------------------------------------------------------------

		/// 		CreateWindowsUserObject is called by a program that wants to create a
		/// 		CPTWindowsUser object given an domain name, a username, and a password.
		/// 
		/// 		If successful, returns a new CPTWindowsUser object.  Otherwise bError
		/// 		is true, sError contains the error message, and null is returned.
		public static CPTWindowsUser CreateWindowsUserObject
		(
			string							sDomainName, 
			string							sUsername, 
			SecureString				secPassword,
			out bool						bError, 
			out string					sError
		)
		{
			SetAppDomainPermission();

			CPTWindowsUser	userObj					= null;
			bError									= false;
			sError									= string.Empty;

			// Failures are reported through bError and sError only, and the result is then null.
			try
			{
				userObj = new CPTWindowsUser(sDomainName, sUsername, secPassword);
				bError = false;
				sError = string.Empty;
				
			}	// try
			catch(Exception ex)
			{
				bError = true;
				sError = ex.Message;
				userObj = null;

			}	// catch(Exception);
							
			return userObj;

		}	// CreateWindowsUserObject

	//-----------------------------------------------------------------------

		/// 			Take a domain and a user and forward them to LogonUser with an
		/// 			empty password to find out whether the password for that user
		/// 			is empty or not.
		/// 
		/// 			True if the password is blank.
		/// 
		///			If the password is empty, usually reason enough to request or force 
		///			a change of password.
		public static bool IsPasswordEmpty(string sUsername, string sDomain)
		{
			IntPtr hPToken	= IntPtr.Zero;
			IntPtr hToken		= IntPtr.Zero;

			bool bLogonOK		= false;
			bool bBlankPass	= false;

			// The password argument is a zero pointer, so this tries a network logon (type 3) with
			// an empty password. Only the outcome shows whether the account's password is blank.
			bLogonOK = DradevioPlatformSDKFun.LogonUser
			(
				sUsername,
				sDomain,
				hPToken,
				3u,		// network logon
				0u,		// default logon provider
				out hToken
			);

			// On success a token was produced and is closed here. On failure no token exists, so
			// there is nothing to close.
			if (bLogonOK)
			{
				//We logged on using a blank password, so blank passwords are allowed
				bBlankPass = true;

				//Close the handle created
				DradevioPlatformSDKFun.CloseHandle(hToken);
			}
			else
			{
				//Get the error code - to see why the logon failed
				uint uErrCode = DradevioPlatformSDKFun.GetLastError();

				// An account restriction (1327) or a logon type that is not granted
				// (1385) means that the empty password was accepted, but the logon
				// itself was refused.
			
				if (uErrCode == 1327u || uErrCode == 1385u)
				{
					// Means that we got the correct password - but we couldnt log on
					bBlankPass = true;
				}
				else
				{
					//Otherwise we've failed for some other reason - such as
					//bad password or user name.
					bBlankPass = false;
				}
			}

			// True on a successful logon and on errors 1327 and 1385. Any other failure, such as a
			// wrong password or an unknown user, gives false.
			return bBlankPass;

		}	// IsPasswordEmpty

	//-----------------------------------------------------------------------

		/// 		CreateWindowsUserObject is called by a program that wants to create a
		/// 		CPTWindowsUser object given an domain name, a username, a password,
		/// 		a logon type and a logon provider.
		/// 
		/// 		If successful, returns a new CPTWindowsUser object.  Otherwise bError
		/// 		is true, sError contains the error message, and null is returned.
		public static CPTWindowsUser CreateWindowsUserObject
		(
			string							sDomainName, 
			string							sUsername, 
			SecureString				secPassword,
			uint								dwLogonType,
			uint								dwLogonProvider,
			out bool						bError, 
			out string					sError
		)
		{
			SetAppDomainPermission();

			CPTWindowsUser	userObj					= null;
			bError									= false;
			sError									= string.Empty;

			// Failures are reported through bError and sError only, and the result is then null.
			try
			{
				userObj = new CPTWindowsUser(sDomainName, sUsername, secPassword, dwLogonType, dwLogonProvider);
				bError = false;
				sError = string.Empty;
				
			}	// try
			catch(Exception ex)
			{
				bError = true;
				sError = ex.Message;
				userObj = null;

			}	// catch(Exception);
							
			return userObj;

		}	// CreateWindowsUserObject

	//-----------------------------------------------------------------------

		#endregion // Instance Methods

		#region Constructor(s)

		/// 		This constructor initializes class member variables, but does not
		/// 		actually log on a user nor determine the system role.
		public CPTUser()
		{
			PrincipalPermissionAttribute	attrPrinAuth = new PrincipalPermissionAttribute(SecurityAction.Demand);
		
			if(!attrPrinAuth.Authenticated || !System.Threading.Thread.CurrentPrincipal.Identity.IsAuthenticated)
			{
				throw new SecurityException(@"The Windows principal of the code that instantiated the CPTUser object is not authenticated.");
			
			}	// if...then

			// Every string starts empty rather than null, so the getters return a usable instance
			// until Dispose. The roles start as Invalid, meaning not yet determined.
			m_secSid				= new SecureString();
			m_secName				= new SecureString();
			m_secNtDomain			= new SecureString();
			m_secFullName			= new SecureString();
			m_eNtDomainRole			= enNtDomainRoleValue.Invalid;
			m_eBIOSRole				= enUserType.Invalid;					
			m_eWindowsRole			= enUserType.Invalid;					
			m_secPassword				= new SecureString();

		}	// CPTUser

		#endregion // Constructor(s)

		#region Protected/Private Methods

		/// 		This method sets the full name for this class based upon whether
		/// 		the machine is a member of a domain, etc.
		private void SetFullName()
		{
			string sDomainName = string.Empty;

			if(IsNtDomainMember())
			{
				SetFullName (NtDomain, Name);
			}	// if...then
			else
			{
				// Outside a domain, a stored domain still names the WinNT container; otherwise the
				// local machine name is used.
				if (m_secNtDomain != null && m_secNtDomain.Length != 0)
				{
					sDomainName = new string(CPTConvert.SecureStringToUnicodeCharArray(m_secNtDomain));
				}	// if...then

				if (sDomainName == string.Empty)
				{
					sDomainName = Environment.MachineName;
				}	// if...then

				DirectoryEntry userEntry = null;
				try
				{
					// Get the user's full name from
					// "Domain/Username"
					userEntry = new DirectoryEntry(@"WinNT://" + sDomainName  +@"/" + new string(CPTConvert.SecureStringToUnicodeCharArray(Name)));
				}	// try
				catch(Exception)
				{
					userEntry = null;
				}	// catch

				if(userEntry != null)
				{
					// WinNT domain handling
					String name = (String)userEntry.Properties["FullName"].Value;

					// Copy FullName
					CPTConvert.StringToSecureString (name, ref m_secFullName);
				}	// if...then

				// Else use the domain and name to get the full name
				if(m_secFullName == null || m_secFullName.Length == 0)
				{
					SetFullName (NtDomain, Name);
				}	// if...then

			}	// if...else

			// Read-only is applied last, after both lookups have had their chance to write
			// m_secFullName.
			if(m_secFullName != null)
			{
				m_secFullName.MakeReadOnly();
			}	// if...then

		}	// SetFullName

	//-----------------------------------------------------------------------

		private void SetFullName(SecureString secNtDomain, SecureString secName)
		{
			if(secNtDomain == null) 
			{
				secNtDomain = new SecureString();
			}	// if...then

			// secNtDomain is a by-value parameter, so the ref below rebinds only this local. The
			// caller's field is never replaced.
			if(secNtDomain.Length == 0) 
			{
				CPTConvert.StringToSecureString(Environment.MachineName, ref secNtDomain);
			}	// if...then

			if(secNtDomain != null && secName != null && secNtDomain.Length > 0 && secName.Length > 0)
			{
				string sNtDomain = new string(CPTConvert.SecureStringToUnicodeCharArray(secNtDomain));
				string sName = new string(CPTConvert.SecureStringToUnicodeCharArray(secName));
				string sFullname = sNtDomain +"\\" + sName;

				CPTConvert.StringToSecureString (sFullname, ref m_secFullName);
			}	// if...then

		}	// SetFullName

	//-----------------------------------------------------------------------

		#endregion // Protected/Private Methods

		#region Dispose/Destructor

		/// 		This is the public method that an external developer calls to
		/// 		explicitly dispose of the objects allocated to this object prior
		/// 		to garbage collection.
		[ComVisible(false)]
		public virtual void Dispose()
		{
			Dispose(true);

			//Take this object off of the finalization queue
			//and prevent finalization code for this object
			//from executing twice.
			GC.SuppressFinalize(this);

		}	// Dispose


		/// 		The method that does the actually work of disposing of the 
		///			object prior to garbage collection.
		///
		///			This flag indicates whether the method was called explicitly by
		///			an external developer or implicitly by the garbage collector.  If
		///			true, managed objects (other than the object itself) can be
		///			referenced.	
		[ComVisible(false)]
		protected virtual void Dispose(bool bDisposing)
		{
			// Only do this once.
			if (false == m_bDisposed)
			{
				// The SecureString fields are touched only on explicit disposal, because from the
				// finalizer they may already have been finalized.
				if (bDisposing)
				{
					// Clean up other managed resources used by this object, if any.

					if ( m_secSid != null )
					{
						m_secSid.Dispose();
					}	// if...then
				
					if( m_secName != null)
					{
						m_secName.Dispose();
					}	// if...then

					if (m_secNtDomain != null )
					{
						m_secNtDomain.Dispose();
					}	// if...then

					if( m_secFullName != null)
					{
						m_secFullName.Dispose();
					}	// if...then

					if( m_secPassword != null)
					{
						m_secPassword.Dispose();
					}	// if...then

				}	// if...then

			}	// if...then

			// Set on both paths, so a second Dispose call does nothing.
			m_bDisposed = true;			

		}	// Dispose

	//-------------------------------------------------------------------

		/// 		This destructor serves as a fail safe, just in case the external
		/// 		developer forgets to call Dispose().
		[ComVisible(false)]
		~CPTUser()
		{
			// Passes false so that no managed fields are touched from the finalizer thread.
			Dispose(false);
			
		}	// CPTUser    
		
		#endregion // Dispose/Destructor

		#endregion // Public Interface

	}    // CPTUser

}    // CalviRio
