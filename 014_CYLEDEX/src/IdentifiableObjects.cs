/*
 * Base classes and small value holders for the data contracts. Identifiable carries a Guid that
 * can also be set and read as text. Hashed carries a hash string, and StatusContainer carries an
 * integer status code. EnumRange and EnumSpec describe a window of records plus a sort direction
 * for list requests. EnumSpec holds its EnumRange by reference, and EnumRange's Start, Length and
 * End are three views over two stored fields.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace CYLEDEX
{
	#region Identifiable

	[ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("B6CA30DC-2290-4d7b-B94B-00D75FD47C5D"), ProgId("CYLEDEX.Identifiable"), DataContract]
	public abstract class Identifiable : IIdentifiable
	{
		/// <summary>
		/// Stays Guid.Empty until a constructor, the ID setter or SetStringID assigns one; the
		/// parameterless constructor leaves it so.
		/// </summary>
		private Guid m_ID = Guid.Empty;

		#region Construction and Copy
		public Identifiable()
		{
		}
		public Identifiable(Guid ID)
		{
			m_ID = ID;
		}
		#endregion

		#region Identifier Management

		[DataMember]
		public Guid ID
		{
			get
			{
				return m_ID;
			}
			set
			{
				m_ID = value;
			}
		}

		/// <summary>
		/// Parses the text with the Guid constructor, which accepts several layouts such as with or
		/// without braces and hyphens. On success it returns S_OK. On any exception it clears the
		/// ID to Guid.Empty and returns the fixed failure code, so a failed call never keeps the
		/// previous ID.
		/// </summary>
		public int SetStringID(string szID)
		{
			try
			{
				m_ID = new Guid(szID);
				return (int)HRESULT.S_OK;
			}
			catch
			{
				m_ID = Guid.Empty;
				// unchecked is required because the literal exceeds int.MaxValue; the cast yields
				// a negative int, as failing HRESULT codes are.
				return unchecked((int)0x80070057);
			}
		}

		public string GetStringID()
		{
			try
			{
				// Guid.ToString() with no format gives 32 hex digits in hyphenated groups, so the
				// result is that string wrapped in braces, 38 characters in all.
				return ("{" + m_ID.ToString() + "}");
			}
			catch
			{
				return null;
			}
		}
		#endregion
	}
	#endregion


	#region Hashed Objects

	[ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("976E8B6A-64E6-462c-B697-FCDF65929603"), ProgId("CYLEDEX.Hashed"), DataContract]
	public abstract class Hashed : IHashed
	{
		private string m_szHash;

		#region Construction and Destruction
		public Hashed()
		{
		}
		public Hashed(string szHash)
		{
			m_szHash = szHash;
		}
		#endregion

		#region IHashed Members

		[DataMember]
		public string Hash
		{
			get
			{
				return m_szHash;
			}
			set
			{
				m_szHash = value;
			}
		}

		#endregion
	}
	#endregion


	#region StatusContainer Object

	/// <summary>
	/// Contains fallible operation status information
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("0DA33EC5-3112-4cf4-AAA5-3AD74D865F5E"), ProgId("CYLEDEX.StatusContainer"), DataContract]
	public abstract class StatusContainer : IStatusContainer
	{
		/// <summary>
		/// Starts at -1 unless the int or copy constructor supplies another value.
		/// </summary>
		private int m_iHResult = -1;

		//construction and copy
		public StatusContainer() { }
		public StatusContainer(int iHResult)
		{
			m_iHResult = iHResult;
		}
		/// <summary>
		/// Copies only the status code; a null argument throws NullReferenceException.
		/// </summary>
		public StatusContainer(StatusContainer OtherStatus)
		{
			m_iHResult = OtherStatus.m_iHResult;
		}

		#region IStatusContainer Members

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

		#endregion
	}
	#endregion


	#region EnumRange

	/// <summary>
	/// Represents an enumeration range.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("4308D39B-F749-47a5-8454-550D7621492A"), ProgId("CYLEDEX.EnumRange"), DataContract]
	public class EnumRange : IEnumRange
	{
		// requested stride length of entire enumeration
		private int m_iStart;
		private int m_iLength;

		/// <summary>
		/// Defaults to a window of 1024 records from index 0, so End reads 1023.
		/// </summary>
		public EnumRange()
		{
			Start = 0;
			Length = 1024;
		}
		public EnumRange(int iStart, int iLength)
		{
			// Assigns through the properties, so a negative start or length throws
			// ArgumentOutOfRangeException from the constructor.
			Start = iStart;
			Length = iLength;
		}

		#region IEnumRange Members

		[DataMember]
		public int Start
		{
			get
			{
				return m_iStart;
			}
			set
			{
				// Zero is allowed; a negative value throws and leaves the old start in place.
				if (value >= 0)
				{
					m_iStart = value;
				}
				else
				{
					throw new ArgumentOutOfRangeException();
				}
			}
		}

		[DataMember]
		public int Length
		{
			get
			{
				return m_iLength;
			}
			set
			{
				if (value >= 0)
				{
					m_iLength = value;
				}
				else
				{
					throw new ArgumentOutOfRangeException();
				}
			}
		}

		[DataMember]
		public int End
		{
			get
			{
				// Gives the inclusive last index: Start 10 and Length 5 give 14. A zero length
				// reports 0, the same as a one-record window at index 0.
				if (m_iLength > 0)
					return m_iLength + m_iStart - 1;
				else
					return 0;
			}
			// At or after Start, this only resizes the window: Start 10 and End 20 give Length 11.
			// Before Start, it moves Start down and sets Length to old Start - End + 1: Start 10
			// and End 7 give Start 7 and Length 4, so End then reads 10.
			set
			{
				if (value < m_iStart)
				{
					m_iLength = m_iStart - value + 1;
					m_iStart = value;
				}
				else
				{
					m_iLength = value - m_iStart + 1;
				}
			}
		}

		#endregion
	}
	#endregion


	#region Enum Spec

	/// <summary>
	/// Represents a list range specification including ascending sort and range selection
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("24E99436-AA31-4d1c-B1DB-EF5341072FA2"), ProgId("CYLEDEX.EnumSpec"), DataContract]
	public class EnumSpec : IEnumSpec
	{
		// list range object containing a subset of IDs to return from the list
		private EnumRange m_Range;

		// number of records total
		private int m_iTotalCount;

		// ascending/descending
		private bool m_bSortAscending = true;

		/// <summary>
		/// Records ignores null, so the null passed by the parameterless constructor leaves the
		/// range null rather than creating a default EnumRange.
		/// </summary>
		public EnumSpec(EnumRange IndexRange, bool bSortAscending)
		{
			Records = IndexRange;
			m_bSortAscending = bSortAscending;
		}
		public EnumSpec(EnumRange IndexRange) : this(IndexRange, true)
		{ }
		public EnumSpec() : this(null, true)
		{ }

		[DataMember]
		public EnumRange Records
		{
			get
			{
				return m_Range;
			}
			set
			{
				// Null assignments are dropped, so once a range is set it cannot be cleared
				// through this property.
				if (value != null)
					m_Range = value;
			}
		}
		[DataMember]
		public bool SortAscending
		{
			get
			{
				return m_bSortAscending;
			}
			set
			{
				m_bSortAscending = value;
			}
		}
		/// <summary>
		/// No constructor sets this, so it stays 0 until assigned.
		/// </summary>
		[DataMember]
		public int TotalCount
		{
			get
			{
				return m_iTotalCount;
			}
			set
			{
				m_iTotalCount = value;
			}
		}
	}
	#endregion

}
