using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace CYLEDEX
{
	/// <summary>
	/// Globally identifies a group.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), DataContract, Guid("61263D3A-CE10-43bc-907A-BD5EEB68F9FA"), ProgId("CYLEDEX.GroupID"), KnownType(typeof(Group))]
	public class GroupID : Identifiable, IGroupID
	{
		/// <summary>
		/// Starts at Guid.Empty; only Group's parameterless constructor makes a new Guid.
		/// </summary>
		public GroupID() : base() { }
		public GroupID(Guid ID) : base(ID) { }
		/// <summary>
		/// A null argument throws NullReferenceException before the base constructor runs.
		/// </summary>
		public GroupID(GroupID OtherGroupID) : base(OtherGroupID.ID) { }
	}

#if CYLEDEX_OLDER_MODEL // Group: an older copy (CYLEDEXCommon.cs holds the current one); GroupMembership: its IGroupMembership is nowhere in the tree
	/// <summary>
	/// Globally identifies, provides information about, and provides configuration information for a group.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), DataContract, Guid("21EE26F9-8786-4ebc-9BF5-D32002EAE267"), ProgId("CYLEDEX.Group"), KnownType(typeof(EnumeratedSoftwareGroups)), KnownType(typeof(EnumeratedMembershipGroups))]
	public class Group : GroupID, IGroup
	{
		#region Private Members

		/// <summary>
		/// Description of the group
		/// </summary>
		private string	m_szDescription;

		/// <summary>
		/// Friendly Name of the group
		/// </summary>
		private string	m_szName;

		/// <summary>
		/// Current version for associated policy object
		/// </summary>
		private string	m_szSWVersion;

		/// <summary>
		/// Server time the current policy object was created
		/// </summary>
		private DateTime m_dtSWCreated;

		/// <summary>
		/// Server time the current policy object was considered active
		/// </summary>
		private DateTime	m_dtSWPromoted;

		/// <summary>
		/// Enumeration describing configuration plane of this group
		/// </summary>
		private GroupPlaneEnum m_enPlane;

		/// <summary>
		/// Software Payload
		/// </summary>
		private EnumeratedSoftwareGroups m_SoftwarePayload;

		/// <summary>
		/// Membership Payload
		/// </summary>
		private EnumeratedMembershipGroups m_MembershipPayload;

		/// <summary>
		/// Known SID list
		/// </summary>
		private	EnumeratedStrings m_KnownSIDs;

		#endregion

		#region Constructors
		/// <summary>
		/// Constructs a group by generating an ID for the group.
		/// </summary>
		public Group() : base(Guid.NewGuid())
		{ }
		/// <summary>
		/// Uses the given Guid as is; Guid.Empty is accepted.
		/// </summary>
		public Group(Guid GroupID) : base(GroupID)
		{ }
		public Group(GroupID SomeGroupID) : base(SomeGroupID)
		{ }
		#endregion

		#region Public Properties

		/// <summary>
		/// This function gets or sets the group description.
		/// </summary>
		[DataMember]
		public string Description
		{
			get
			{
				return m_szDescription;
			}
			set
			{
				m_szDescription = value;
			}
		}
		
		/// <summary>
		/// This function gets or sets the friendly name of the group.
		/// </summary>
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
		/// This function sets the software version attribute of a group
		/// </summary>
		[DataMember]
		public string SoftwareGroupVersion
		{
			get
			{
				return m_szSWVersion;
			}
			set
			{
				m_szSWVersion = value;
			}
		}

		/// <summary>
		/// This function returns the date when the currently effective software version was created
		/// </summary>
		[DataMember]
		public DateTime DateSoftwareGroupCreated
		{
			get
			{
				return m_dtSWCreated;
			}
			set
			{
				m_dtSWCreated = value;
			}
		}

		/// <summary>
		/// This function returns the holds the date when the currently effective software version was promoted to the
		/// pending state.
		/// </summary>
		[DataMember]
		public DateTime DateSoftwareGroupPromoted
		{
			get
			{
				return m_dtSWPromoted;
			}
			set
			{
				m_dtSWPromoted = value;
			}
		}

		/// <summary>
		/// The enumeration describing the configuration plane of this group
		/// </summary>
		[DataMember]
		public GroupPlaneEnum GroupPlane
		{
			get
			{
				return m_enPlane;
			}
			set
			{
				m_enPlane = value;
			}
		}

		/// <summary>
		/// The container that provides access to software configuration information and associating affected machines
		/// </summary>
		[DataMember]
		public EnumeratedSoftwareGroups SoftwarePayload
		{
			get
			{
				return m_SoftwarePayload;
			}
			set
			{
				m_SoftwarePayload = value;
			}
		}

		/// <summary>
		/// The container that provides access to local users and associating affected machines
		/// </summary>
		[DataMember]
		public EnumeratedMembershipGroups MembershipPayload
		{
			get
			{
				return m_MembershipPayload;
			}
			set
			{
				m_MembershipPayload = value;
			}
		}

		/// <summary>
		/// Additional SID list to be considered part of the privileged group
		/// </summary>
		[DataMember]
		public EnumeratedStrings KnownSIDs
		{
			get
			{
				return m_KnownSIDs;
			}
			set
			{
				m_KnownSIDs = value;
			}
		}
		#endregion
	}

	[ComVisible(true), ClassInterface(ClassInterfaceType.None), DataContract, Guid("2FC2E4D1-2203-4191-BE32-0814B53B73F8"), ProgId("CYLEDEX.GroupMembership")]
	public class GroupMembership : GroupID, IGroupMembership
	{
		/// <summary>
		/// Sequence number provided by the client to resolve write conflicts
		/// </summary>
		private ulong m_ulSequence = 0;

		/// <summary>
		/// Most recently reported list of members in a group
		/// </summary>
		private EnumeratedStrings m_PresentMembers;

		/// <summary>
		/// Most recently reported list of groups as members of a group
		/// </summary>
		private EnumeratedIDs m_PresentGroupMembers;

		#region Accessors
		[DataMember]
		public ulong SequenceNumber
		{
			get
			{
				return m_ulSequence;
			}
			set
			{
				m_ulSequence = value;
			}
		}
		[DataMember]
		public EnumeratedStrings PresentMembers
		{
			get
			{
				return m_PresentMembers;
			}
			set
			{
				m_PresentMembers = value;
			}
		}
		[DataMember]
		public EnumeratedIDs PresentGroupMembers
		{
			get
			{
				return m_PresentGroupMembers;
			}
			set
			{
				m_PresentGroupMembers = value;
			}
		}
		#endregion
	}
#endif
}
