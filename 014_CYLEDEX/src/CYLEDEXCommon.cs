/*
 * Defines the serializable, mostly COM-visible value objects of the CYLEDEX namespace: groups,
 * users and their ids, user enumeration filters, named storage blobs owned by a user, workstation
 * or group, privileged accounts, and license and error records. Most types are plain holders whose
 * properties read and write one backing field. DataContract/DataMember attributes choose what a
 * DataContractSerializer writes, and Guid/ProgId/ClassInterface attributes expose classes to COM
 * scripts. Id classes chain through Identifiable, so a full object such as User or Group built
 * from an id keeps that id. StorageData holds most of the logic: its Data setter keeps DataSize in
 * step, and its string and Base64 helpers fill Data and a CRC32-based Hash, returning an int
 * status instead of throwing.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace CYLEDEX
{
    /// <summary>
    /// Group derives from GroupID, so a Group is its own id. Building it from a Guid or another
    /// GroupID keeps that id, while the parameterless constructor draws Guid.NewGuid so each new
    /// Group starts with a fresh id.
    /// </summary>
    [DataContract]
    [ComVisible(true)]
	[Guid("057F2640-23A7-49ef-B112-BE9BE4E2636B")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("CYLEDEX.Group")]
	public class Group : GroupID , CYLEDEX.IGroup
	{
        private string m_szName;
		private string m_szDescription;
        private int m_iWorkstationCount;
		private bool m_bHasSettings;
        /// <summary>
        /// Starts at DateTime.MinValue rather than a real time, so an unset upload time stays
        /// recognizable; GetLastUploaded turns it into 0.
        /// </summary>
        private DateTime m_dtLastUploaded = DateTime.MinValue;
        
		// Constructors
		// ============
		
		public Group() : base(Guid.NewGuid()) {}
        public Group(Guid ID) : base(ID) { }
        public Group(GroupID SomeGroupID) : base(SomeGroupID) { }
		
		
		// Properties
		// ==========
		
		//Name
		//----
		[DataMember]
		public string Name
		{
			get { return m_szName; }
			set { m_szName = value; }
		}
		
		//Description
		//-----------
		[DataMember]
		public string Description
		{
			get { return m_szDescription; }
            set { m_szDescription = value; }
		}

        //WorkstationCount
        //----------------
        [DataMember]
        public int WorkstationCount
        {
            get { return m_iWorkstationCount; }
            set { m_iWorkstationCount = value; }
        }

		//LastUploaded
		//------------

        [DataMember]
        public DateTime LastUploaded
		{
            get { return m_dtLastUploaded; }
            set { m_dtLastUploaded = value; }
		}

        /*
         * The following method is needed to provide 
         * access to LastUploaded property from the scripts
         */
        public long GetLastUploaded()
        {
            // ToBinary packs the ticks and the DateTimeKind into one 64-bit value, and
            // DateTime.FromBinary reverses it exactly, so the Kind survives the trip. The MinValue
            // default, with zero ticks and unspecified kind, comes out as 0.
            return m_dtLastUploaded.ToBinary();
        }

        //HasSettings
        //---------------
        [DataMember]
        public bool HasSettings
        {
            get { return m_bHasSettings; }
            set { m_bHasSettings = value; }
        }
	}
	
	
	//=================
	// Class Identifier
	// ----------------
	// Guid          : 5CD8FDC5-E65E-473d-A3F6-0E7B72666122
	// Description   : UserID 
	//=================

	// UserID 
    [ProgId("CYLEDEX.UserID")]
    [ComVisible(true)]
	[DataContract]
	[Guid("5CD8FDC5-E65E-473d-A3F6-0E7B72666122")]
    [ClassInterface(ClassInterfaceType.None)]
    public class UserID : Identifiable, IUserID
	{
		// Constructors
		// ============

		public UserID() { }

		/// <summary>
		/// Unlike User, the parameterless UserID constructor above draws no new Guid; its id is
		/// whatever Identifiable's own parameterless constructor gives.
		/// </summary>
		public UserID(Guid ID) : base(ID) { }
		
		// Copy Constructor
        public UserID(UserID OtherUserID) : base(OtherUserID.ID) { }
	}

	//=================
	// Class Identifier
	// ----------------
	// Guid          : D3B5774B-35D0-4863-B54B-348E56518649
	// Description   : PC2PC User 
	//=================

	// PC2PC User 
    [ProgId("CYLEDEX.User")]
    [ComVisible(true)]
	[Guid("D3B5774B-35D0-4863-B54B-348E56518649")]
    [ClassInterface(ClassInterfaceType.None)]
	[DataContract]
	public class User : UserID , IUser
	{
		private string m_szLoginName;
		private string m_szDisplayName;
        private string m_szDomainName;
		private string m_szWorkstationName;
        /// <summary>
        /// The workstation is held both as an id object here and as the WorkstationName text; the
        /// two are set independently and nothing here keeps them in agreement.
        /// </summary>
        private WorkstationID m_WSID;
		private string m_szSID;
		private string m_szDescription;
        /// <summary>
        /// Same MinValue default as Group.LastUploaded, so a user never updated reports 0 from
        /// GetLastUpdated.
        /// </summary>
        private DateTime m_dtLastUpdated = DateTime.MinValue;
		
		// Constructors
		// ============
		
		public User() : base(Guid.NewGuid()) {}
		/// <summary>
		/// User(UserID) reaches UserID's copy constructor and keeps that id, so a full User can be
		/// filled in for an id that already exists; the parameterless form gets a fresh Guid.
		/// </summary>
		public User(Guid ID) : base(ID) {}
        public User(UserID SomeUserID) : base(SomeUserID) { }
	
	
		// LoginName
		//----------
		[DataMember]
		public string LoginName
		{
			get { return m_szLoginName; }
            set { m_szLoginName = value; }
		}
		
		// DisplayName
		//------------
		[DataMember]
		public string DisplayName
		{
			get { return m_szDisplayName; }
            set { m_szDisplayName = value; }
		}
        
        // DomainName
		//------------
        [DataMember]
        public string DomainName
		{
			get { return m_szDomainName; }
            set { m_szDomainName = value; }
		}
		
		// WorkstationName
		//----------------
        [DataMember]
        public string WorkstationName
		{
			get { return m_szWorkstationName; }
            set { m_szWorkstationName = value; }
		}
		
		// SID
		//----
		[DataMember]
		public string SID
		{
			get { return m_szSID; }
            set { m_szSID = value; }
		}

		// Description
		//------------
		[DataMember]
		public string Description
		{
			get { return m_szDescription; }
            set { m_szDescription = value; }
		}

		// LastUpdated
		//------------
        [DataMember]
        public DateTime LastUpdated
		{
            get { return m_dtLastUpdated; }
            set { m_dtLastUpdated = value; }
		}

        /*
         * The following method is needed to provide 
         * access to LastUpdated property from the scripts
         */
        public long GetLastUpdated()
        {
            // Same ToBinary encoding as Group.GetLastUploaded; a script rebuilds the DateTime with
            // DateTime.FromBinary.
            return m_dtLastUpdated.ToBinary();
        }

        // WSID
        //-----
        [DataMember]
        public WorkstationID WSID
        {
            get { return m_WSID; }
            set { m_WSID = value; }
        }
	}

	//=================
	// Class Identifier
	// ----------------
	// Guid          : 31995D53-8126-47c0-A0B5-55DF628C8858
	// Description   : UserEnumSpec 
	//=================

    [ProgId("CYLEDEX.UserEnumSpec")]
    [ComVisible(true)]
	[Guid("31995D53-8126-47c0-A0B5-55DF628C8858")]
    [ClassInterface(ClassInterfaceType.None)]
	[DataContract]
    public class UserEnumSpec : EnumSpec, IUserEnumSpec
	{
		// On-demand user enumeration
		[DataContract(Name="UserSortColumn")]
		public enum SortColumnEnum
		{
            /// <summary>
            /// EnumMember puts each value into the data contract. The numbers 0 to 2 are written
            /// out, so reordering members does not change them, and the contract is named
            /// UserSortColumn on the wire instead of the nested type's name.
            /// </summary>
            [EnumMember]
			LoginName		= 0,
            [EnumMember]
			DisplayName		= 1,
            [EnumMember]
			WorkstationName	= 2

		}

        /// <summary>
        /// Each filtering constructor sets at most one of these two ids; the range-only and
        /// parameterless constructors leave both null.
        /// </summary>
        private WorkstationID m_WSID = null;
        private GroupID m_GroupID = null;
		/// <summary>
		/// DisplayName is what the parameterless constructor leaves; every other constructor
		/// overwrites it with its SortByColumn argument.
		/// </summary>
		private SortColumnEnum m_SortBy = SortColumnEnum.DisplayName;

		public UserEnumSpec() {}
        /// <summary>
        /// Range and direction go to EnumSpec; this form filters by workstation, e.g. (ws, range,
        /// true, LoginName) stores ws and LoginName and leaves m_GroupID null.
        /// </summary>
        public UserEnumSpec(WorkstationID EnumByWS, EnumRange IndexRange, bool bAscending, SortColumnEnum SortByColumn)
            : base(IndexRange, bAscending)
        {
            m_SortBy = SortByColumn;
            m_WSID = EnumByWS;
        }  
        /// <summary>
        /// Group-filter counterpart of the constructor above; m_WSID stays null.
        /// </summary>
        public UserEnumSpec(GroupID EnumByGroup, EnumRange IndexRange, bool bAscending, SortColumnEnum SortByColumn)
            : base(IndexRange, bAscending)
        {
            m_SortBy = SortByColumn;
            m_GroupID = EnumByGroup;
        }
        /// <summary>
        /// No filter is stored here, only the sort column on top of the EnumSpec range and
        /// direction.
        /// </summary>
        public UserEnumSpec(EnumRange IndexRange, bool bAscending, SortColumnEnum SortByColumn)
            : base(IndexRange, bAscending)
        {
            m_SortBy = SortByColumn;
        }

        //-----------
        // SortBy
        // ----------
		[DataMember]
		public SortColumnEnum SortBy
		{
			get { return m_SortBy; }
			set { m_SortBy = value; }
		}

        //-----------
        // EnumByWS
        // --------
        [DataMember]
        public WorkstationID EnumByWS
        {
            get { return m_WSID; }
            set { m_WSID = value; }
        }

        /// <summary>
        /// Nothing stops EnumByWS and EnumByGroup from both being set through the properties; which
        /// one counts is left to whatever reads the spec.
        /// </summary>
        [DataMember]
        public GroupID EnumByGroup
        {
            get { return m_GroupID; }
            set { m_GroupID = value; }
        }
	}


    /******************** Privileged users management **********************/

    [DataContract]
    public class PrivilegedUser : IPrivilegedUser
    {

        /// <summary>
        /// PrivilegedUser carries no COM attributes, so it is only exchanged through the data
        /// contract. The constructors copy their arguments as passed without checking them.
        /// </summary>
        private String m_szName = null;
        private String m_szPassword = null;
        private String m_szEmail = null;
        /// <summary>
        /// Without the role constructors, Role keeps ConnectionRole's zero value.
        /// </summary>
        private ConnectionRole m_Role;
        /// <summary>
        /// No constructor sets the two dates or the lockout flag; they stay default(DateTime) and
        /// false until assigned or deserialized.
        /// </summary>
        private DateTime m_CreationDate;
        private DateTime m_LastActivityDate;
        private Boolean m_isLockedOut;
        private String m_szComment = null;

        public PrivilegedUser() { }
        public PrivilegedUser(String strName, String strPassword, String strEmail, ConnectionRole role)
        {
            m_szName = strName;
            m_szPassword = strPassword;
            m_szEmail = strEmail;
            m_Role = role;
        }
        /// <summary>
        /// Differs from the four-argument form only by also storing Comment; the shorter form
        /// leaves Comment null.
        /// </summary>
        public PrivilegedUser(String strName, String strPassword, String strEmail, ConnectionRole role, String strComment)
        {
            m_szName = strName;
            m_szPassword = strPassword;
            m_szEmail = strEmail;
            m_Role = role;
            m_szComment = strComment;
        }

        /******* Properties **********/

        //Name
        //----
        [DataMember]
        public String Name
        {
            get { return m_szName; }
            set { m_szName = value; }
        }
        //Password
        //----
        [DataMember]
        public String Password
        {
            get { return m_szPassword; }
            set { m_szPassword = value; }
        }
        //Email
        //----
        [DataMember]
        public String Email
        {
            get { return m_szEmail; }
            set { m_szEmail = value; }
        }
        //Role
        //----
        [DataMember]
        public ConnectionRole Role
        {
            get { return m_Role; }
            set { m_Role = value; }
        }
        //CreationDate
        //----
        [DataMember]
        public DateTime CreationDate
        {
            get { return m_CreationDate; }
            set { m_CreationDate = value; }
        }
        //LastActivityDate
        //----
        [DataMember]
        public DateTime LastActivityDate
        {
            get { return m_LastActivityDate; }
            set { m_LastActivityDate = value; }
        }
        //IsLockedOut
        //----
        [DataMember]
        public Boolean IsLockedOut
        {
            get { return m_isLockedOut; }
            set { m_isLockedOut = value; }
        }
        //Comment
        //----
        [DataMember]
        public String Comment
        {
            get { return m_szComment; }
            set { m_szComment = value; }
        }
    }

    //=================
	// Class Identifier
	// ----------------
    // Guid          ; CB6F9F31-E9DE-4a65-A319-B0E12C083861
    // Description   : StorageDataID
	//=================
    [DataContract]
    [ProgId("CYLEDEX.StorageDataID")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("CB6F9F31-E9DE-4a65-A319-B0E12C083861")]
    public class StorageDataID : Identifiable, IStorageDataID
    {
        /// <summary>
        /// A storage id is a name plus the Identifiable id; the single-argument constructor sets
        /// only the name and keeps Identifiable's default id.
        /// </summary>
        private String m_szName;

        // Constructors
		// ============
        public StorageDataID(){ }
        public StorageDataID(String szName) { m_szName = szName;  }
        public StorageDataID(String szName, Guid ID) : base(ID) { m_szName = szName; }
        /// <summary>
        /// Copies both id and name; a null argument throws NullReferenceException before anything
        /// is stored.
        /// </summary>
        public StorageDataID(StorageDataID OtherStorageDataID) : base(OtherStorageDataID.ID) { m_szName = OtherStorageDataID.Name; }

        //Name
        //----
        [DataMember]
        public String Name
        {
            get { return m_szName; }
            set { m_szName = value; }
        }
    }

    //=================
	// Class Identifier
	// ----------------
    // Guid          ; A8AF6C82-190F-496a-9788-0447B69F3D01
	// Description   : StorageData 
	//=================

    [DataContract]
    [ProgId("CYLEDEX.StorageData")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("A8AF6C82-190F-496a-9788-0447B69F3D01")]
    public abstract class StorageData : StorageDataID, IStorageData
    {
        /// <summary>
        /// StorageData is abstract; the Group, Workstation and User subclasses below set the
        /// inherited id to the owner's id.
        /// </summary>
        private String m_szDescription;
        private Int32 m_iFlag;
        /// <summary>
        /// Hash is written only by SetDataString and SetDataBase64; assigning Data directly leaves
        /// the previous Hash in place.
        /// </summary>
        private String m_szHash;
        private Byte[] m_Data;
        /// <summary>
        /// DataSize is also a public, serialized property, so it can be set apart from Data. Since
        /// DataContractSerializer orders unordered members alphabetically, a deserialized DataSize
        /// is applied after Data and overrides the length the Data setter stored.
        /// </summary>
        private Int32 m_iDataSize;
        private DateTime m_dtLastUpdated = DateTime.MinValue;

        // Constructors
		// ============
        public StorageData(){ }
        public StorageData(String szName) : base(szName) { }
        public StorageData(String szName, Guid ID)  : base(szName, ID) { }
        /// <summary>
        /// Copies both name and id of the given storage id through StorageDataID's two-argument
        /// constructor.
        /// </summary>
        public StorageData(StorageDataID SomeStorageDataID)
            : base(SomeStorageDataID.Name, SomeStorageDataID.ID) { }

        //Description
        //----
        [DataMember]
        public String Description
        {
            get { return m_szDescription; }
            set { m_szDescription = value; }
        }

        // LastUpdated
		//------------
        [DataMember]
        public DateTime LastUpdated
		{
            get { return m_dtLastUpdated; }
            set { m_dtLastUpdated = value; }
		}

        /*
         * The following method is needed to provide 
         * access to LastUpdated property from the scripts
         */
        public long GetLastUpdated()
        {
            return m_dtLastUpdated.ToBinary();
        }

        //Flag
        //----
        [DataMember]
        public Int32 Flag
        {
            get { return m_iFlag; }
            set { m_iFlag = value; }
        }
        //DataSize
        //----
        [DataMember]
        public Int32 DataSize
        {
            get { return m_iDataSize; }
            set { m_iDataSize = value; }
        }

        // Hash
        //-----------------------------------
		[DataMember]
        public String Hash
		{
			get { return m_szHash; }
            set { m_szHash = value; }
        }

        // Data
        //-----------------------------------
        [DataMember]
        public Byte[] Data
        {
            get { return m_Data; }
            set 
            { 
                // A null assignment clears Data but leaves DataSize alone; e.g. after a 10-byte
                // array then null, DataSize still reads 10.
                m_Data = value;
                if (m_Data != null)
                    DataSize = m_Data.Length;
            }            
        }

        /// <summary>
        /// This goes through the Data setter, so DataSize is updated to the new length here.
        /// </summary>
        public Int32 SetDataString(String szData)
        {
            try
            {
                // If Encoders.GetBytes throws, Data, DataSize and Hash all keep their previous
                // values and the outer catch returns the error status.
                Data = Encoders.GetBytes(szData);
                try  // this is not critical to compute the hash 
                {
                    CRC32 crc = new CRC32();
                    // The CRC is taken over the UTF-16 (Encoding.Unicode) bytes of the input
                    // string, not over the bytes Encoders produced; e.g. "ab" feeds the four bytes
                    // 61 00 62 00.
                    crc.ComputeHash(System.Text.Encoding.Unicode.GetBytes(szData));
                    // BitConverter writes CrcValue in the machine's byte order before Base64 turns
                    // it into text. If any hashing step throws, Data is already replaced but Hash
                    // keeps its old value.
                    m_szHash = Convert.ToBase64String(BitConverter.GetBytes(crc.CrcValue));
                }
                catch { }
                // Callers get an int status rather than an exception. The failure value below is a
                // hex constant larger than int.MaxValue, so it needs an unchecked cast to become a
                // negative int.
                return (Int32)HRESULT.S_OK;
            }
            catch { return unchecked((Int32)0x80070057); }
        }

        public String GetDataString()
        {
            try
            {
                // Any exception from Encoders.GetString is swallowed and reported as null.
                return Encoders.GetString(m_Data);
            }
            catch { return null; }
        }

        /// <summary>
        /// Like SetDataString, this goes through the Data setter, so DataSize follows the new data.
        /// </summary>
        public Int32 SetDataBase64(String szData)
        {
            try
            {
                // FromBase64String throws FormatException on malformed text and
                // ArgumentNullException on null; both reach the outer catch before Data is
                // touched. E.g. "AQID" decodes to three bytes, so DataSize becomes 3.
                Data = Convert.FromBase64String(szData);
                try  // this is not critical to compute the hash
                {
                    CRC32 crc = new CRC32();
                    // Here the CRC input is the UTF-16 bytes of the Base64 text itself, not the
                    // decoded bytes.
                    crc.ComputeHash(System.Text.Encoding.Unicode.GetBytes(szData));
                    m_szHash = Convert.ToBase64String(BitConverter.GetBytes(crc.CrcValue));
                }
                catch { }
                return (Int32)HRESULT.S_OK;
            }
            catch { return unchecked((Int32)0x80070057); }
        }

        public String GetDataBase64()
        {
            try
            {
                // Convert.ToBase64String throws on a null array, so a record with no data returns
                // null here.
                return Convert.ToBase64String(m_Data);
            }
            catch { return null; }
        }
    }

    //=================
	// Class Identifier
	// ----------------
    // Guid          ; 2A02F399-5559-42f9-9630-9A8A5D006DB1
	// Description   : GroupStorageDataID 
	//=================
    [DataContract]
    [ProgId("CYLEDEX.GroupStorageDataID")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("2A02F399-5559-42f9-9630-9A8A5D006DB1")]
    public class GroupStorageDataID : StorageDataID , IGroupStorageDataID
    {
        // Constructors
		// ============
        public GroupStorageDataID() { }
        public GroupStorageDataID(String szName, Guid ID) : base(szName, ID) { }
        /// <summary>
        /// The group's id becomes this storage id's own id, so the record is keyed by owner id plus
        /// name; a null GID throws NullReferenceException.
        /// </summary>
        public GroupStorageDataID(String szName, GroupID GID) : base(szName, GID.ID) { }
        public GroupStorageDataID(GroupStorageDataID OtherGroupStorageDataID) : base(OtherGroupStorageDataID) { }
    }

    //=================
	// Class Identifier
	// ----------------
    // Guid          ; 6EB4ED93-C1B4-47bd-B0E3-D56DE860B259
	// Description   : GroupStorageData 
	//=================
    [DataContract]
    [ProgId("CYLEDEX.GroupStorageData")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("6EB4ED93-C1B4-47bd-B0E3-D56DE860B259")]
    public class GroupStorageData : StorageData , IGroupStorageData
    {
        // Constructors
		// ============
        public GroupStorageData() : this(null, Guid.Empty) { }
        
        /// <summary>
        /// This constructor runs StorageData's parameterless constructor and then assigns Name and
        /// ID through their properties, so the record's id is the owner's id. The parameterless
        /// form passes null and Guid.Empty.
        /// </summary>
        public GroupStorageData(String szName, Guid OwnerID)
        { Name = szName; ID = OwnerID; }

        public GroupStorageData(GroupStorageDataID OtherGroupStorageDataID)
            : this(OtherGroupStorageDataID.Name, OtherGroupStorageDataID.ID) { }

        //OwnerGID (internal only - can't pass to scripts)
        //-------------
        [DataMember]
        public GroupID OwnerGID
        {
            // Each read builds a new GroupID from the current ID, so two reads are never the same
            // instance; a null assignment is ignored and ID stays as it was.
            get { return new GroupID(ID); }
            set { if (value != null) ID = value.ID; }
        }
    }

    //=================
	// Class Identifier
	// ----------------
    // Guid          ; B1102363-F1EB-4196-BE5F-6379F002F9B1
	// Description   : WorkstationStorageDataID 
	//=================
    [DataContract]
    [ProgId("CYLEDEX.WorkstationStorageDataID")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("B1102363-F1EB-4196-BE5F-6379F002F9B1")]
    public class WorkstationStorageDataID : StorageDataID, IWorkstationStorageDataID
    {
        
        // Constructors
		// ============
        public WorkstationStorageDataID() { }
        public WorkstationStorageDataID(string szName, Guid ID) : base(szName, ID) { }
        /// <summary>
        /// Same pattern as GroupStorageDataID: the workstation's id becomes this record's id, and a
        /// null WSID throws.
        /// </summary>
        public WorkstationStorageDataID(string szName, WorkstationID WSID) : base(szName, WSID.ID) { }
        public WorkstationStorageDataID(WorkstationStorageDataID OtherWorkstationStorageDataID) : base(OtherWorkstationStorageDataID) { }
    }

    //=================
	// Class Identifier
	// ----------------
    // Guid          ; 369C7D9A-23BF-41c6-B752-740C4F91CCEF
	// Description   : WorkstationStorageData 
	//=================
    [DataContract]
    [ProgId("CYLEDEX.WorkstationStorageData")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("369C7D9A-23BF-41c6-B752-740C4F91CCEF")]
    public class WorkstationStorageData : StorageData, IWorkstationStorageData
    {
        // Constructors
		// ============
        public WorkstationStorageData() : this(null, Guid.Empty) { }

        /// <summary>
        /// As in GroupStorageData, the owner id is stored as the record's own ID after the base
        /// parameterless constructor runs.
        /// </summary>
        public WorkstationStorageData(string szName, Guid OwnerID)
        { Name = szName; ID = OwnerID; }

        public WorkstationStorageData(WorkstationStorageDataID OtherWorkstationStorageDataID)
            : this(OtherWorkstationStorageDataID.Name, OtherWorkstationStorageDataID.ID) { }

        //OwnerWSID (internal only - can't pass to scripts)
        //-------------
        [DataMember]
        public WorkstationID OwnerWSID
        {
            // Builds a new WorkstationID on every read; a null assignment leaves ID unchanged.
            get { return new WorkstationID(ID); }
            set { if (value != null) ID = value.ID; }
        }
    }

    //=================
	// Class Identifier
	// ----------------
    // Guid          ; EFEC894F-04BC-4ce8-8361-C7AE90BE916D 
	// Description   : UserStorageDataID 
	//=================
    [DataContract]
    [ProgId("CYLEDEX.UserStorageDataID")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("EFEC894F-04BC-4ce8-8361-C7AE90BE916D")]
    public class UserStorageDataID : StorageDataID, IUserStorageDataID
    {
        // Constructors
		// ============
        public UserStorageDataID() { }
        public UserStorageDataID(String szName, Guid ID) : base(szName, ID) { }
        /// <summary>
        /// The user's id becomes this record's id; a null UID throws NullReferenceException.
        /// </summary>
        public UserStorageDataID(String szName, UserID UID) : base(szName, UID.ID) { }
        public UserStorageDataID(UserStorageDataID OtherUserStorageDataID) : base(OtherUserStorageDataID) { }
    }

    //=================
	// Class Identifier
	// ----------------
    // Guid          ; 224059F9-F6A4-4084-8587-057652FEB363
	// Description   : UserStorageData 
	//=================
    [DataContract]
    [ProgId("CYLEDEX.UserStorageData")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("224059F9-F6A4-4084-8587-057652FEB363")]
    public class UserStorageData : StorageData, IUserStorageData
    {
        // Constructors
		// ============
        public UserStorageData() : this(null, Guid.Empty) { }

        /// <summary>
        /// As with the other storage kinds, the owner's id doubles as this record's ID and Name
        /// tells records of the same owner apart.
        /// </summary>
        public UserStorageData(String szName, Guid OwnerID)
        { Name = szName; ID = OwnerID; }

        public UserStorageData(UserStorageDataID OtherUserStorageDataID)
            : this(OtherUserStorageDataID.Name, OtherUserStorageDataID.ID) { }

        //OwnerUserID (internal only - can't pass to scripts)
        //-------------
        [DataMember]
        public UserID OwnerUserID
        {
            // Builds a new UserID on every read; a null assignment leaves ID unchanged.
            get { return new UserID(ID); }
            set { if (value != null) ID = value.ID; }
        }
    }

    //=================
    // Class Identifier
    // ----------------
    // Guid          ; 97E83868-73F7-4cee-95CD-4DC2DD7E2156
    // Description   : StorageDataEnumSpec 
    //=================
    [DataContract]
    [ProgId("CYLEDEX.StorageDataEnumSpec")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("97E83868-73F7-4cee-95CD-4DC2DD7E2156")]
    public class StorageDataEnumSpec : IStorageDataEnumSpec
    {
        /// <summary>
        /// Unlike UserEnumSpec, this spec does not derive from EnumSpec and has no range or sort.
        /// Each owner constructor sets exactly one owner field and leaves the other two null.
        /// </summary>
        private Int32 m_iTotalCount = 0;
        private UserID m_OwnerUserID = null;
        private WorkstationID m_OwnerWSID = null;
        private GroupID m_OwnerGID = null;

        public StorageDataEnumSpec() { }
        public StorageDataEnumSpec(UserID OwnerUserID)
        { m_OwnerUserID = OwnerUserID; }
        public StorageDataEnumSpec(WorkstationID OwnerWSID)
        { m_OwnerWSID = OwnerWSID; }
        public StorageDataEnumSpec(GroupID OwnerGID)
        { m_OwnerGID = OwnerGID; }

        /// <summary>
        /// No constructor sets TotalCount, so it reads 0 until assigned or deserialized.
        /// </summary>
        [DataMember]
        public Int32 TotalCount
        {
            get { return m_iTotalCount; }
            set { m_iTotalCount = value; }
        }
        // IUID (internal only - can't pass to scripts)
        //-------------
        [DataMember]
        public UserID OwnerUserID
        {
            get { return m_OwnerUserID; }
            set { m_OwnerUserID = value; }
        }
        // WSID (internal only - can't pass to scripts)
        //-------------
        [DataMember]
        public WorkstationID OwnerWSID
        {
            get { return m_OwnerWSID; }
            set { m_OwnerWSID = value; }
        }
        // GID (internal only - can't pass to scripts)
        //-------------
        [DataMember]
        public GroupID OwnerGID
        {
            get { return m_OwnerGID; }
            set { m_OwnerGID = value; }
        }
    }


    /********************* Server License *********************/

    //=================
	// Class Identifier
	// ----------------
	// Guid          : 46C7755A-53FF-4188-8595-C26B7C01AB50
	// Description   : ServerInfo 
	//=================

  
    [DataContract]
    [ComVisible(true)]
	[Guid("46C7755A-53FF-4188-8595-C26B7C01AB50")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("CYLEDEX.ServerInfo")]
    public class ServerInfo : IServerInfo
    {
        private int m_iLicenseCount;
        private int m_iRegisteredCount;
        private int m_iDaysBeforeExpiration;
        private int m_iLicenseType;
        private int m_iProductID;
        /// <summary>
        /// With only the parameterless constructor, every field starts at its type's zero value;
        /// ProductStatus is ProductActivationStatus's zero member until set.
        /// </summary>
        private ProductActivationStatus m_eProductStatus;

        // Constructors
        // ============
        public ServerInfo() {}
        
        // LicenseCount
        //----------  
        [DataMember]
        public int LicenseCount
        {
            get { return m_iLicenseCount; }
            set { m_iLicenseCount = value; }
        }
        // RegisteredCount
        //----------  
        [DataMember]
        public int RegisteredCount
        {
            get { return m_iRegisteredCount; }
            set { m_iRegisteredCount = value; }
        }
        
        // DaysBeforeExpiration
        //----------  
        [DataMember]
        public int DaysBeforeExpiration
        {
            get { return m_iDaysBeforeExpiration; }
            set { m_iDaysBeforeExpiration = value; }
        }

        // LicenseType
        //----------  
        [DataMember]
        public int LicenseType
        {
            get { return m_iLicenseType; }
            set { m_iLicenseType = value; }
        }

        // ProductId
        //----------  
        [DataMember]
        public int ProductID
        {
            get { return m_iProductID; }
            set { m_iProductID = value; }
        }

        [DataMember]
        public ProductActivationStatus ProductStatus
        {
            get { return m_eProductStatus; }
            set { m_eProductStatus = value; }
        }

    }

    //=================
	// Class Identifier
	// ----------------
    // Guid          : C61FFF5B-14AF-4bbf-9B54-52B1DB0CE49C
    // Description   : MSIInfo
	//=================

    [Guid("C61FFF5B-14AF-4bbf-9B54-52B1DB0CE49C")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("CYLEDEX.MSIInfo")]
    [ComVisible(true)]
    [DataContract]
    public class MSIInfo : IMSIInfo
    {
        /// <summary>
        /// The lowercase property names below are used unchanged as data member names. The
        /// msiStream setter stores the array reference it is given.
        /// </summary>
        string m_serverURL;
        string m_loginName;
        byte[] m_msiStream;

        public MSIInfo() {}

        // serverURL
        //----------  
        [DataMember]
        public string serverURL
        {
            get { return m_serverURL; }
            set { m_serverURL = value; }
        }
        // loginName
        //--------
        [DataMember]
        public string loginName
        {
            get { return m_loginName; }
            set { m_loginName = value; }
        }
        // msiStream
        //----------  
        [DataMember]
        public byte[] msiStream
        {
            get { return m_msiStream; }
            set { m_msiStream = value; }
        }

    }

    //=================
	// Class Identifier
	// ----------------
    // Guid          : AD7BBA93-9EA3-4845-8533-A01ED817B37B
    // Description   : LicenseInfo
	//=================
    [Guid("AD7BBA93-9EA3-4845-8533-A01ED817B37B")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("CYLEDEX.LicenseInfo")]
    [ComVisible(true)]
    [DataContract]
    public class LicenseInfo : ILicenseInfo
    {
        /// <summary>
        /// All license fields are raw ints and strings; nothing here checks or interprets their
        /// values.
        /// </summary>
        int m_iLicenseAction;
        int m_iLicenseStatus;
        int m_iNumberOfUnits;
        int m_iProductID;
        string m_sLicenseID;
        string m_sLicenseStatusText;

        public LicenseInfo() { }

        // LicenseAction
        //--------------
        [DataMember]
        public int LicenseAction
        {
            get { return m_iLicenseAction; }
            set { m_iLicenseAction = value; }
        }
        // LicenseStatus
        //--------------
        [DataMember]
        public int LicenseStatus
        {
            get { return m_iLicenseStatus; }
            set { m_iLicenseStatus = value; }
        }
        // NumberOfUnits
        //--------------
        [DataMember]
        public int NumberOfUnits
        {
            get { return m_iNumberOfUnits; }
            set { m_iNumberOfUnits = value; }
        }
        // ProductID
        //--------------
        [DataMember]
        public int ProductID
        {
            get { return m_iProductID; }
            set { m_iProductID = value; }
        }
        // LicenseID
        //--------------
        [DataMember]
        public string LicenseID
        {
            get { return m_sLicenseID; }
            set { m_sLicenseID = value; }
        }
        // LicenseStatusText
        //--------------
        [DataMember]
        public string LicenseStatusText
        {
            get { return m_sLicenseStatusText; }
            set { m_sLicenseStatusText = value; }
        }

    }

    //=================
	// Class Identifier
	// ----------------
    // Guid          : 40982EB2-A3E2-4663-9BC2-D40A461B46D5
    // Description   : LicenseEntry
	//=================
    [DataContract]
    [Guid("40982EB2-A3E2-4663-9BC2-D40A461B46D5")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("CYLEDEX.LicenseEntry")]
    [ComVisible(true)]
    public class LicenseEntry : ILicenseEntry
    {
        /// <summary>
        /// Another plain holder whose only constructor leaves every field at its zero value, with
        /// Enabled false.
        /// </summary>
        int m_iProductID;
        string m_sLicenseID;
        string m_sPassword;
        bool m_bEnabled;

        public LicenseEntry() { }
        
        // ProductID
        //--------------
        [DataMember]
        public int ProductID
        {
            get { return m_iProductID; }
            set { m_iProductID = value; }
        }
        // LicenseID
        //--------------
        [DataMember]
        public string LicenseID
        {
            get { return m_sLicenseID; }
            set { m_sLicenseID = value; }
        }
        // Password
        //--------------
        [DataMember]
        public string Password
        {
            get { return m_sPassword; }
            set { m_sPassword = value; }
        }
        // Enabled
        //--------------
        [DataMember]
        public bool Enabled
        {
            get { return m_bEnabled; }
            set { m_bEnabled = value; }
        }

    }

    //=============
    // DPInternational abstraction
    //-----------------
    [DataContract(Name = "DPInternational", Namespace = "http://schemas.vendor.example/2010/03/cyledex")]
    public class DPInternational
    {
        /// <summary>
        /// Both the contract name and the member name "Locale" are set explicitly, so the
        /// serialized names stay the same if the C# names change.
        /// </summary>
        private String _locale = null;

        [DataMember(Name = "Locale")]
        public String Locale
        {
            get { return _locale; }
            set { _locale = value; }
        }
    }


    /// <summary>
    /// Error payload with a numeric code and a text reason; the same shape as
    /// PrivilegedUserErrorDetails, but a separate data contract.
    /// </summary>
    [DataContract]
    public class LicenseErrorDetails
    {
        private int _errorCode;
        private string _reason;

        [DataMember]
        public Int32 ErrorCode
        {
            get { return _errorCode; }
            set { _errorCode = value; }
        }

        [DataMember]
        public String Reason
        {
            get { return _reason; }
            set { _reason = value; }
        }

    }


    /// <summary>
    /// Mirrors LicenseErrorDetails field for field and is kept as its own contract type.
    /// </summary>
    [DataContract]
    public class PrivilegedUserErrorDetails
    {
        private int _errorCode;
        private string _reason;

        [DataMember]
        public Int32 ErrorCode
        {
            get { return _errorCode; }
            set { _errorCode = value; }
        }

        [DataMember]
        public String Reason
        {
            get { return _reason; }
            set { _reason = value; }
        }
    }

    /// <summary>
    /// With no access modifier this class is internal to its assembly; as a const,
    /// MAXCLOCKDIFFERENCE is copied into every use at compile time.
    /// </summary>
    static class ClientDefs
    {
        public const int MAXCLOCKDIFFERENCE = 1440;
    }


}
