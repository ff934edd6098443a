using System;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace CYLEDEX
{
    [ComVisible(true)]
    [Guid("3C2C5116-2E93-4dce-9558-19EC743E73A8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IClient
    {
        [DispId(1)]
        int OpenSession(string szwLogonName, string szwLogonPassword);
        [DispId(2)]
        int OpenSessionEx(string szwLogonName, string szwLogonPassword, string szURL);
        [DispId(3)]
        int CloseSession();
        [DispId(4)]
        int AbortSession();
        [DispId(5)]
        int Ping();
        [DispId(6)]
        int GetServerInfo(out ServerInfo CurrentServerInfo);
        [DispId(10)]
        int EnumerateWorkstations(out EnumeratedWorkstations Enumerated, WorkstationEnumSpec EnumerationSpec);
        [DispId(11)]
        int EnumerateGroups(out EnumeratedGroups Enumerated);
        [DispId(12)]
        int EnumerateUsers(out EnumeratedUsers Enumerated, UserEnumSpec EnumerationSpec);
        [DispId(13)]
        int EnumerateGroupStorageData(out EnumeratedGroupStorage Enumerated, StorageDataEnumSpec EnumerationSpec);
        [DispId(14)]
        int EnumerateWorkstationStorageData(out EnumeratedWorkstationStorage Enumerated, StorageDataEnumSpec EnumerationSpec);
        [DispId(15)]
        int EnumerateUserStorageData(out EnumeratedUserStorage Enumerated, StorageDataEnumSpec EnumerationSpec);
        [DispId(20)]
        int RecoverWorkstation(WorkstationID RecoverWSID, out string RecoveryPassword);
        [DispId(21)]
        int RecoverUser(UserID RecoverUserID, string EncRecoveryPassword, out string RecoveryPassword);
        [DispId(100)]
        int RegisterWorkstation(Workstation NewWS);
        [DispId(101)]
        int UnregisterWorkstations(WorkstationID[] WSIDCol);
        [DispId(102)]
        int UnregisterWorkstation(WorkstationID WSID);
        [DispId(106)]
        int RemoveWorkstation(WorkstationID WSID);
        [DispId(103)]
        int ModifyWorkstation(Workstation ModifiedWS);
        [DispId(104)]
        int AssignWorkstations(WorkstationID[] WSIDCol, GroupID WSGroupID);
        [DispId(105)]
        int AssignWorkstation(WorkstationID WSID, GroupID WSGroupID);
        [DispId(113)]
        int UploadWorkstationData(WorkstationStorageData WSData);
        [DispId(114)]
        int DownloadWorkstationData(WorkstationStorageDataID WSDataID, out WorkstationStorageData WSData);
        [DispId(115)]
        int RemoveAllWorkstationData(WorkstationID WSID);
        [DispId(116)]
        int RemoveWorkstationData(WorkstationStorageDataID WSDataID);
        [DispId(120)]
        int ReportWorkstation(WorkstationReportedStatus WSStatus);
        [DispId(121)]
        int GetWorkstation(WorkstationID WSID, out Workstation RetrievedWS);
        [DispId(200)]
        int AddGroup(Group NewGroup);
        [DispId(201)]
        int RemoveGroups(GroupID[] GroupIDCol);
        [DispId(202)]
        int RemoveGroup(GroupID GroupID);
        [DispId(203)]
        int ModifyGroup(Group ModifiedGroup);
        [DispId(204)]
        int GetGroup(GroupID GID, out Group RetrievedGroup);
        [DispId(210)]
        int UploadGroupData(GroupStorageData GroupData);
        [DispId(211)]
        int DownloadGroupData(GroupStorageDataID GroupDataID, out GroupStorageData GroupData);
        [DispId(212)]
        int RemoveAllGroupData(GroupID GID);
        [DispId(213)]
        int RemoveGroupData(GroupStorageDataID GroupDataID);
        [DispId(300)]
        int AddUser(User NewUser);
        [DispId(301)]
        int ModifyUser(User ModifiedUser);
        [DispId(302)]
        int UploadUserData(UserStorageData UserData);
        [DispId(303)]
        int DownloadUserData(UserStorageDataID UserDataID, out UserStorageData UserData);
        [DispId(304)]
        int GetUser(UserID UID, out User RetrievedUser);
        [DispId(310)]
        int AddPrivilegedUser(PrivilegedUser NewUser, out int MembershipCreateStatus);
        [DispId(311)]
        int RemovePrivilegedUser(string LoginName);
        [DispId(312)]
        int ModifyPrivilegedUser(string LoginName, PrivilegedUser ModifiedUser);
        [DispId(313)]
        int ChangePasswordPrivilegedUser(string LoginName, string OldPassword, string NewPassword);
        [DispId(314)]
        int UnlockPrivilegedUser(string LoginName);
        [DispId(315)]
        int EnumeratePrivilegedUsers(out EnumeratedPrivilegedUsers Enumerated);
        [DispId(400)]
        int CreateAdministrativeInstallation(string URL, GroupID GID, out MSIInfo msiInfo);
        [DispId(401)]
        int CreateDelegatedInstallation(string LoginName, string URL, GroupID GID, out MSIInfo msiInfo);
        [DispId(402)]
        int CreateSilentInstallation(string LoginName, string Password, string URL, GroupID GID, out MSIInfo msiInfo);
        [DispId(500)]
        int ActivateLicenseOffline(int dwProductID, string bsLicenseID, string bsPassword, string bsUserCode1, string bsUserCode2, string bsActivationCode1, string bsActivationCode2);
        [DispId(501)]
        int ActivateLicenseOnline(int dwProductID, string bsLicenseID, string bsPassword);
        [DispId(502)]
        int EnumInstalledLicenses(int dwProductID, out EnumeratedLicenses Enumerated);
        [DispId(503)]
        int GetLicenseUserCodes(int dwProductID, out string bsUserCode1, out string bsUserCode2);
        [DispId(504)]
        int GetLicenseActivationURL(string bsLicenseID, string bsPassword, string bsUserCode1, string bsUserCode2, out string bsURL);
    }

    [ComVisible(true)]
    [Guid("B95EB3C2-7938-41ce-857D-9EEBB1F44AB2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IClient2 : IClient
    {
        [DispId(16)]
        int EnumerateGroupIDs(out EnumeratedIDs Enumerated);
        [DispId(122)]
        int UploadPlainWorkstationData(WorkstationStorageData WSData);
        [DispId(123)]
        int DownloadPlainWorkstationData(WorkstationStorageDataID WSDataID, out WorkstationStorageData WSData);
        [DispId(124)]
        int RemoveAllPlainWorkstationData(WorkstationID WSID);
        [DispId(125)]
        int RemovePlainWorkstationData(WorkstationStorageDataID WSDataID);
        [DispId(214)]
        int CopyGroupData(GroupStorageDataID srcGroupDataID, GroupID dstGID);
        [DispId(316)]
        int GetPrivilegedUser(string LoginName, out PrivilegedUser RetrievedPrivilegedUser);
        [DispId(317)]
        int EnumeratePrivilegedUserNames(out EnumeratedStrings Enumerated);
        [DispId(505)]
        int DownloadGroupLicenses(GroupID GID, out EnumeratedLicenseEntries Enumerated);
        [DispId(506)]
        int UploadGroupLicenses(GroupID GID, EnumeratedLicenseEntries Enumerated);
        [DispId(600)]
        int CreateCertificate(string sCertRequest, out string sCertResponse);
    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("C6CCA885-F7B9-42a1-8978-D46BDB840392")]
    public interface IClient3 : IClient2, IClient
    {
        [DispId(17)]
        int EnumeratePlainWorkstationStorageData(out EnumeratedWorkstationStorage Enumerated, StorageDataEnumSpec EnumerationSpec);
        [DispId(126)]
        int SetWorkstationLockStatus(WorkstationID WSID, WorkstationLockStatus LockStatus);
        [DispId(127)]
        int GetWorkstationLockInfo(WorkstationID WSID, out WorkstationLockInfo LockInfo);
    }

    [ServiceContract(ConfigurationName = "CYLEDEX.IDPWGServer", SessionMode = SessionMode.Required, ProtectionLevel = ProtectionLevel.EncryptAndSign)]
    public interface IDPWGServer
    {
        [OperationContract]
        int EnumerateWorkstations(out Workstation[] Enumerated, ref WorkstationEnumSpec EnumerationSpec);
        [OperationContract]
        int EnumerateGroups(out Group[] Enumerated);
        [OperationContract]
        int EnumerateUsers(out User[] Enumerated, ref UserEnumSpec EnumerationSpec);
        [OperationContract]
        int EnumerateGroupStorageData(out GroupStorageData[] Enumerated, ref StorageDataEnumSpec EnumerationSpec);
        [OperationContract]
        int EnumerateWorkstationStorageData(out WorkstationStorageData[] Enumerated, ref StorageDataEnumSpec EnumerationSpec);
        [OperationContract]
        int EnumeratePlainWorkstationStorageData(out WorkstationStorageData[] Enumerated, ref StorageDataEnumSpec EnumerationSpec);
        [OperationContract]
        int EnumerateUserStorageData(out UserStorageData[] Enumerated, ref StorageDataEnumSpec EnumerationSpec);
        [OperationContract]
        int EnumerateGroupIDs(out GroupID[] Enumerated);
        [OperationContract]
        int RecoverWorkstation(WorkstationID RecoverWSID, out string RecoveryPassword);
        [OperationContract]
        int RecoverUser(UserID RecoverUserID, string EncRecoveryPassword, out string RecoveryPassword);
        [OperationContract]
        int RegisterWorkstation(Workstation NewWS, out string MachinePassword);
        [OperationContract]
        int UnregisterWorkstations(WorkstationID[] WSIDCol);
        [OperationContract]
        int RemoveWorkstation(WorkstationID WSID);
        [OperationContract]
        int GetWorkstation(WorkstationID WSID, out Workstation RetrievedWS);
        [OperationContract]
        int ModifyWorkstation(Workstation ModifiedWS);
        [OperationContract]
        int AssignWorkstations(WorkstationID[] WSIDCol, GroupID WSGroupID);
        [OperationContract]
        int ReportWorkstation(WorkstationReportedStatus WSStatus);
        [OperationContract]
        int UploadWorkstationData(WorkstationStorageData WSData);
        [OperationContract]
        int DownloadWorkstationData(WorkstationStorageDataID WSDataID, out WorkstationStorageData WSData);
        [OperationContract]
        int RemoveAllWorkstationData(WorkstationID WSID);
        [OperationContract]
        int RemoveWorkstationData(WorkstationStorageDataID WSDataID);
        [OperationContract]
        int UploadPlainWorkstationData(WorkstationStorageData WSData);
        [OperationContract]
        int DownloadPlainWorkstationData(WorkstationStorageDataID WSDataID, out WorkstationStorageData WSData);
        [OperationContract]
        int RemoveAllPlainWorkstationData(WorkstationID WSID);
        [OperationContract]
        int RemovePlainWorkstationData(WorkstationStorageDataID WSDataID);
        [OperationContract]
        int SetWorkstationLockStatus(WorkstationID WSID, WorkstationLockStatus LockStatus);
        [OperationContract]
        int GetWorkstationLockInfo(WorkstationID WSID, out WorkstationLockInfo LockInfo);
        [OperationContract]
        int AddGroup(Group NewGroup);
        [OperationContract]
        int RemoveGroups(GroupID[] GroupIDCol);
        [OperationContract]
        int GetGroup(GroupID GID, out Group RetrievedGroup);
        [OperationContract]
        int ModifyGroup(Group ModifiedGroup);
        [OperationContract]
        int UploadGroupData(GroupStorageData GroupData);
        [OperationContract]
        int DownloadGroupData(GroupStorageDataID GroupDataID, out GroupStorageData GroupData);
        [OperationContract]
        int RemoveAllGroupData(GroupID GID);
        [OperationContract]
        int RemoveGroupData(GroupStorageDataID GroupDataID);
        [OperationContract]
        int CopyGroupData(GroupStorageDataID srcGroupDataID, GroupID dstGID);
        [OperationContract]
        int AddUser(User NewUser);
        [OperationContract]
        int GetUser(UserID UID, out User RetrievedUser);
        [OperationContract]
        int ModifyUser(User ModifiedUser);
        [OperationContract]
        int UploadUserData(UserStorageData UserData);
        [OperationContract]
        int DownloadUserData(UserStorageDataID UserDataID, out UserStorageData UserData);
        [FaultContract(typeof(PrivilegedUserErrorDetails))]
        [OperationContract]
        int AddPrivilegedUser(PrivilegedUser NewUser, out int MembershipCreateStatus);
        [OperationContract]
        [FaultContract(typeof(PrivilegedUserErrorDetails))]
        int RemovePrivilegedUser(string LoginName);
        [OperationContract]
        [FaultContract(typeof(PrivilegedUserErrorDetails))]
        int ModifyPrivilegedUser(string LoginName, PrivilegedUser ModifiedUser);
        [OperationContract]
        [FaultContract(typeof(PrivilegedUserErrorDetails))]
        int ChangePasswordPrivilegedUser(string LoginName, string OldPassword, string NewPassword);
        [FaultContract(typeof(PrivilegedUserErrorDetails))]
        [OperationContract]
        int UnlockPrivilegedUser(string LoginName);
        [OperationContract]
        [FaultContract(typeof(PrivilegedUserErrorDetails))]
        int EnumeratePrivilegedUsers(out PrivilegedUser[] Enumerated);
        [FaultContract(typeof(PrivilegedUserErrorDetails))]
        [OperationContract]
        int GetPrivilegedUser(string LoginName, out PrivilegedUser RetrievedPrivilegedUser);
        [FaultContract(typeof(PrivilegedUserErrorDetails))]
        [OperationContract]
        int EnumeratePrivilegedUserNames(out string[] Enumerated);
        [OperationContract]
        int CreateAdministrativeInstallation(string URL, GroupID GID, out MSIInfo msiInfo);
        [OperationContract]
        int CreateDelegatedInstallation(string LoginName, string URL, GroupID GID, out MSIInfo msiInfo);
        [OperationContract]
        int CreateSilentInstallation(string LoginName, string Password, string URL, GroupID GID, out MSIInfo msiInfo);
        [OperationContract]
        [FaultContract(typeof(LicenseErrorDetails))]
        int ActivateLicenseOffline(int dwProductID, string bsLicenseID, string bsPassword, string bsUserCode1, string bsUserCode2, string bsActivationCode1, string bsActivationCode2);
        [OperationContract]
        [FaultContract(typeof(LicenseErrorDetails))]
        int ActivateLicenseOnline(int dwProductID, string bsLicenseID, string bsPassword);
        [OperationContract]
        [FaultContract(typeof(LicenseErrorDetails))]
        int EnumInstalledLicenses(int dwProductID, out LicenseInfo[] Licenses);
        [OperationContract]
        [FaultContract(typeof(LicenseErrorDetails))]
        int GetLicenseUserCodes(int dwProductID, out string bsUserCode1, out string bsUserCode2);
        [OperationContract]
        [FaultContract(typeof(LicenseErrorDetails))]
        int GetLicenseActivationURL(string bsLicenseID, string bsPassword, string bsUserCode1, string bsUserCode2, out string bsURL);
        [FaultContract(typeof(LicenseErrorDetails))]
        [OperationContract]
        int DownloadGroupLicenses(GroupID GID, out LicenseEntry[] LicenseEntries);
        [OperationContract]
        [FaultContract(typeof(LicenseErrorDetails))]
        int UploadGroupLicenses(GroupID GID, LicenseEntry[] LicenseEntries);
        [OperationContract]
        int CreateCertificate(string sCertRequest, out string sCertResponse);
        [OperationContract]
        int LookupWorkstation(string PartialName, out Workstation[] Enumerated, ref WorkstationEnumSpec EnumerationSpec);
        [OperationContract]
        int LookupUser(string PartialName, out User[] Enumerated, ref UserEnumSpec EnumerationSpec);
        [OperationContract]
        int Ping();
        [OperationContract]
        int GetServerInfo(out ServerInfo CurrentServerInfo);
    }

    [Guid("5FF770C2-5BB3-47c6-BCFF-B8923DF94302")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainer
    {
        byte[] Data { get; set; }
        int SetDataString(string szData);
        string GetDataString();
        int SetDataBase64(string szData);
        string GetDataBase64();
    }

    [Guid("88E0D4CE-A1D1-4252-8F11-0E95E9C42D17")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface IEnumRange
    {
        int Start { get; set; }
        int Length { get; set; }
        int End { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    [Guid("6C9B90E6-F285-42cf-8B0D-58BF55FF4FD9")]
    public interface IEnumSpec
    {
        EnumRange Records { get; set; }
        bool SortAscending { get; set; }
        int TotalCount { get; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    [Guid("D5F0B0BD-4EE5-4784-B44A-BA5EE5C26A13")]
    public interface IEnumerated
    {
        int Count { get; }
        object this[int index] { get; }
    }

    [ComVisible(true)]
    [Guid("70056739-2C81-4cd8-90FF-011A5F99E4FC")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IGroup : IGroupID, IIdentifiable
    {
        new Guid ID { get; set; }
        new string GetStringID();
        new int SetStringID(string szID);
        string Name { get; set; }
        string Description { get; set; }
        int WorkstationCount { get; set; }
        bool HasSettings { get; }
        long GetLastUploaded();
    }

    [Guid("88D7ED14-A997-4b7c-B86A-544822D06440")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface IGroupID : IIdentifiable
    {
        new Guid ID { get; set; }
        new string GetStringID();
        new int SetStringID(string szID);
    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("3D32CE3F-5215-403f-8759-4C7EC49A4E21")]
    public interface IGroupStorageData : IStorageData, IStorageDataID, IIdentifiable, IHashed, IDataContainer
    {
        new Guid ID { get; set; }
        new string Name { get; set; }
        new string Hash { get; set; }
        new byte[] Data { get; set; }
        new int SetDataString(string szData);
        new string GetDataString();
        new int SetDataBase64(string szData);
        new string GetDataBase64();
        new string Description { get; set; }
        new long GetLastUpdated();
        new int Flag { get; set; }
        new int DataSize { get; set; }
        GroupID OwnerGID { get; set; }
    }

    [ComVisible(true)]
    [Guid("CDA4DCC5-D5AD-4b0b-A6BB-6580D7B798EC")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IGroupStorageDataID : IStorageDataID, IIdentifiable
    {
        new Guid ID { get; set; }
        new string GetStringID();
        new int SetStringID(string szID);
        new string Name { get; set; }
    }

    [Guid("0196D1C7-B3C2-4f49-BD61-6486E9F2B6D4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface IHashed
    {
        string Hash { get; set; }
    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("2628E352-C70E-4e42-9E06-5D3185048B23")]
    public interface IIdentifiable
    {
        Guid ID { get; set; }
        string GetStringID();
        int SetStringID(string szID);
    }

    [Guid("67128954-FDB5-48c6-AD91-7DC7E418703F")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ILicenseEntry
    {
        int ProductID { get; set; }
        string LicenseID { get; set; }
        string Password { get; set; }
        bool Enabled { get; set; }
    }

    [ComVisible(true)]
    [Guid("C7729919-201A-4fcd-B0B4-02EA75FCC669")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ILicenseInfo
    {
        int LicenseAction { get; }
        int LicenseStatus { get; }
        int NumberOfUnits { get; }
        int ProductID { get; }
        string LicenseID { get; }
        string LicenseStatusText { get; }
    }

    [Guid("647ACFC1-E9C9-4bf0-BE0B-26C370E2B4B7")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IMSIInfo
    {
        string serverURL { get; }
        string loginName { get; }
        byte[] msiStream { get; }
    }

    public interface IPrivilegedUser
    {
        string Name { get; set; }
        string Password { get; set; }
        string Email { get; set; }
        ConnectionRole Role { get; set; }
        DateTime CreationDate { get; set; }
        DateTime LastActivityDate { get; set; }
        bool IsLockedOut { get; set; }
        string Comment { get; set; }
    }

    [ComVisible(true)]
    [Guid("58E2C83E-D0C8-4299-AF63-C593F6A174F2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IServerInfo
    {
        int DaysBeforeExpiration { get; }
        int LicenseCount { get; }
        int LicenseType { get; }
        int RegisteredCount { get; }
        int ProductID { get; }
        ProductActivationStatus ProductStatus { get; }
    }

    [ComVisible(true)]
    [Guid("0837CBE7-156C-400b-925E-63D9381DCB99")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IStatusContainer
    {
        int HResult { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("E126D82A-27D5-4017-94DF-3491DCD2390D")]
    [ComVisible(true)]
    public interface IStorageData : IStorageDataID, IIdentifiable, IHashed, IDataContainer
    {
        new Guid ID { get; set; }
        new string GetStringID();
        new int SetStringID(string szID);
        new string Name { get; set; }
        new string Hash { get; set; }
        new byte[] Data { get; set; }
        new int SetDataString(string szData);
        new string GetDataString();
        new int SetDataBase64(string szData);
        new string GetDataBase64();
        string Description { get; set; }
        long GetLastUpdated();
        int Flag { get; set; }
        int DataSize { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("FFF2EEDC-09D0-4515-BCC0-D181BD940DBB")]
    [ComVisible(true)]
    public interface IStorageDataEnumSpec
    {
        int TotalCount { get; }
        UserID OwnerUserID { get; set; }
        WorkstationID OwnerWSID { get; set; }
        GroupID OwnerGID { get; set; }
    }

    [ComVisible(true)]
    [Guid("8609547C-33AC-4056-83C6-B18627434153")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IStorageDataID : IIdentifiable
    {
        new Guid ID { get; set; }
        new string GetStringID();
        new int SetStringID(string szID);
        string Name { get; set; }
    }

    [Guid("0E9F0A27-3A71-44ab-A092-5BD7630DC338")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface IUser : IUserID, IIdentifiable
    {
        new Guid ID { get; set; }
        new string GetStringID();
        new int SetStringID(string szID);
        string LoginName { get; set; }
        string DisplayName { get; set; }
        string DomainName { get; set; }
        string WorkstationName { get; set; }
        string SID { get; set; }
        string Description { get; set; }
        long GetLastUpdated();
        WorkstationID WSID { get; set; }
    }
}
