/*
 * Data contracts for accounts and licensing. User and PrivilegedUser extend UserID with account
 * details or a relative ID number. LicenseInfo holds numeric limits and a status, and LicenseEntry
 * names a license and points to one LicenseInfo. Every member is a plain get/set pair over a
 * private field with no validation, so null strings, negative limits and any enum value are stored
 * as given.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace CYLEDEX
{
	#region User

	[ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("3938B164-B15C-4717-8E8F-C2DBFBDEC7DA"), ProgId("CYLEDEX.User"), DataContract]
	public class User : UserID, IUser
	{
		// SAM Acct name
		private string m_szName;

		// Cached Name
		private string m_szDisplayName;

		// Cached SID
		private string m_szSID;

		// Cached Domain Name
		private string m_szDomainName;

		public User() { }
		/// <summary>
		/// Hands the given UserID to the base constructor; the name, display name, SID and domain
		/// fields start null and are not read from the argument.
		/// </summary>
		public User(UserID SomeUserID) : base(SomeUserID) { }

		[DataMember]
		public string Name
		{
			get
			{
				return m_szName;
			}
			set
			{
				m_szName = value;
			}
		}
		/// <summary>
		/// DisplayName, SID and DomainName are stored separately from Name, and nothing here keeps
		/// them in step with it.
		/// </summary>
		[DataMember]
		public string DisplayName
		{
			get
			{
				return m_szDisplayName;
			}
			set
			{
				m_szDisplayName = value;
			}
		}
		[DataMember]
		public string SID
		{
			get
			{
				return m_szSID;
			}
			set
			{
				m_szSID = value;
			}
		}
		[DataMember]
		public string DomainName
		{
			get
			{
				return m_szDomainName;
			}
			set
			{
				m_szDomainName = value;
			}
		}
	}

	#endregion

	#region PrivilegedUser

	/// <summary>
	/// Declares no constructors, so only the implicit parameterless one exists and RelativeID
	/// starts at 0.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("B18BCE49-39A7-4b21-B6D9-20F4F611D44A"), ProgId("CYLEDEX.PrivilegedUser"), DataContract]
	public class PrivilegedUser : UserID
	{
		// relative ID number
		private UInt32 m_uiRelID;

		[DataMember]
		public UInt32 RelativeID
		{
			get
			{
				return m_uiRelID;
			}
			set
			{
				m_uiRelID = value;
			}
		}
	}

	#endregion

	#region LicenseInfo

	[ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("EDE5C583-90DF-4d63-9B59-9BF21828E0FD"), ProgId("CYLEDEX.LicenseInfo"), DataContract]
	public class LicenseInfo : ILicenseInfo
	{
		// max number of users on the domain
		private int m_iLimitUsers;

		// max number of processors of licensed use
		private int m_iLimitCPUs;

		// max number of workstations on the domain
		private int m_iLimitWorkstations;

		// domain redundancy
		private int m_iLimitRedundancy;

		// status of the domain
		private LicenseStatusType m_Status;

		/// <summary>
		/// All four limits start at 0 and Status starts at the enum's zero value until assigned.
		/// </summary>
		public	LicenseInfo ()
		{   }

		#region ILicenseInfo

		[DataMember]
		public int MaximumUsers
		{
			get
			{
				return m_iLimitUsers;
			}
			set
			{
				m_iLimitUsers = value;
			}
		}
		[DataMember]
		public int MaximumCPUs
		{
			get
			{
				return m_iLimitCPUs;
			}
			set
			{
				m_iLimitCPUs = value;
			}
		}
		[DataMember]
		public int MaximumWorkstations
		{
			get
			{
				return m_iLimitWorkstations;
			}
			set
			{
				m_iLimitWorkstations = value;
			}
		}
		[DataMember]
		public int MaximumRedundancy
		{
			get
			{
				return m_iLimitRedundancy;
			}
			set
			{
				m_iLimitRedundancy = value;
			}
		}
		[DataMember]
		public LicenseStatusType Status
		{
			get
			{
				return m_Status;
			}
			set
			{
				m_Status = value;
			}
		}
		#endregion
	}

	#endregion

	#region LicenseEntry

	[ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("E824222C-5FB3-4421-B4F3-7416634CCD7D"), ProgId("CYLEDEX.LicenseEntry"), DataContract]
	public class LicenseEntry : ILicenseEntry
	{
		// friendly name for the license
		private string m_szName;

		// security domain foreign key
		private string m_szDomain;

		// registrar foreign key
		private string m_szRegistrar;

		// License information
		private LicenseInfo m_Info;

		/// <summary>
		/// Info starts null, so a LicenseInfo must be assigned before its limits can be read
		/// through this entry.
		/// </summary>
		public	LicenseEntry ()
		{   }

		#region ILicenseEntry

		[DataMember]
		public string Name
		{
			get
			{
				return m_szName;
			}
			set
			{
				m_szName = value;
			}
		}
		[DataMember]
		public string Domain
		{
			get
			{
				return m_szDomain;
			}
			set
			{
				m_szDomain = value;
			}
		}
		[DataMember]
		public string Registrar
		{
			get
			{
				return m_szRegistrar;
			}
			set
			{
				m_szRegistrar = value;
			}
		}
		[DataMember]
		public LicenseInfo Info
		{
			get
			{
				return m_Info;
			}
			// Stores the reference itself, so later changes to that LicenseInfo object show
			// through this entry and through any other holder of it.
			set
			{
				m_Info = value;
			}
		}
		#endregion
	}

	#endregion

}
