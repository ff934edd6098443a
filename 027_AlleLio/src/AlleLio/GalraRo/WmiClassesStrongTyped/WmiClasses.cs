using System;
using System.Management;
using System.Runtime.InteropServices;
using AlleLio.PTLog;

namespace AlleLio.GalraRo.WmiClassesStrongTyped
{
    #region Win32_ComputerSystem WMI Class

    /// -----------------------------------------------------------------------------
    /// 
    /// <summary>
    /// Class/Structure representing WMI Win32_ComputerSystem
    /// </summary>
    /// -----------------------------------------------------------------------------
    [ComVisible(false)]
    public class CWin32_ComputerSystem
    {
        #region Public class constructor

        /// -----------------------------------------------------------------------------
        /// 
        /// <summary>
        /// Class constructor
        /// </summary>
        /// 
        /// <param name="obj">
        /// ManagementObject representing instance of WMI Win32_ComputerSystem
        /// </param>
        /// 
        /// -----------------------------------------------------------------------------
        public CWin32_ComputerSystem(ManagementObject obj)
        {
            // Every property is read in its own try block, so a missing property or a null value
            // affects only that one field and the remaining fields still load. A missing name
            // makes the Properties indexer throw, and calling ToString or unboxing a null Value
            // throws too. Each catch stores a sentinel in place of the data.
            try
            {
                // The boxed value is unboxed straight to the enum. This works only when the boxed
                // type matches the enum's underlying ushort; a value of any other type throws and
                // falls through to NotAvailable.
                AdminPasswordStatus = (AdminPasswordStatusValue)obj.Properties["AdminPasswordStatus"].Value;
            }
            catch (System.Exception)
            {
                // NotAvailable is ushort.MaxValue, which lies outside the defined codes 1 to 4.
                // Callers can therefore tell "could not read" apart from Unknown (4).
                AdminPasswordStatus = AdminPasswordStatusValue.NotAvailable;
            }

            try
            {
                // Unboxing a null Value to bool throws, so an absent flag ends up false. False is
                // therefore ambiguous: it can mean "not set" or "not read".
                AutomaticManagedPagefile = (bool)obj.Properties["AutomaticManagedPagefile"].Value;
            }
            catch (System.Exception)
            {
                AutomaticManagedPagefile = false;
            }

            try
            {
                AutomaticResetBootOption = (bool)obj.Properties["AutomaticResetBootOption"].Value;
            }
            catch (System.Exception)
            {
                AutomaticResetBootOption = false;
            }

            try
            {
                AutomaticResetCapability = (bool)obj.Properties["AutomaticResetCapability"].Value;
            }
            catch (System.Exception)
            {
                AutomaticResetCapability = false;
            }

            try
            {
                BootOptionOnLimit = (BootOptionOnLimitValue)obj.Properties["BootOptionOnLimit"].Value;
            }
            catch (System.Exception)
            {
                BootOptionOnLimit = BootOptionOnLimitValue.NotAvailable;
            }

            try
            {
                BootOptionOnWatchDog = (BootOptionOnWatchDogValue)obj.Properties["BootOptionOnWatchDog"].Value;
            }
            catch (System.Exception)
            {
                BootOptionOnWatchDog = BootOptionOnWatchDogValue.NotAvailable;
            }

            try
            {
                BootROMSupported = (bool)obj.Properties["BootROMSupported"].Value;
            }
            catch (System.Exception)
            {
                BootROMSupported = false;
            }

            try
            {
                // ToString on a null Value throws, so a null property becomes an empty string
                // rather than a null reference. String fields of this class are never null.
                BootupState = obj.Properties["BootupState"].Value.ToString();
            }
            catch (System.Exception)
            {
                BootupState = "";
            }

            try
            {
                Caption = obj.Properties["Caption"].Value.ToString();
            }
            catch (System.Exception)
            {
                Caption = "";
            }

            try
            {
                ChassisBootupState = (ChassisBootupStateValue)obj.Properties["ChassisBootupState"].Value;
            }
            catch (System.Exception)
            {
                ChassisBootupState = ChassisBootupStateValue.NotAvailable;
            }

            try
            {
                CreationClassName = obj.Properties["CreationClassName"].Value.ToString();
            }
            catch (System.Exception)
            {
                CreationClassName = "";
            }

            try
            {
                // The unbox requires the boxed value to be exactly a short. Int16.MaxValue marks a
                // failed read, so treat 32767 as "no value" and not as a real offset.
                CurrentTimeZone = (short)obj.Properties["CurrentTimeZone"].Value;
            }
            catch (System.Exception)
            {
                CurrentTimeZone = Int16.MaxValue;
            }

            try
            {
                DaylightInEffect = (bool)obj.Properties["DaylightInEffect"].Value;
            }
            catch (System.Exception)
            {
                DaylightInEffect = false;
            }

            try
            {
                Description = obj.Properties["Description"].Value.ToString();
            }
            catch (System.Exception)
            {
                Description = "";
            }

            try
            {
                DNSHostName = obj.Properties["DNSHostName"].Value.ToString();
            }
            catch (System.Exception)
            {
                DNSHostName = "";
            }

            try
            {
                Domain = obj.Properties["Domain"].Value.ToString();
            }
            catch (System.Exception)
            {
                Domain = "";
            }

            try
            {
                // This field drives IsNtDomainMember. If the read fails, NotAvailable is stored
                // and that method logs a warning instead of guessing a role.
                DomainRole = (DomainRoleValue)obj.Properties["DomainRole"].Value;
            }
            catch (System.Exception)
            {
                DomainRole = DomainRoleValue.NotAvailable;
            }

            try
            {
                EnableDaylightSavingsTime = (bool)obj.Properties["EnableDaylightSavingsTime"].Value;
            }
            catch (System.Exception)
            {
                EnableDaylightSavingsTime = false;
            }

            try
            {
                FrontPanelResetStatus = (FrontPanelResetStatusValue)obj.Properties["FrontPanelResetStatus"].Value;
            }
            catch (System.Exception)
            {
                FrontPanelResetStatus = FrontPanelResetStatusValue.NotAvailable;
            }

            try
            {
                InfraredSupported = (bool)obj.Properties["InfraredSupported"].Value;
            }
            catch (System.Exception)
            {
                InfraredSupported = false;
            }

            try
            {
                InitialLoadInfo = obj.Properties["InitialLoadInfo"].Value.ToString();
            }
            catch (System.Exception)
            {
                InitialLoadInfo = "";
            }

            try
            {
                // The value is unboxed directly as DateTime. DateTime.MaxValue is the marker for a
                // value that could not be read this way.
                InstallDate = (DateTime)obj.Properties["InstallDate"].Value;
            }
            catch (System.Exception)
            {
                InstallDate = DateTime.MaxValue;
            }

            try
            {
                KeyboardPasswordStatus = (KeyboardPasswordStatusValue)obj.Properties["KeyboardPasswordStatus"].Value;
            }
            catch (System.Exception)
            {
                KeyboardPasswordStatus = KeyboardPasswordStatusValue.NotAvailable;
            }

            try
            {
                LastLoadInfo = obj.Properties["LastLoadInfo"].Value.ToString();
            }
            catch (System.Exception)
            {
                LastLoadInfo = "";
            }

            try
            {
                Manufacturer = obj.Properties["Manufacturer"].Value.ToString();
            }
            catch (System.Exception)
            {
                Manufacturer = "";
            }

            try
            {
                Model = obj.Properties["Model"].Value.ToString();
            }
            catch (System.Exception)
            {
                Model = "";
            }

            try
            {
                Name = obj.Properties["Name"].Value.ToString();
            }
            catch (System.Exception)
            {
                Name = "";
            }

            try
            {
                NameFormat = obj.Properties["NameFormat"].Value.ToString();
            }
            catch (System.Exception)
            {
                NameFormat = "";
            }

            try
            {
                NetworkServerModeEnabled = (bool)obj.Properties["NetworkServerModeEnabled"].Value;
            }
            catch (System.Exception)
            {
                NetworkServerModeEnabled = false;
            }

            try
            {
                // uint.MaxValue marks a failed read. Code that sums or compares processor counts
                // must check for it first, or it will work with 4294967295.
                NumberOfLogicalProcessors = (uint)obj.Properties["NumberOfLogicalProcessors"].Value;
            }
            catch (System.Exception)
            {
                NumberOfLogicalProcessors = uint.MaxValue;
            }

            try
            {
                NumberOfProcessors = (uint)obj.Properties["NumberOfProcessors"].Value;
            }
            catch (System.Exception)
            {
                NumberOfProcessors = uint.MaxValue;
            }

            try
            {
                // Casting a null object to an array type does not throw. A null property value and
                // a failed read both leave this field null, so array fields must be null-checked.
                OEMLogoBitmap = (byte[])obj.Properties["OEMLogoBitmap"].Value;
            }
            catch (System.Exception)
            {
                OEMLogoBitmap = null;
            }

            try
            {
                OEMStringArray = (string[])obj.Properties["OEMStringArray"].Value;
            }
            catch (System.Exception)
            {
                OEMStringArray = null;
            }

            try
            {
                // Like the other flags, a failed read gives false. IsNtDomainMember does not
                // consult this field; it decides from DomainRole.
                PartOfDomain = (bool)obj.Properties["PartOfDomain"].Value;
            }
            catch (System.Exception)
            {
                PartOfDomain = false;
            }

            try
            {
                PauseAfterReset = (Int64)obj.Properties["PauseAfterReset"].Value;
            }
            catch (System.Exception)
            {
                PauseAfterReset = Int64.MaxValue;
            }

            try
            {
                PCSystemType = (PCSystemTypeValue)obj.Properties["PCSystemType"].Value;
            }
            catch (System.Exception)
            {
                PCSystemType = PCSystemTypeValue.NotAvailable;
            }

            try
            {
                // The array cast succeeds only if the boxed array's runtime element type is the
                // enum or its underlying ushort; otherwise the field is null.
                PowerManagementCapabilities = (PowerManagementCapabilitiesValue[])obj.Properties["PowerManagementCapabilities"].Value;
            }
            catch (System.Exception)
            {
                PowerManagementCapabilities = null;
            }

            try
            {
                PowerManagementSupported = (bool)obj.Properties["PowerManagementSupported"].Value;
            }
            catch (System.Exception)
            {
                PowerManagementSupported = false;
            }

            try
            {
                PowerOnPasswordStatus = (PowerOnPasswordStatusValue)obj.Properties["PowerOnPasswordStatus"].Value;
            }
            catch (System.Exception)
            {
                PowerOnPasswordStatus = PowerOnPasswordStatusValue.NotAvailable;
            }

            try
            {
                PowerState = (PowerStateValue)obj.Properties["PowerState"].Value;
            }
            catch (System.Exception)
            {
                PowerState = PowerStateValue.NotAvailable;
            }

            try
            {
                PowerSupplyState = (PowerSupplyStateValue)obj.Properties["PowerSupplyState"].Value;
            }
            catch (System.Exception)
            {
                PowerSupplyState = PowerSupplyStateValue.NotAvailable;
            }

            try
            {
                PrimaryOwnerContact = obj.Properties["PrimaryOwnerContact"].Value.ToString();
            }
            catch (System.Exception)
            {
                PrimaryOwnerContact = "";
            }

            try
            {
                PrimaryOwnerName = obj.Properties["PrimaryOwnerName"].Value.ToString();
            }
            catch (System.Exception)
            {
                PrimaryOwnerName = "";
            }

            try
            {
                ResetCapability = (ResetCapabilityValue)obj.Properties["ResetCapability"].Value;
            }
            catch (System.Exception)
            {
                ResetCapability = ResetCapabilityValue.NotAvailable;
            }

            try
            {
                ResetCount = (short)obj.Properties["ResetCount"].Value;
            }
            catch (System.Exception)
            {
                ResetCount = Int16.MaxValue;
            }

            try
            {
                ResetLimit = (short)obj.Properties["ResetLimit"].Value;
            }
            catch (System.Exception)
            {
                ResetLimit = Int16.MaxValue;
            }

            try
            {
                Roles = (string[])obj.Properties["Roles"].Value;
            }
            catch (System.Exception)
            {
                Roles = null;
            }

            try
            {
                Status = obj.Properties["Status"].Value.ToString();
            }
            catch (System.Exception)
            {
                Status = "";
            }

            try
            {
                SupportContactDescription = (string[])obj.Properties["SupportContactDescription"].Value;
            }
            catch (System.Exception)
            {
                SupportContactDescription = null;
            }

            try
            {
                SystemStartupDelay = (UInt16)obj.Properties["SystemStartupDelay"].Value;
            }
            catch (System.Exception)
            {
                SystemStartupDelay = UInt16.MaxValue;
            }

            try
            {
                SystemStartupOptions = (string[])obj.Properties["SystemStartupOptions"].Value;
            }
            catch (System.Exception)
            {
                SystemStartupOptions = null;
            }

            try
            {
                SystemStartupSetting = (byte)obj.Properties["SystemStartupSetting"].Value;
            }
            catch (System.Exception)
            {
                SystemStartupSetting = byte.MaxValue;
            }

            try
            {
                SystemType = obj.Properties["SystemType"].Value.ToString();
            }
            catch (System.Exception)
            {
                SystemType = "";
            }

            try
            {
                ThermalState = (ThermalStateValue)obj.Properties["ThermalState"].Value;
            }
            catch (System.Exception)
            {
                ThermalState = ThermalStateValue.NotAvailable;
            }

            try
            {
                // UInt64.MaxValue marks an unknown size. A byte total derived from this field must
                // check for it first, or it will report about 18.4 exabytes.
                TotalPhysicalMemory = (UInt64)obj.Properties["TotalPhysicalMemory"].Value;
            }
            catch (System.Exception)
            {
                TotalPhysicalMemory = UInt64.MaxValue;
            }

            try
            {
                UserName = obj.Properties["UserName"].Value.ToString();
            }
            catch (System.Exception)
            {
                UserName = "";
            }

            try
            {
                WakeUpType = (WakeUpTypeValue)obj.Properties["WakeUpType"].Value;
            }
            catch (System.Exception)
            {
                WakeUpType = WakeUpTypeValue.NotAvailable;
            }
            
            try
            {
                Workgroup = obj.Properties["Workgroup"].Value.ToString();
            }
            catch (System.Exception)
            {
                Workgroup = "";
            }
        }

        #endregion

        #region Public static properties

        /// <summary>
        /// Static property to return an instance of the WMI Win32_ComputerSystem 
        /// object associated with the current machine in general and the running 
        /// operating system in particular.
        /// </summary>
        public static CWin32_ComputerSystem Current
        {
            // A new query runs on every access and nothing is cached, so each read of Current goes
            // back to the management service.
            get
            {
                CWin32_ComputerSystem retObj = null;

                // This is the name the WMI instance must carry for it to count as the running
                // machine.
                String machineName = System.Environment.MachineName;

                CWmiNamespace nameSpace = CWmiNamespace.CimV2;
                String cimClass = EWmiClassValue.Win32_ComputerSystem.ToString();

                // The scope is built from a namespace path only, with no server part, so the query
                // targets the local management service.
                ManagementPath path = new ManagementPath(nameSpace.Namespace);
                ManagementScope scope = new ManagementScope(path);
                SelectQuery selQuery = new SelectQuery(cimClass);
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, selQuery);

                retObj = null;

                // Every instance returned is wrapped first, and only then compared. The first
                // instance whose Name equals the machine name wins.
                foreach (ManagementObject obj in searcher.Get())
                {
                    retObj = new CWin32_ComputerSystem(obj);

                    // The comparison is ordinal and case-sensitive. An instance whose Name differs
                    // only in letter case is rejected.
                    if (retObj.Name == machineName)
                    {
                        break;
                    }
                    else
                    {
                        // A non-matching instance is discarded, so retObj is never left holding
                        // the wrong machine when the loop ends.
                        retObj = null;
                    }
                }
                // Null means no instance matched, including when the query returned nothing.
                // Callers must handle null; IsNtDomainMember does.
                return retObj;
            }
        }

        #endregion

        #region Public static methods

        /// <summary>
        /// Return true if running current machine is NT domain member
        /// </summary>
        /// <param name="log">Log file</param>
        public static bool IsNtDomainMember(CPTLog log)
        {
            // False is the default answer, and every path that cannot confirm membership leaves it
            // false.
            bool result = false;
            // Current can return null, and any exception from the query itself is not caught here.
            CWin32_ComputerSystem sys = Current;

            if(sys != null)
            {
                // The decision uses only DomainRole. Codes 1, 3, 4 and 5 count as members; 0 and 2
                // do not.
                switch (sys.DomainRole)
                {
                    case DomainRoleValue.MemberWorkstation:
                    case DomainRoleValue.MemberServer:
                    case DomainRoleValue.BackupDomainController:
                    case DomainRoleValue.PrimaryDomainController:
                        result = true;
                        break;
                    case DomainRoleValue.StandaloneWorkstation:
                    case DomainRoleValue.StandaloneServer:
                        result = false;
                        break;
                    // NotAvailable means the constructor could not read DomainRole. This is logged
                    // as a warning so the fallback to false is visible in the log.
                    case DomainRoleValue.NotAvailable:
                        result = false;
                        if (null != log)
                        {                            
                            log.LogWarningMessage(typeof(CWin32_ComputerSystem).ToString(), "IsNtDomainMember", "Domain membership information not available from WMI. Assuming NOT a domain member.");
                        }
                        break;
                    // This catches any numeric role outside the named values, which the enum unbox
                    // can produce. It is treated the same as NotAvailable.
                    default:
                        result = false;
                        if (null != log)
                        {
                            log.LogWarningMessage(typeof(CWin32_ComputerSystem).ToString(), "IsNtDomainMember", "Domain membership information not available from WMI. Assuming NOT a domain member.");
                        }
                        break;
                }
            }
            else
            {
                // Every log call is guarded, so a null log is allowed and only silences output.
                if (null != log)
                {
                    log.LogErrorMessage(typeof(CWin32_ComputerSystem).ToString(), "IsNtDomainMember", "Could not retrieve Win32_ComputerSystem information for the running system");
                }
                result = false;
            }

            // The final decision is always logged when a log is given, including after a warning
            // or an error.
            if (null != log)
            {
                log.LogInformationMessage(typeof(CWin32_ComputerSystem).ToString(), "IsNtDomainMember", "bNtDomainMember == " + result.ToString());
            }

            return result;
        }

        #endregion

        #region AdminPasswordStatus enumeration

        /// <summary>
        /// AdminPasswordStatus enumeration
        /// </summary>
        [ComVisible(false)]
        public enum AdminPasswordStatusValue : ushort
        {
            /// <summary>
            /// Disabled
            /// </summary>
            Disabled = 1,
            /// <summary>
            /// Enabled
            /// </summary>
            Enabled = 2,
            /// <summary>
            /// NotImplemented
            /// </summary>
            NotImplemented = 3,
            /// <summary>
            /// Unknown
            /// </summary>
            Unknown = 4,
            /// <summary>
            /// Not Available
            /// </summary>
            NotAvailable = ushort.MaxValue

        } // end AdminPasswordStatus enumeration

        #endregion

        #region BootOptionOnLimit enumeration

        /// <summary>
        /// BootOptionOnLimit enumeration
        /// </summary>
        [ComVisible(false)]
        public enum BootOptionOnLimitValue : ushort
        {
            /// <summary>
            /// Reserved
            /// </summary>
            Reserved = 1,
            /// <summary>
            /// OperatingSystem
            /// </summary>
            OperatingSystem = 2,
            /// <summary>
            /// SystemUtilities
            /// </summary>
            SystemUtilities = 3,
            /// <summary>
            /// DoNotReboot
            /// </summary>
            DoNotReboot = 4,
            /// <summary>
            /// Not available
            /// </summary>
            NotAvailable = ushort.MaxValue
        } // end BootOptionOnLimit enumeration

        #endregion

        #region BootOptionOnWatchDog enumeration

        /// <summary>
        /// BootOptionOnWatchDog enumeration
        /// </summary>
        [ComVisible(false)]
        public enum BootOptionOnWatchDogValue : ushort
        {
            /// <summary>
            /// Reserved
            /// </summary>
            Reserved = 1,
            /// <summary>
            /// OperatingSystem
            /// </summary>
            OperatingSystem = 2,
            /// <summary>
            /// SystemUtilities
            /// </summary>
            SystemUtilities = 3,
            /// <summary>
            /// DoNotReboot
            /// </summary>
            DoNotReboot = 4,
            /// <summary>
            /// Not available
            /// </summary>
            NotAvailable = ushort.MaxValue

        } // end BootOptionOnWatchDog enumeration

        #endregion

        #region ChassisBootupState enumeration

        /// <summary>
        /// ChassisBootupState enumeration
        /// </summary>
        [ComVisible(false)]
        public enum ChassisBootupStateValue : ushort
        {
            /// <summary>
            /// Other
            /// </summary>
            Other = 1,
            /// <summary>
            /// Unknown
            /// </summary>
            Unknown = 2,
            /// <summary>
            /// Safes
            /// </summary>
            Safes = 3,
            /// <summary>
            /// Warning
            /// </summary>
            Warning = 4,
            /// <summary>
            /// Critical
            /// </summary>
            Critical = 5,
            /// <summary>
            /// NonRecoverable
            /// </summary>
            Nonrecoverable = 6,
            /// <summary>
            /// Not available
            /// </summary>
            NotAvailable = ushort.MaxValue

        } // end ChassisBootupState enumeration

        #endregion

        #region DomainRole enumeration

        /// <summary>
        /// DomainRole enumeration
        /// </summary>
        [ComVisible(false)]
        public enum DomainRoleValue : ushort
        {
            /// <summary>
            /// Standalone workstation
            /// </summary>
            StandaloneWorkstation = 0,
            /// <summary>
            /// Member workstation
            /// </summary>
            MemberWorkstation = 1,
            /// <summary>
            /// Standalone server
            /// </summary>
            StandaloneServer = 2,
            /// <summary>
            /// Member server
            /// </summary>
            MemberServer = 3,
            /// <summary>
            /// Backup domain controller
            /// </summary>
            BackupDomainController = 4,
            /// <summary>
            /// Primart domain controller
            /// </summary>
            PrimaryDomainController = 5,
            /// <summary>
            /// Not available
            /// </summary>
            NotAvailable = ushort.MaxValue,
        } // end DomainRole enumeration

        #endregion

        #region FrontPanelResetStatus enumeration

        /// <summary>
        /// FrontPanelResetStatus enumeration
        /// </summary>
        [ComVisible(false)]
        public enum FrontPanelResetStatusValue : ushort
        {
            /// <summary>
            /// Disabled
            /// </summary>
            Disabled = 0,
            /// <summary>
            /// Enabled
            /// </summary>
            Enabled = 1,
            /// <summary>
            /// NotImplemented
            /// </summary>
            NotImplemented = 2,
            /// <summary>
            /// Unknown
            /// </summary>
            Unknown = 3,
            /// <summary>
            /// Not available
            /// </summary>
            NotAvailable = UInt16.MaxValue

        } // end FrontPanelResetStatus enumeration

        #endregion

        #region KeyboardPasswordStatus enumeration

        /// <summary>
        /// KeyboardPasswordStatus enumeration
        /// </summary>
        [ComVisible(false)]
        public enum KeyboardPasswordStatusValue : ushort
        {
            /// <summary>
            /// Disabled
            /// </summary>
            Disabled = 0,
            /// <summary>
            /// Enabled
            /// </summary>
            Enabled = 1,
            /// <summary>
            /// NotImplemented
            /// </summary>
            NotImplemented = 2,
            /// <summary>
            /// Unknown
            /// </summary>
            Unknown = 3,
            /// <summary>
            /// Not available
            /// </summary>
            NotAvailable = UInt16.MaxValue

        } // end KeyboardPasswordStatus enumeration

        #endregion

        #region PCSystemType enumeration

        /// <summary>
        /// PCSystemType enumeration
        /// </summary>
        [ComVisible(false)]
        public enum PCSystemTypeValue : ushort
        {
            /// <summary>
            /// Unspecified
            /// </summary>
            Unspecified = 0,
            /// <summary>
            /// Desktop
            /// </summary>
            Desktop = 1,
            /// <summary>
            /// Mobile
            /// </summary>
            Mobile = 2,
            /// <summary>
            /// Workstation
            /// </summary>
            Workstation = 3,
            /// <summary>
            /// EnterpriseServer
            /// </summary>
            EnterpriseServer = 4,
            /// <summary>
            /// SmallOfficeAndHomeOfficeSOHSERVER
            /// </summary>
            SmallOfficeAndHomeOfficeSOHOServer = 5,
            /// <summary>
            /// AppliancePC
            /// </summary>
            AppliancePC = 6,
            /// <summary>
            /// Performance Server
            /// </summary>
            PerformanceServer = 7,
            /// <summary>
            /// Maximum
            /// </summary>
            Maximum = 8,
            /// <summary>
            /// Not available
            /// </summary>
            NotAvailable = UInt16.MaxValue

        } // end PCSystemType enumeration

        #endregion

        #region PowerManagementCapabilities enumeration

        /// <summary>
        /// PowerManagementCapabilities enumeration
        /// </summary>
        [ComVisible(false)]
        public enum PowerManagementCapabilitiesValue : ushort
        {
            /// <summary>
            /// Unknown - 0
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// NotSupported - 1
            /// </summary>
            NotSupported = 1,
            /// <summary>
            /// Disabled - 2
            /// </summary>
            Disabled = 2,
            /// <summary>
            /// Enabled - 3
            /// </summary>
            Enabled = 3,
            /// <summary>
            /// PowerSavingModesEnteredAutomatically - 4
            /// </summary>
            PowerSavingModesEnteredAutomatically = 4,
            /// <summary>
            /// PowerStateSettable - 5
            /// </summary>
            PowerStateSettable = 5,
            /// <summary>
            /// PowerCyclingSupported - 6
            /// </summary>
            PowerCyclingSupported = 6,
            /// <summary>
            /// TimedPowerOnSupported - 7
            /// </summary>
            TimedPowerOnSupported = 7,
            /// <summary>
            /// Not available
            /// </summary>
            NotAvailable = UInt16.MaxValue

        } // end PowerManagementCapabilities enumeration

        #endregion

        #region PowerOnPasswordStatus enumeration

        /// <summary>
        /// PowerOnPasswordStatus enumeration
        /// </summary>
        [ComVisible(false)]
        public enum PowerOnPasswordStatusValue : ushort
        {
            /// <summary>
            /// Disabled
            /// </summary>
            Disabled = 0,
            /// <summary>
            /// Enabled
            /// </summary>
            Enabled = 1,
            /// <summary>
            /// NotImplemented
            /// </summary>
            NotImplemented = 2,
            /// <summary>
            /// Unknown
            /// </summary>
            Unknown = 3,
            /// <summary>
            /// Not available
            /// </summary>
            NotAvailable = UInt16.MaxValue

        } // end PowerOnPasswordStatus enumeration

        #endregion

        #region PowerState enumeration

        /// <summary>
        /// PowerState enumeration
        /// </summary>
        [ComVisible(false)]
        public enum PowerStateValue : ushort
        {
            /// <summary>
            /// Unknown
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// Full Power
            /// </summary>
            FullPower = 1,
            /// <summary>
            /// PowerSave - Low Power Mode
            /// </summary>
            PowerSaveLowPowerMode = 2,
            /// <summary>
            /// Power Save - Standby
            /// </summary>
            PowerSaveStandby = 3,
            /// <summary>
            /// Power Save Unknown
            /// </summary>
            PowerSaveUnknown = 4,
            /// <summary>
            /// PowerCycle
            /// </summary>
            PowerCycle = 5,
            /// <summary>
            /// PowerOff
            /// </summary>
            PowerOff = 6,
            /// <summary>
            /// Power Save Warning
            /// </summary>
            PowerSaveWarning = 7,
            /// <summary>
            /// Not available
            /// </summary>
            NotAvailable = ushort.MaxValue

        } // end PowerState enumeration

        #endregion

        #region PowerSupplyState enumeration

        /// <summary>
        /// PowerSupplyState enumeration
        /// </summary>
        [ComVisible(false)]
        public enum PowerSupplyStateValue : ushort
        {
            /// <summary>
            /// Other
            /// </summary>
            Other = 1,
            /// <summary>
            /// Unknown
            /// </summary>
            Unknown = 2,
            /// <summary>
            /// Safe
            /// </summary>
            Safe = 3,
            /// <summary>
            /// Warning
            /// </summary>
            Warning = 4,
            /// <summary>
            /// Critical
            /// </summary>
            Critical = 5,
            /// <summary>
            /// Nonrecoverable
            /// </summary>
            Nonrecoverable = 6,
            /// <summary>
            /// Not available
            /// </summary>
            NotAvailable = ushort.MaxValue

        } // end PowerSupplyState enumeration

        #endregion

        #region ResetCapability enumeration

        /// <summary>
        /// ResetCapability enumeration
        /// </summary>
        [ComVisible(false)]
        public enum ResetCapabilityValue : ushort
        {
            /// <summary>
            /// Other
            /// </summary>
            Other = 1,
            /// <summary>
            /// Unknown
            /// </summary>
            Unknown = 2,
            /// <summary>
            /// Disabled
            /// </summary>
            Disabled = 3,
            /// <summary>
            /// Enabled
            /// </summary>
            Enabled = 4,
            /// <summary>
            /// Nonrecoverable
            /// </summary>
            Nonrecoverable = 5,
            /// <summary>
            /// Not available
            /// </summary>
            NotAvailable = ushort.MaxValue

        } // end ResetCapability enumeration

        #endregion

        #region ThermalState enumeration

        /// <summary>
        /// ThermalState enumeration
        /// </summary>
        [ComVisible(false)]
        public enum ThermalStateValue : ushort
        {
            /// <summary>
            /// Other
            /// </summary>
            Other = 1,
            /// <summary>
            /// Unknown
            /// </summary>
            Unknown = 2,
            /// <summary>
            /// Safe
            /// </summary>
            Safe = 3,
            /// <summary>
            /// Warning
            /// </summary>
            Warning = 4,
            /// <summary>
            /// Critical
            /// </summary>
            Critical = 5,
            /// <summary>
            /// Nonrecoverable
            /// </summary>
            Nonrecoverable = 6,
            /// <summary>
            /// NotAvailable
            /// </summary>
            NotAvailable = ushort.MaxValue

        } // end ThermalState enumeration

        #endregion

        #region WakeUpType enumeration

        /// <summary>
        /// WakeUpType enumeration
        /// </summary>
        [ComVisible(false)]
        public enum WakeUpTypeValue : ushort
        {
            /// <summary>
            /// Zero is kept as a real code here, unlike several other enums in this class that
            /// start at 1.
            /// </summary>
            Reserved = 0,
            /// <summary>
            /// Other
            /// </summary>
            Other = 1,
            /// <summary>
            /// Unknown
            /// </summary>
            Unknown = 2,
            /// <summary>
            /// APM Timer
            /// </summary>
            APMTimer = 3,
            /// <summary>
            /// Modem Ring
            /// </summary>
            ModemRing = 4,
            /// <summary>
            /// LAN Remote
            /// </summary>
            LANRemote = 5,
            /// <summary>
            /// Power Switch
            /// </summary>
            PowerSwitch = 6,
            /// <summary>
            /// PCI PME
            /// </summary>
            PCIPME = 7,
            /// <summary>
            /// AC Power Restored
            /// </summary>
            ACPowerRestored = 8,
            /// <summary>
            /// NotAvailable
            /// </summary>
            NotAvailable = ushort.MaxValue

        } // end WakeUpType enumeration

        #endregion

        #region Public Fields

        /// <summary>
        /// An encoded four-state value indicating the three configurable levels of password protection plus none for 
        /// the administrator password, called the BIOS user password. The encoding is as follows: 
        ///     1: Disabled
        ///     2: Enabled
        ///     3: Not Implemented
        ///     4: Unknown
        /// </summary>
        public readonly AdminPasswordStatusValue AdminPasswordStatus;
        /// <summary>
        /// If selected, the page file size is managed by the operating 
        /// system and (if some conditions are applicable) created on the root drive.
        /// </summary>
        public readonly bool AutomaticManagedPagefile;         
        /// <summary>
        /// If True, specifies that an automatic reset boot option is in effect
        /// </summary>
        public readonly bool AutomaticResetBootOption;
        /// <summary>
        /// If True, specifies that an automatic reset capability is supported
        /// </summary>
        public readonly bool AutomaticResetCapability;
        /// <summary>
        /// This field holds NotAvailable when the property could not be read.
        /// </summary>
        public readonly BootOptionOnLimitValue BootOptionOnLimit;
        public readonly BootOptionOnWatchDogValue BootOptionOnWatchDog;
        /// <summary>
        /// This flag is false both when unsupported and when unreadable.
        /// </summary>
        public readonly bool BootROMSupported;
        /// <summary>
        /// The current system startup option
        /// </summary>
        public readonly string BootupState;
        /// <summary>
        /// See WmiClassProperties/Common Property Descriptions
        /// </summary>
        public readonly string Caption;
        /// <summary>
        /// State of the computer's physical chassis during startup.
        /// Other: 1, Unknown: 2, Safe: 3, Warning: 4, Critical: 5, Nonrecoverable: 6
        /// </summary>
        public readonly ChassisBootupStateValue ChassisBootupState;
        /// <summary>
        /// See WmiClassProperties/Common Property Descriptions
        /// </summary>
        public readonly string CreationClassName;
        /// <summary>
        /// Returns the offset from coordinated universal time.
        /// </summary>
        public readonly short CurrentTimeZone;
        /// <summary>
        /// When True TRUE, Windows NT has changed to daylight time.
        /// </summary>
        public readonly bool DaylightInEffect;
        /// <summary>
        /// See WmiClassProperties/Common Property Descriptions
        /// </summary>
        public readonly string Description;
        /// <summary>
        /// Name of the computer under which the Domain Name System (DNS)
        /// name service is known.  For non-Windows systems, this is usually 
        /// the first part of the Internet host name of the computer.
        /// </summary>
        public readonly string DNSHostName;
        /// <summary>
        /// Name of the domain in which the computer is known.  If the computer
        /// favours DNS naming, this will be the 
        /// DNS domain name.  Otherwise Internet domain name is returned.
        /// </summary>
        public readonly string Domain;
        /// <summary>
        /// Members are 1, 3, 4 and 5; standalone roles are 0 and 2. NotAvailable (65535) marks a
        /// failed read. IsNtDomainMember depends on these exact values.
        /// </summary>
        public readonly DomainRoleValue DomainRole;
        /// <summary>
        /// When True, TRUE, Windows NT is a variable time zone operating system.  
        /// This value must be interpreted differently for NT and NT-derived
        /// operating systems.  For other types of operating systems set this 
        /// property to FALSE.
        /// </summary>
        public readonly bool EnableDaylightSavingsTime;
        /// <summary>
        /// Restart option switch on the computer.
        /// </summary>
        public readonly FrontPanelResetStatusValue FrontPanelResetStatus;
        /// <summary>
        /// If True, specifies that an infrared (IR) data port is available
        /// on the computer system.
        /// </summary>
        public readonly bool InfraredSupported;
        public readonly string InitialLoadInfo;
        /// <summary>
        /// DateTime.MaxValue marks a value that could not be read.
        /// </summary>
        public readonly DateTime InstallDate;
        public readonly KeyboardPasswordStatusValue KeyboardPasswordStatus;
        public readonly string LastLoadInfo;
        public readonly string Manufacturer;
        public readonly string Model;
        /// <summary>
        /// Current matches this against Environment.MachineName to pick the running machine.
        /// </summary>
        public readonly string Name;
        public readonly string NameFormat;
        public readonly bool NetworkServerModeEnabled;
        /// <summary>
        /// uint.MaxValue marks a failed read.
        /// </summary>
        public readonly UInt32 NumberOfLogicalProcessors;
        public readonly UInt32 NumberOfProcessors;
        /// <summary>
        /// This field is null when the property is absent, null or of another type.
        /// </summary>
        public readonly byte[] OEMLogoBitmap;
        public readonly string[] OEMStringArray;
        public readonly bool PartOfDomain;
        /// <summary>
        /// Int64.MaxValue marks a failed read.
        /// </summary>
        public readonly Int64 PauseAfterReset;
        public readonly PCSystemTypeValue PCSystemType;
        public readonly PowerManagementCapabilitiesValue[] PowerManagementCapabilities;
        public readonly bool PowerManagementSupported;
        public readonly PowerOnPasswordStatusValue PowerOnPasswordStatus;
        public readonly PowerStateValue PowerState;
        public readonly PowerSupplyStateValue PowerSupplyState;
        public readonly string PrimaryOwnerContact;
        public readonly string PrimaryOwnerName;
        public readonly ResetCapabilityValue ResetCapability;
        /// <summary>
        /// Int16.MaxValue marks a failed read.
        /// </summary>
        public readonly Int16 ResetCount;
        public readonly Int16 ResetLimit;
        public readonly string[] Roles;
        public readonly string Status;
        public readonly string[] SupportContactDescription;
        /// <summary>
        /// UInt16.MaxValue marks a failed read.
        /// </summary>
        public readonly UInt16 SystemStartupDelay;
        public readonly string[] SystemStartupOptions;
        /// <summary>
        /// byte.MaxValue marks a failed read.
        /// </summary>
        public readonly byte SystemStartupSetting;
        public readonly string SystemType;
        public readonly ThermalStateValue ThermalState;
        public readonly UInt64 TotalPhysicalMemory;
        public readonly string UserName;
        public readonly WakeUpTypeValue WakeUpType;
        public readonly string Workgroup;

        #endregion

    } // end Win32_ComputerSystem

    #endregion Win32_ComputerSystem WMI Class

    #region CWin32_UserAccount Class

    /// <summary>
    /// CWin32_UserAccount Class
    /// </summary>
    [Serializable()]
    [ComVisible(false)]
    public class CWin32_UserAccount
    {
        #region CWin32_UserAccount Constructors

        /// <summary>
        /// The parameterless constructor keeps the field initialisers, for example PasswordRequired
        /// true and InstallDate set to the time of construction. AccountType and SIDType stay at
        /// zero, which is not a named value in either enum.
        /// </summary>
        public CWin32_UserAccount()
        {
        }

        /// <summary>
        /// CWin32_UserAccount Class Constructor
        /// </summary>
        /// <param name="obj">
        /// <see cref="ManagementObject">ManagementObject</see> representing the 
        /// WMI object class underlying this instance
        /// </param>
        public CWin32_UserAccount(ManagementObject obj)
        {
            // As in the computer-system class, each property is read in isolation, and a failure
            // stores a sentinel instead of throwing.
            try
            {
                // The boxed value must be a uint to unbox into this enum. UF_NOT_AVAILABLE
                // (0xFFFFFFFF) marks a failed read.
                AccountType = (AccountTypeValue)obj.Properties["AccountType"].Value;
            }
            catch (System.Exception)
            {
                AccountType = AccountTypeValue.UF_NOT_AVAILABLE;
            }

            try
            {
                Caption = obj.Properties["Caption"].Value.ToString();
            }
            catch (System.Exception)
            {
                Caption = "";
            }

            try
            {
                Description = obj.Properties["Description"].Value.ToString();
            }
            catch (System.Exception)
            {
                Description = "";
            }

            try
            {
                Disabled = (bool)obj.Properties["Disabled"].Value;
            }
            catch (System.Exception)
            {
                // These flags become false on a failed read. This overrides the field
                // initialisers; for example, PasswordRequired ends up false even though it
                // defaults to true.
                Disabled = false;
            }

            try
            {
                Domain = obj.Properties["Domain"].Value.ToString();
            }
            catch (System.Exception)
            {
                Domain = "";
            }

            try
            {
                FullName = obj.Properties["FullName"].Value.ToString();
            }
            catch (System.Exception)
            {
                FullName = "";
            }

            try
            {
                InstallDate = (DateTime)obj.Properties["InstallDate"].Value;
            }
            catch (System.Exception)
            {
                // In this constructor a failed read gives DateTime.MaxValue, while the
                // parameterless constructor leaves the current time.
                InstallDate = DateTime.MaxValue;
            }

            try
            {
                LocalAccount = (bool)obj.Properties["LocalAccount"].Value;
            }
            catch (System.Exception)
            {
                LocalAccount = false;
            }

            try
            {
                Lockout = (bool)obj.Properties["Lockout"].Value;
            }
            catch (System.Exception)
            {
                Lockout = false;
            }

            try
            {
                Name = obj.Properties["Name"].Value.ToString();
            }
            catch (System.Exception)
            {
                Name = "";
            }

            try
            {
                PasswordChangeable = (bool)obj.Properties["PasswordChangeable"].Value;
            }
            catch (System.Exception)
            {
                PasswordChangeable = false;
            }

            try
            {
                PasswordExpires = (bool)obj.Properties["PasswordExpires"].Value;
            }
            catch (System.Exception)
            {
                PasswordExpires = false;
            }

            try
            {
                PasswordRequired = (bool)obj.Properties["PasswordRequired"].Value;
            }
            catch (System.Exception)
            {
                PasswordRequired = false;
            }

            try
            {
                // An empty SID means the property could not be read or was null.
                SID = obj.Properties["SID"].Value.ToString();
            }
            catch (System.Exception)
            {
                SID = "";
            }

            try
            {
                // The value must be boxed as a byte to fit this enum. SidTypeNotAvaliable (255)
                // marks a failed read.
                SIDType = (SIDTypeValue)obj.Properties["SIDType"].Value;
            }
            catch (System.Exception)
            {
                SIDType = SIDTypeValue.SidTypeNotAvaliable;
            }

            try
            {
                Status = obj.Properties["Status"].Value.ToString();
            }
            catch (System.Exception)
            {
                Status = "";
            }
        }

        #endregion

        #region Instance Variables (public)
        /// <summary>
        /// Account type values of the WMI object property "AccountType"
        /// </summary>
        [Serializable()]
        [ComVisible(false)]
        public enum AccountTypeValue : uint
        {
            /// <summary>
            /// Temporary duplicate account.
            /// </summary>
            UF_TEMP_DUPLICATE_ACCOUNT = 0x00000100,         // 256

            /// <summary>
            /// Normal User account.
            /// </summary>
            UF_NORMAL_ACCOUNT = 0x00000200,                 // 512

            /// <summary>
            /// Interdomain trust account.
            /// </summary>
            UF_INTERDOMAIN_TRUST_ACCOUNT = 0x00000800,      // 2048

            /// <summary>
            /// Workstation trust account.
            /// </summary>
            UF_WORKSTATION_TRUST_ACCOUNT = 0x00001000,      // 4096

            /// <summary>
            /// Server trust account.
            /// </summary>
            UF_SERVER_TRUST_ACCOUNT = 0x00002000,           // 8192

            ///<summary>
            ///Not a valid option
            ///</summary>
            UF_NOT_AVAILABLE = 0xFFFFFFFF
        }

        /// <summary>
        /// Instance variable corresponding to the WMI object property "AccountType"
        /// </summary>
        public AccountTypeValue AccountType;

        /// <summary>
        /// Instance variable corresponding to the WMI object property "Caption"
        /// </summary>
        public string Caption = string.Empty;

        /// <summary>
        /// Instance variable corresponding to the WMI object property "Description"
        /// </summary>
        public string Description = string.Empty;

        /// <summary>
        /// Instance variable corresponding to the WMI object property "Disabled"
        /// </summary>
        public bool Disabled;

        /// <summary>
        /// Instance variable corresponding to the WMI object property "Domain"
        /// </summary>
        public string Domain = string.Empty;

        /// <summary>
        /// This field holds the WMI property "FullName"; it is empty when the property could not be
        /// read.
        /// </summary>
        public string FullName = string.Empty;

        /// <summary>
        /// Instance variable corresponding to the WMI object property "InstallDate"
        /// </summary>
        public DateTime InstallDate = System.DateTime.Now;

        /// <summary>
        /// Xmlute.
        ///
        /// Defines a Boolean value that determines whether the account is
        /// for  a local user. The value of this xmlute is TRUE if the 
        /// account is for a local user.xmlute specifies an arbitrary 
        /// operating system account.
        ///
        /// Windows NT/ 2000 or later: The account type is a security-typexmlute 
        /// identifier
        /// </summary>
        public bool LocalAccount;

        /// <summary>
        /// Xmlute.
        ///
        /// Setting this value to FALSE unlocks a previously locked 
        /// account. Once locked, an account remains locked until 
        /// explicitly unlocked. This method cannot lock an account. 
        /// And no Set method.
        ///
        /// Windows NT/ 2000 or later: Administrators can lock accounts with Group 
        /// policies.
        ///</summary>
        public bool Lockout;

        /// <summary>
        /// Instance variable corresponding to the WMI object property "Name"
        /// </summary>
        public string Name = string.Empty;

        /// <summary>
        /// Xmlute.
        ///
        /// If set to TRUE, users can change the password on this account.
        ///
        /// Windows NT/ 2000 or later: If false, the user cannot change their 
        /// password.
        ///
        /// Windows 95/98: If True, the user can change their password.
        ///
        /// </summary>
        public bool PasswordChangeable;

        /// <summary>
        /// Xmlute. 
        ///
        /// Specifies whether the password for this account is periodically 
        /// changed. This property only applies to user accounts; otherwise, it is ignored.
        ///
        /// Windows NT/ 2000: When FALSE, the password does not expire. When 
        /// documenting this question, set this property to TRUE. 
        ///
        /// Windows 95/98: If True, the password must be changed periodically.
        /// </summary>
        public bool PasswordExpires;

        /// <summary>
        /// Xmlute.
        ///
        ///Specifies whether a password is required for this account.
        ///
        ///Windows NT/ 2000 or later: When TRUE, a password is required. When FALSE,
        ///no password is required; in this case, the Password xmlute specifies 
        ///a blank password.
        ///
        ///Windows 95/98: A password is always required so this property is always
        ///set to TRUE. 
        /// </summary>
        public bool PasswordRequired = true;

        /// <summary>
        /// Xmlute.
        ///
        /// Specifies the account SID.
        ///
        /// Windows NT/ 2000 or later: The last RID element is the user's RID.
        ///
        /// Windows 95/ 98: This xmlute will be always null string since Windows 95/ 98
        /// does not implement the concept of SIDs.
        ///
        /// </summary>
        public string SID = string.Empty;

        /// <summary>
        /// Xmlute.
        ///
        /// Identifies what kind of object the security identifier is associated with.
        /// 
        /// For example, the security identifier SID can refer to a user, group, domain,
        /// or alias that is, a local group.
        /// 
        /// Windows 95/98: This will always be null.
        /// </summary>
        [Serializable()]
        [ComVisible(false)]
        public enum SIDTypeValue : byte
        {
            /// <summary>
            /// User Account
            /// </summary>
            SidTypeUser = 1,

            /// <summary>
            /// Group
            /// </summary>
            SidTypeGroup,

            /// <summary>
            /// Domain
            /// </summary>
            SidTypeDomain,

            /// <summary>
            /// Alias: a local group
            /// </summary>
            SidTypeAlias,

            /// <summary>
            /// SidTypeWellKnownGroup
            /// </summary>
            SidTypeWellKnownGroup,

            /// <summary>
            /// SidTypeDeletedAccount
            /// </summary>
            SidTypeDeletedAccount,

            /// <summary>
            /// SidTypeInvalid
            /// </summary>
            SidTypeInvalid,

            /// <summary>
            /// SidTypeUnknown
            /// </summary>
            SidTypeUnknown,

            /// <summary>
            /// SidTypeComputer
            /// </summary>
            SidTypeComputer,

            /// <summary>
            /// SidTypeNotAvaliable
            /// </summary>
            SidTypeNotAvaliable = 0xFF,
        }

        /// <summary>
        /// Instance variable corresponding to the WMI object property "SIDType"
        /// </summary>
        public SIDTypeValue SIDType;

        /// <summary>
        /// This field holds the WMI property "Status"; it is empty when the property could not be
        /// read.
        /// </summary>
        public string Status = String.Empty;
        
        #endregion

    }

    #endregion

}
