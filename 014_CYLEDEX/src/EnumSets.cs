using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CYLEDEX;

namespace CYLEDEX
{
	/// <summary>
	/// COM-visible wrapper over a List of workstations, so scripting clients can walk the set with
	/// Count and the indexer while .NET callers use List directly.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), ProgId("CYLEDEX.EnumeratedWorkstations"), Guid("85CB2831-503A-4edd-ABAF-E0ED43CC6891")]
	public class EnumeratedWorkstations : IEnumerable, IEnumerated
	{
		/// <summary>
		/// Enumerates the live list, so adding or removing items during a foreach makes the
		/// enumerator throw.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_WS.GetEnumerator();
		}

		/// <summary>
		/// Hands back the inner list itself, not a copy, so changes made through the result show up
		/// in this wrapper.
		/// </summary>
		public static implicit operator List<Workstation>(EnumeratedWorkstations Enumerated)
		{
			return Enumerated.List;
		}

		//expose list object
		public List<Workstation> List
		{
			// Returns the same list instance every time, so callers can fill or clear the
			// collection in place.
			get
			{
				return m_WS;
			}
		}

		//count for COM Interop
		public int Count
		{
			get
			{
				return m_WS.Count;
			}
		}

		//index for COM Interop
		public Object this[int index]
		{
			// Out-of-range indexes give null instead of throwing, so a COM client probing past the
			// end sees an empty variant rather than an exception.
			get
			{
				// Below zero: -1 returns null here.
				if (index < 0)
				{
					return null;
				}
				//else
				if (index >= Count)
				{
					return null;
				}
				//else
				return m_WS[index];
			}
		}

		//default constructor
		public EnumeratedWorkstations()
		{
		}

		//member variable
		internal List<Workstation> m_WS = new List<Workstation>();
	}

	/// <summary>
	/// COM-visible wrapper over a List of groups, using the same null-for-out-of-range indexer rule
	/// as the other enumerated sets.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), ProgId("CYLEDEX.EnumeratedGroups"), Guid("2ABB3541-A371-4f26-930D-B295CCE1FDD0")]
	public class EnumeratedGroups : IEnumerable, IEnumerated
	{
		#region IEnumerable Members

		//implement in terms of WS
		public IEnumerator GetEnumerator()
		{
			return m_WS.GetEnumerator();
		}

		/// <summary>
		/// Returns the inner list by reference, so edits through the result change this set.
		/// </summary>
		public static implicit operator List<Group>(EnumeratedGroups Enumerated)
		{
			return Enumerated.List;
		}

		#endregion

		#region Members

		//expose list object
		public List<Group> List
		{
			get
			{
				return m_WS;
			}
		}

		//count for COM Interop
		public int Count
		{
			get
			{
				return m_WS.Count;
			}
		}

		//index for COM Interop
		public Object this[int index]
		{
			get
			{
				if (index < 0)
				{
					return null;
				}
				//else
				if (index >= Count)
				{
					return null;
				}
				//else
				return m_WS[index];
			}
		}

		//default constructor
		public EnumeratedGroups()
		{
		}

		//member variable
		internal List<Group> m_WS = new List<Group>();

		#endregion
	}

	/// <summary>
	/// COM-visible wrapper over a List of users; the indexer returns null rather than throwing for
	/// a bad index.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), ProgId("CYLEDEX.EnumeratedUsers"), Guid("68CF08D6-53A8-4d81-84A8-1E18798AF7D4")]
	public class EnumeratedUsers : IEnumerable, IEnumerated
	{
		#region IEnumerabled Members

		//implement in terms of WS
		public IEnumerator GetEnumerator()
		{
			return m_WS.GetEnumerator();
		}

		/// <summary>
		/// Returns the inner list by reference, so edits through the result change this set.
		/// </summary>
		public static implicit operator List<User>(EnumeratedUsers Enumerated)
		{
			return Enumerated.List;
		}

		#endregion

		#region Properties

		//expose list object
		public List<User> List
		{
			get
			{
				return m_WS;
			}
		}

		//count for COM Interop
		public int Count
		{
			get
			{
				return m_WS.Count;
			}
		}

		//index for COM Interop
		public Object this[int index]
		{
			get
			{
				if (index < 0)
				{
					return null;
				}
				//else
				if (index >= Count)
				{
					return null;
				}
				//else
				return m_WS[index];
			}
		}

		//default constructor
		public EnumeratedUsers()
		{
		}

		//member variable
		internal List<User> m_WS = new List<User>();

		#endregion
	}

	/// <summary>
	/// This class and GroupStorageData carry the same Guid attribute value.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), ProgId("CYLEDEX.EnumeratedGroupStorage"), Guid("710E6DAF-4CD1-447b-9BC9-8779C2FBB7B0")]
	public class EnumeratedGroupStorage : IEnumerable, IEnumerated
	{
		#region IEnumerable Members

		//implement in terms of GS
		public IEnumerator GetEnumerator()
		{
			return m_GS.GetEnumerator();
		}

		/// <summary>
		/// Returns the inner list by reference, so edits through the result change this set.
		/// </summary>
		public static implicit operator List<GroupStorageData>(EnumeratedGroupStorage Enumerated)
		{
			return Enumerated.List;
		}

		#endregion

		#region Members

		//expose list object
		public List<GroupStorageData> List
		{
			get
			{
				return m_GS;
			}
		}

		//count for COM Interop
		public int Count
		{
			get
			{
				return m_GS.Count;
			}
		}

		//index for COM Interop
		public Object this[int index]
		{
			get
			{
				if (index < 0)
				{
					return null;
				}
				//else
				if (index >= Count)
				{
					return null;
				}
				//else
				return m_GS[index];
			}
		}

		//default constructor
		public EnumeratedGroupStorage()
		{
		}

		//member variable
		internal List<GroupStorageData> m_GS = new List<GroupStorageData>();

		#endregion
	}

	/// <summary>
	/// COM-visible wrapper over workstation storage records; the indexer returns null for any index
	/// outside 0 to Count-1.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), ProgId("CYLEDEX.EnumeratedWorkstationStorage"), Guid("B9826936-FFD2-4684-8CF6-FBAEAD6147BB")]
	public class EnumeratedWorkstationStorage : IEnumerable, IEnumerated
	{
		#region IEnumerable Members

		//implement in terms of WS
		public IEnumerator GetEnumerator()
		{
			return m_WS.GetEnumerator();
		}

		public static implicit operator List<WorkstationStorageData>(EnumeratedWorkstationStorage Enumerated)
		{
			return Enumerated.List;
		}

		#endregion

		#region Properties

		//expose list object
		public List<WorkstationStorageData> List
		{
			get
			{
				return m_WS;
			}
		}

		//count for COM Interop
		public int Count
		{
			get
			{
				return m_WS.Count;
			}
		}

		//index for COM Interop
		public Object this[int index]
		{
			get
			{
				if (index < 0)
				{
					return null;
				}
				//else
				if (index >= Count)
				{
					return null;
				}
				//else
				return m_WS[index];
			}
		}

		//default constructor
		public EnumeratedWorkstationStorage()
		{
		}

		//member variable
		internal List<WorkstationStorageData> m_WS = new List<WorkstationStorageData>();

		#endregion
	}

	/// <summary>
	/// COM-visible wrapper over user storage records; the indexer returns null for any index
	/// outside 0 to Count-1.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), ProgId("CYLEDEX.EnumeratedUserStorage"), Guid("ED604FD3-1FA7-4881-A2B8-0D9EEACD504F")]
	public class EnumeratedUserStorage : IEnumerable, IEnumerated
	{
		#region IEnumerable

		//implement in terms of WS
		public IEnumerator GetEnumerator()
		{
			return m_WS.GetEnumerator();
		}

		public static implicit operator List<UserStorageData>(EnumeratedUserStorage Enumerated)
		{
			return Enumerated.List;
		}

		#endregion

		#region Properties

		//expose list object
		public List<UserStorageData> List
		{
			get
			{
				return m_WS;
			}
		}

		//count for COM Interop
		public int Count
		{
			get
			{
				return m_WS.Count;
			}
		}

		//index for COM Interop
		public Object this[int index]
		{
			get
			{
				if (index < 0)
				{
					return null;
				}
				//else
				if (index >= Count)
				{
					return null;
				}
				//else
				return m_WS[index];
			}
		}

		//default constructor
		public EnumeratedUserStorage()
		{
		}

		//member variable
		internal List<UserStorageData> m_WS = new List<UserStorageData>();

		#endregion
	}

	/// <summary>
	/// COM-visible wrapper over privileged users; the indexer returns null for any index outside 0
	/// to Count-1.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), ProgId("CYLEDEX.EnumeratedPrivilegedUsers"), Guid("158AE6DB-370C-437f-B607-E28CA5D73488")]
	public class EnumeratedPrivilegedUsers : IEnumerable, IEnumerated
	{
		#region IEnumerabled Members

		//implement in terms of PU
		public IEnumerator GetEnumerator()
		{
			return m_PU.GetEnumerator();
		}

		public static implicit operator List<PrivilegedUser>(EnumeratedPrivilegedUsers Enumerated)
		{
			return Enumerated.List;
		}

		#endregion

		#region Members

		//expose list object
		public List<PrivilegedUser> List
		{
			get
			{
				return m_PU;
			}
		}

		//count for COM Interop
		public int Count
		{
			get
			{
				return m_PU.Count;
			}
		}

		//index for COM Interop
		public Object this[int index]
		{
			get
			{
				if (index < 0)
				{
					return null;
				}
				//else
				if (index >= Count)
				{
					return null;
				}
				//else
				return m_PU[index];
			}
		}

		//default constructor
		public EnumeratedPrivilegedUsers()
		{
		}

		//member variable
		internal List<PrivilegedUser> m_PU = new List<PrivilegedUser>();

		#endregion
	}

	/// <summary>
	/// COM-visible wrapper over licence summaries; the indexer returns null for any index outside 0
	/// to Count-1.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), ProgId("CYLEDEX.EnumeratedLicenses"), Guid("48326EEB-7083-461f-AE35-CCFC4CC6A874")]
	public class EnumeratedLicenses : IEnumerable, IEnumerated
	{
		#region IEnumerabled Members

		//implement in terms of LS
		public IEnumerator GetEnumerator()
		{
			return m_LS.GetEnumerator();
		}

		public static implicit operator List<LicenseInfo>(EnumeratedLicenses Enumerated)
		{
			return Enumerated.List;
		}

		#endregion

		#region Members

		//expose list object
		public List<LicenseInfo> List
		{
			get
			{
				return m_LS;
			}
		}

		//count for COM Interop
		public int Count
		{
			get
			{
				return m_LS.Count;
			}
		}

		//index for COM Interop
		public Object this[int index]
		{
			get
			{
				if (index < 0)
				{
					return null;
				}
				//else
				if (index >= Count)
				{
					return null;
				}
				//else
				return m_LS[index];
			}
		}

		//default constructor
		public EnumeratedLicenses()
		{
		}

		//member variable
		internal List<LicenseInfo> m_LS = new List<LicenseInfo>();

		#endregion
	}

	/// <summary>
	/// COM-visible wrapper over licence entries; the indexer returns null for any index outside 0
	/// to Count-1.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), ProgId("CYLEDEX.EnumeratedLicenseEntries"), Guid("843D0BCE-4877-4950-9328-2997092C7303")]
	public class EnumeratedLicenseEntries : IEnumerable, IEnumerated
	{
		#region IEnumerable Members

		//implement in terms of LS
		public IEnumerator GetEnumerator()
		{
			return m_LS.GetEnumerator();
		}

		public static implicit operator List<LicenseEntry>(EnumeratedLicenseEntries Enumerated)
		{
			return Enumerated.List;
		}

		#endregion

		#region Members

		//expose list object
		public List<LicenseEntry> List
		{
			get
			{
				return m_LS;
			}
		}

		//count for COM Interop
		public int Count
		{
			get
			{
				return m_LS.Count;
			}
		}

		//index for COM Interop
		public Object this[int index]
		{
			get
			{
				if (index < 0)
				{
					return null;
				}
				//else
				if (index >= Count)
				{
					return null;
				}
				//else
				return m_LS[index];
			}
		}

		//default constructor
		public EnumeratedLicenseEntries()
		{
		}

		//member variable
		internal List<LicenseEntry> m_LS = new List<LicenseEntry>();

		#endregion
	}

	/// <summary>
	/// COM-visible wrapper over raw Guids; the indexer boxes each Guid into an object for COM
	/// callers.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), ProgId("CYLEDEX.EnumeratedIDs"), Guid("BE6A9FB4-FC19-4b13-8D43-5A3F02ECEFE9")]
	public class EnumeratedIDs : IEnumerable, IEnumerated
	{
		#region IEnumerabled Members

		//implement in terms of ID
		public IEnumerator GetEnumerator()
		{
			return m_ID.GetEnumerator();
		}

		public static implicit operator List<Guid>(EnumeratedIDs Enumerated)
		{
			return Enumerated.List;
		}

		#endregion

		#region Members

		//expose list object
		public List<Guid> List
		{
			get
			{
				return m_ID;
			}
		}

		//count for COM Interop
		public int Count
		{
			get
			{
				return m_ID.Count;
			}
		}

		//index for COM Interop
		public Object this[int index]
		{
			get
			{
				if (index < 0)
				{
					return null;
				}
				//else
				if (index >= Count)
				{
					return null;
				}
				//else
				return m_ID[index];
			}
		}

		//default constructor
		public EnumeratedIDs()
		{
		}

		//member variable
		internal List<Guid> m_ID = new List<Guid>();

		#endregion
	}

	/// <summary>
	/// COM-visible wrapper over strings; stored items may themselves be null, and that null looks
	/// the same as an out-of-range read.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), ProgId("CYLEDEX.EnumeratedStrings"), Guid("264D37B1-F920-4a54-B1D8-82B5160988BC")]
	public class EnumeratedStrings : IEnumerable, IEnumerated
	{
		#region IEnumerabled Members

		//implement in terms of LS
		public IEnumerator GetEnumerator()
		{
			return m_LS.GetEnumerator();
		}

		public static implicit operator List<string>(EnumeratedStrings Enumerated)
		{
			return Enumerated.List;
		}

		#endregion

		#region Members

		//expose list object
		public List<string> List
		{
			get
			{
				return m_LS;
			}
		}

		//count for COM Interop
		public int Count
		{
			get
			{
				return m_LS.Count;
			}
		}

		//index for COM Interop
		public Object this[int index]
		{
			get
			{
				if (index < 0)
				{
					return null;
				}
				//else
				if (index >= Count)
				{
					return null;
				}
				//else
				return m_LS[index];
			}
		}

		//default constructor
		public EnumeratedStrings()
		{
		}

		//member variable
		internal List<string> m_LS = new List<string>();

		#endregion
	}
}
