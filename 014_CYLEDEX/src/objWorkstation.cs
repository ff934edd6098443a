/*
 * Workstation data contracts built on WorkstationID, which adds no state to Identifiable's Guid.
 * Workstation combines descriptive fields with two status objects: a client-reported status whose
 * ID is forced to the workstation's own, and server-side timestamps. WorkstationEnumSpec extends
 * EnumSpec with a sort column and an optional group filter. The status and lock classes also
 * expose each DateTime as an Int64 through ToBinary.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace CYLEDEX
{
	#region WorkstationID

	/// <summary>
	/// Instance identifier for a workstation
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("4236EDC1-A84D-4a63-BB23-E5A146989DC5"), ProgId("CYLEDEX.WorkstationID"), DataContract]
	public class WorkstationID : Identifiable, IWorkstationID
	{
		public WorkstationID() : base() { }
		public WorkstationID(Guid ID) : base(ID) { }
		/// <summary>
		/// Copies only the Guid from the other identifier; a null argument throws
		/// NullReferenceException before the base constructor runs.
		/// </summary>
		public WorkstationID(WorkstationID OtherWSID) : base(OtherWSID.ID) { }
	}
	#endregion


	#region Workstation

	[ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("66F55E63-8E05-442a-924C-18591F8A95F0"), ProgId("CYLEDEX.Workstation"), DataContract]
	public class Workstation : WorkstationID, IWorkstation
	{
		// assigned group ID
		private GroupID m_GroupID;

		/// <summary>
		/// Friendly name
		/// </summary>
		private string m_szName;

		/// <summary>
		/// Optional user comment
		/// </summary>
		private string m_szDescription;

		/// <summary>
		/// Domain name reported by client.
		/// </summary>
		private string m_szDomainName;

		/// <summary>
		/// Machine SID
		/// </summary>
		private string m_szSID;

		/// <summary>
		/// Status most recently reported by the client
		/// </summary>
		private WorkstationReportedStatus m_ReportedStatus;

		/// <summary>
		/// Status analyzed and reported by the server
		/// </summary>
		private WorkstationStatuses m_ServerStatuses;

		#region Constructors

		/// <summary>
		/// A new workstation gets a fresh Guid, unlike WorkstationID's parameterless constructor,
		/// which leaves Guid.Empty. The Guid overload takes its value as given, Guid.Empty
		/// included.
		/// </summary>
		public Workstation()
			: base(Guid.NewGuid())
		{ }
		public Workstation(Guid ID)
			: base(ID)
		{ }
		public Workstation(WorkstationID SomeWSID)
			: base(SomeWSID)
		{ }
		#endregion

		#region Accessors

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
		/// Stores the GroupID reference, not a copy, and accepts null.
		/// </summary>
		[DataMember]
		public GroupID AssignedGroupID
		{
			get
			{
				return m_GroupID;
			}
			set
			{
				m_GroupID = value;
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
		public WorkstationReportedStatus ReportedStatus
		{
			get
			{
				return m_ReportedStatus;
			}
			set
			{
				// Keeps the status object by reference and overwrites its ID with this
				// workstation's current ID, so a status built for another workstation is re-keyed
				// here. The stamp happens only at assignment, so changing ID later does not update
				// it. Null is stored without stamping.
				m_ReportedStatus = value;
				if (null != value)
					m_ReportedStatus.ID = ID;
			}
		}
		[DataMember]
		public WorkstationStatuses Statuses
		{
			get
			{
				return m_ServerStatuses;
			}
			set
			{
				m_ServerStatuses = value;
			}
		}
		#endregion
	}
	#endregion

	#region WorkstationEnumSpec

	/// <summary>
	/// Specifies constraints on enumerating workstations
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("47A9640E-BFAF-430f-A466-A30F1033AEC5"), ProgId("CYLEDEX.WorkstationEnumSpec"), DataContract]
	public class WorkstationEnumSpec : EnumSpec, IWorkstationEnumSpec
	{
		/// <summary>
		/// The contract name WorkstationSortColumn replaces the nested type's name in serialized
		/// data.
		/// </summary>
		[DataContract(Name = "WorkstationSortColumn")]
		public enum SortColumnEnum
		{
			[EnumMember]
			Name,
			[EnumMember]
			Description,
			[EnumMember]
			LastRefreshed,
		};

		private SortColumnEnum m_SortBy;
		private GroupID m_GroupID;

		/// <summary>
		/// Goes through EnumSpec's parameterless constructor, so Records is null and the sort is
		/// ascending. SortBy is Name as the enum's zero member, and EnumByGroup is null.
		/// </summary>
		public WorkstationEnumSpec()
		{ }
		public WorkstationEnumSpec(GroupID EnumByGroup, EnumRange IndexRange, bool bAscending, SortColumnEnum SortByColumn) : base (IndexRange, bAscending)
		{
			SortBy = SortByColumn;
			m_GroupID = EnumByGroup;
		}
		/// <summary>
		/// Same as the four-argument form but leaves EnumByGroup null.
		/// </summary>
		public WorkstationEnumSpec(EnumRange IndexRange, bool bAscending, SortColumnEnum SortByColumn)
			: base(IndexRange, bAscending)
		{
			SortBy = SortByColumn;
		}

		[DataMember]
		public SortColumnEnum SortBy
		{
			get
			{
				return m_SortBy;
			}
			set
			{
				m_SortBy = value;
			}
		}
		[DataMember]
		public GroupID EnumByGroup
		{
			get
			{
				return m_GroupID;
			}
			set
			{
				m_GroupID = value;
			}
		}
	}
	#endregion

	#region WorkstationStatuses

	[ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("2A778035-E5F5-4047-A561-838394FB57F1"), ProgId("CYLEDEX.WorkstationStatuses"), DataContract]
	public class WorkstationStatuses : WorkstationID, IWorkstationStatuses
	{
		#region Attributes

		/// <summary>
		/// Each timestamp starts at DateTime.MinValue until assigned; the constructors never set
		/// them.
		/// </summary>
		private DateTime m_dtLastAssigned = DateTime.MinValue;
		private DateTime m_dtLastConnected = DateTime.MinValue;
		private DateTime m_dtLastRefreshed = DateTime.MinValue;

		#endregion


		#region Construction & Copy

		public WorkstationStatuses() { }
		public WorkstationStatuses(Guid ID) : base(ID) {}
		public WorkstationStatuses(WorkstationID WSID) : base(WSID) {}

		#endregion

		#region Properties

		[DataMember]
		public DateTime LastAssigned
		{
			get
			{
				return m_dtLastAssigned;
			}
			set
			{
				m_dtLastAssigned = value;
			}
		}
		/// <summary>
		/// ToBinary packs the ticks and the DateTimeKind into one Int64 that DateTime.FromBinary
		/// turns back into a DateTime. A Local value is stored adjusted to UTC, so reading it back
		/// in another time zone gives that machine's local time.
		/// </summary>
		public Int64 GetLastAssigned()
		{
			return m_dtLastAssigned.ToBinary();
		}

		[DataMember]
		public DateTime LastConnected
		{
			get
			{
				return m_dtLastConnected;
			}
			set
			{
				m_dtLastConnected = value;
			}
		}
		public Int64 GetLastConnected()
		{
			return m_dtLastConnected.ToBinary();
		}

		[DataMember]
		public DateTime LastRefreshed
		{
			get
			{
				return m_dtLastRefreshed;
			}
			set
			{
				m_dtLastRefreshed = value;
			}
		}
		public Int64 GetLastRefreshed()
		{
			return m_dtLastRefreshed.ToBinary();
		}

		#endregion
	}
	#endregion

	#region WorkstationReportedStatus

	/// <summary>
	/// Contains the status object reported by the client, but not yet acknowledged by the queried server node
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("B19A8369-A529-47e8-8C70-9597894D812A"), ProgId("CYLEDEX.WorkstationReportedStatus"), DataContract]
	public class WorkstationReportedStatus : WorkstationID, IWorkstationReportedStatus
	{
		private string m_szComment;
		/// <summary>
		/// The status code starts at -1 and the update time at DateTime.MinValue; neither
		/// constructor sets LastUpdated.
		/// </summary>
		private int m_iHResult = -1;
		private DateTime m_dtLastUpdated = DateTime.MinValue;

		#region Construction and Copy

		public WorkstationReportedStatus() { }
		/// <summary>
		/// base(WSID) copies the Guid and throws on null; HResult and Comment go through their
		/// setters, which store the values as given.
		/// </summary>
		public WorkstationReportedStatus(WorkstationID WSID, int iHResult, string szComment)
			: base(WSID)
		{
			HResult = iHResult;
			Comment = szComment;
		}
		/// <summary>
		/// Leaves Comment null.
		/// </summary>
		public WorkstationReportedStatus(WorkstationID WSID, int iHResult)
			: this(WSID, iHResult, null)
		{ }

		#endregion

		#region Accessors

		[DataMember]
		public int HResult
		{
			get
			{
				return m_iHResult;
			}
			set
			{
				m_iHResult = value;
			}
		}
		[DataMember]
		public DateTime LastUpdated
		{
			get
			{
				return m_dtLastUpdated;
			}
			set
			{
				m_dtLastUpdated = value;
			}
		}
		public Int64 GetLastUpdated()
		{
			return m_dtLastUpdated.ToBinary();
		}
		[DataMember]
		public string Comment
		{
			get
			{
				return m_szComment;
			}
			set
			{
				m_szComment = value;
			}
		}
		#endregion
	}
	#endregion

	#region WorkstationLockInfo

	/// <summary>
	/// Contains information about a workstation's lock state
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("1E59B769-13F2-41FC-B19E-82FDA14584BD"), ProgId("CYLEDEX.WorkstationLockInfo"), DataContract]
	public class WorkstationLockInfo : IWorkstationLockInfo
	{
		/// <summary>
		/// Not derived from WorkstationID, so this carries no Guid of its own; LockStatus starts at
		/// the enum's zero value and LastChanged at DateTime.MinValue.
		/// </summary>
		private WorkstationLockStatus m_lockStatus;
		private DateTime m_dtLastChanged = DateTime.MinValue;

		public WorkstationLockInfo() { }

		[DataMember]
		public DateTime LastChanged
		{
			get
			{
				return m_dtLastChanged;
			}
			set
			{
				m_dtLastChanged = value;
			}
		}

		[DataMember]
		public WorkstationLockStatus LockStatus
		{
			get
			{
				return m_lockStatus;
			}
			set
			{
				m_lockStatus = value;
			}
		}

		/// <summary>
		/// Uses the same ToBinary encoding as the status classes, so DateTime.FromBinary restores
		/// the value.
		/// </summary>
		public Int64 GetLastChanged()
		{
			return m_dtLastChanged.ToBinary();
		}
	}

	#endregion
}
