/*
 * Storage quotas for groups, workstations and users, each keyed by the identity class it extends.
 * Every quota field starts at a minimum taken from CYLEDEXLimits. Every setter only raises its
 * value: an assignment at or below the current value is silently ignored, so quotas can grow but
 * never shrink through these properties.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace CYLEDEX
{
	#region GroupStorageData

	[ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("710E6DAF-4CD1-447b-9BC9-8779C2FBB7B0"), ProgId("CYLEDEX.GroupStorageData"), DataContract]
	public class GroupStorageData : GroupID, IGroupStorageData
	{
		#region Attributes

		/// <summary>
		/// Four independent quotas, each starting at the same group minimum and raised separately
		/// by its own setter.
		/// </summary>
		private int m_iFixed = CYLEDEXLimits.MinimumGroupQuantum;
		private int m_iEphemeral = CYLEDEXLimits.MinimumGroupQuantum;
		private int m_iPrivExe = CYLEDEXLimits.MinimumGroupQuantum;
		private int m_iPrivRef = CYLEDEXLimits.MinimumGroupQuantum;

		#endregion

		#region Constructors
		public GroupStorageData()
		{ }
		public GroupStorageData(Guid ID)
			: base(ID)
		{ }
		public GroupStorageData(GroupID SomeGroupID)
			: base(SomeGroupID)
		{ }
		#endregion

		#region Accessors
		[DataMember]
		public int FixedStorage
		{
			get
			{
				return m_iFixed;
			}
			set
			{
				// Example: with the field at 8, assigning 4 or 8 keeps 8, while assigning 16
				// stores 16.
				if (value > m_iFixed)
					m_iFixed = value;
			}
		}
		[DataMember]
		public int EphemeralStorage
		{
			get
			{
				return m_iEphemeral;
			}
			set
			{
				if (value > m_iEphemeral)
					m_iEphemeral = value;
			}
		}
		[DataMember]
		public int PrivilegedExeStorage
		{
			get
			{
				return m_iPrivExe;
			}
			set
			{
				if (value > m_iPrivExe)
					m_iPrivExe = value;
			}
		}
		[DataMember]
		public int PrivilegedRefStorage
		{
			get
			{
				return m_iPrivRef;
			}
			set
			{
				if (value > m_iPrivRef)
					m_iPrivRef = value;
			}
		}
		#endregion
	}

	#endregion

	#region WorkstationStorageData

	[ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("0FF20F4F-AE05-4db4-85CD-86819DC00321"), ProgId("CYLEDEX.WorkstationStorageData"), DataContract]
	public class WorkstationStorageData : WorkstationID, IWorkstationStorageData
	{
		#region Attributes

		private int m_iQuanta = CYLEDEXLimits.MinimumWorkstationQuantum;

		#endregion

		#region Constructors
		public WorkstationStorageData()
		{ }
		public WorkstationStorageData(Guid ID)
			: base(ID)
		{ }
		public WorkstationStorageData(WorkstationID SomeWSID)
			: base(SomeWSID)
		{ }
		#endregion

		#region Accessors
		[DataMember]
		public int Storage
		{
			get
			{
				return m_iQuanta;
			}
			set
			{
				// If filled by DataContractSerializer, which skips constructors and field
				// initializers, the field starts at 0, so an incoming value is kept only when it
				// is positive.
				if (value > m_iQuanta)
					m_iQuanta = value;
			}
		}
		#endregion
	}

	#endregion

	#region UserStorageData

	[ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("BF449253-C242-4a67-B9E2-BE7B2F7B5A69"), ProgId("CYLEDEX.UserStorageData"), DataContract]
	public class UserStorageData : UserID, IUserStorageData
	{
		#region Attributes

		private int m_iQuanta = CYLEDEXLimits.MinimumUserQuantum;

		#endregion

		#region Constructors
		/// <summary>
		/// Unlike the other two storage classes, this has no Guid overload, only the parameterless
		/// and UserID constructors.
		/// </summary>
		public UserStorageData() { }
		public UserStorageData(UserID SomeUserID)
			: base(SomeUserID)
		{ }
		#endregion

		#region Accessors
		[DataMember]
		public int Storage
		{
			get
			{
				return m_iQuanta;
			}
			set
			{
				if (value > m_iQuanta)
					m_iQuanta = value;
			}
		}
		#endregion

	}

	#endregion
}
