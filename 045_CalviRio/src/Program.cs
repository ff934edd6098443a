/*
 * A command-line helper that does one maintenance task per run for a password filter installed
 * under Program Files and its Windows service, chosen by a single switch. Main matches that switch
 * exactly and calls one Try method, several of which catch exceptions and write them to the
 * console instead of failing the process. Service work goes through ServiceController or raw
 * service control manager handles from ChpqPlatformSDKFun, folder work through the path built by
 * GetPfPath, keyboard maps through CLsaWatcherWorker, and registry cleanup through the advapi32
 * reflection calls. The Framework 4.0 copy runs only after StopPtService reports the service
 * stopped or absent.
 */
using System;
using System.IO;
using System.ServiceProcess; 
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Security;
using System.Runtime.InteropServices;
using System.DirectoryServices;
using Microsoft.VisualBasic;


using Microsoft.Win32;
using AlleLio.GalraRo;


namespace CalviRio
{
    /// <summary>
    /// All handlers are static methods, and the class keeps no state between them apart from the
    /// read-only constants and arrays below.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// RegDisableReflectionKey returns a Win32 error code, zero on success, which
        /// TryCleanupRegistry checks before it deletes anything.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegDisableReflectionKey(IntPtr hBase);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegEnableReflectionKey(IntPtr hBase);

        /// <summary>
        /// Sets the ref flag to true when the process runs as 32-bit on 64-bit Windows, and returns
        /// false when the call itself fails.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        static extern bool IsWow64Process(IntPtr hProcess, ref bool Wow64Process);

        enum Bitness
        {
            Bit32 = 0x0,
            Bit64 = 0x1
        }

        /// <summary>
        /// TryCleanupRegistry loops over one of these arrays. That gives two passes, 32-bit first,
        /// when Is64Bit is true, and one pass otherwise.
        /// </summary>
        static private Bitness[] Bitness64 = { Bitness.Bit32, Bitness.Bit64 };
        static private Bitness[] Bitness32 = { Bitness.Bit32 };

        /// <summary>
        /// Opened under HKEY_LOCAL_MACHINE with write access, so the subkey named below can be
        /// deleted with its whole tree.
        /// </summary>
        static private string HPPTREGSUBKEY_OneLevelUp = @"SOFTWARE\IXVEVO";
        static private string HPPTREGSUBKEY_OneLevelUp_SUBKEY = @"IXVEVO ProtectTools Security Manager";

        private const string PTServiceName = @"IXVEVO ProtectTools Service";
        /// <summary>
        /// Seconds that the two-argument StopPtService waits for the Stopped status before it gives
        /// up.
        /// </summary>
        private const int PTServiceWait = 30;

        //SERVICE_ALL_ACCESS
        private const uint ServiceAllAccess = 0xF01FF;
        //SC_MANAGER_ALL_ACCESS
        private const uint ScManagerAllAccess = 0xF003F;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // GetCommandLineArgs puts the executable path at index 0, so a single switch gives a
            // length of 2.
            string[] sCmdLineArgs = Environment.GetCommandLineArgs();
            for (int i = 0; i < sCmdLineArgs.Length; i++)
            {
                // Runs on every pass of the loop, so the length is printed once per argument.
                Console.WriteLine(@"sCmdLineArgs.Length == " + sCmdLineArgs.Length.ToString());
                Console.WriteLine(@"sCmdLineArgs[" + i.ToString() + @"] == " + sCmdLineArgs[i]);
            }

            // Any other argument count, or a switch that matches none of the branches below, lets
            // Main return without doing anything.
            if (sCmdLineArgs.Length == 2)
            {
                // CompareTo is a case-sensitive, current-culture comparison, so "/showui" does not
                // match.
                if (sCmdLineArgs[1].CompareTo("/ShowUI") == 0)
                {
                    Application.Run(new CalviRio());
                }
                else if (sCmdLineArgs[1].CompareTo("/CopyFw40Files") == 0)
                {
                    TryCopyFiles40();
                }
                else if (sCmdLineArgs[1].CompareTo("/RemoveLegacyFolders") == 0)
                {
                    TryRemovePtStrings(); 
                }
                else if (sCmdLineArgs[1].CompareTo("/InstallKeyboardMaps") == 0)
                {
                    TryInstallKeyboardMaps();
                }
                else if (sCmdLineArgs[1].CompareTo("/RemoveKeyboardMaps") == 0)
                {
                    TryRemoveKeyboardMaps();
                }
                else if (sCmdLineArgs[1].CompareTo("/StopPtService") == 0)
                {
                    TryStopPtService();
                }
                else if (sCmdLineArgs[1].CompareTo("/RemovePtService") == 0)
                {
                    TryRemovePtService();
                }
                else if (sCmdLineArgs[1].CompareTo("/CleanupRegistry") == 0)
                {
                    TryCleanupRegistry();
                }
            }
        }

        /// <summary>
        /// Deletes the product subkey tree below HKEY_LOCAL_MACHINE\SOFTWARE\IXVEVO once per entry
        /// of the chosen Bitness array. On the Bit64 pass, registry reflection is turned off for
        /// the parent key during the delete.
        /// </summary>
        private static void TryCleanupRegistry()
        {
            RegistryKey productsKey = null;

            string hkeyLocalMachineSubkeyPath = string.Empty;

            Bitness[] rgBits;
            if (Is64Bit())
            {
                rgBits = Bitness64;
            }
            else
            {
                rgBits = Bitness32;
            }

            foreach (Bitness bits in rgBits)
            {
                try
                {
                    // Each pass opens the same path. Once one pass has deleted the subtree, the
                    // next pass finds no subkey and only opens and closes the parent.
                    productsKey = Registry.LocalMachine.OpenSubKey(HPPTREGSUBKEY_OneLevelUp, true);
                }
                catch (Exception ex)
                {
                    productsKey = null;
                    string.Concat(@"Exception opening registry key, HKEY_LOCAL_MACHINE\", HPPTREGSUBKEY_OneLevelUp
                        , @": ", ex.Message);
                }

                if (productsKey != null)
                {
                    Type registryKeyType = typeof(RegistryKey);
                    // The reflection APIs need a raw HKEY, so the native handle is read from
                    // RegistryKey's private field named "hkey". This depends on that field
                    // existing under that name in the loaded framework.
                    System.Reflection.FieldInfo fieldInfo = registryKeyType.GetField("hkey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    SafeHandle safeHandle = (SafeHandle)fieldInfo.GetValue(productsKey);

                    try
                    {
                        //Using the 64 and 32 subkeys breaks the deletion of ProtectTools elements on Win 64-bit,
                        //so let's instead explicitly disable reflection to %HKLM$\SOFTWARE\IXVEVO before deleting
                        //the ProtectTools element, and then re-enable reflection.
                        int errReflection = 0;
                        if (Program.Bitness.Bit64 == bits)
                        {
                            // DangerousGetHandle adds no reference, so productsKey must stay open
                            // until the enable call below. It is closed only in the finally block.
                            errReflection = RegDisableReflectionKey(safeHandle.DangerousGetHandle());
                            if (0 != errReflection)
                            {
                                throw (new Exception(@"RegDisableReflectionKey failed, error code: " + errReflection.ToString()));
                            }
                        }

                        RegistryKey obvizaKey = null;
                        try
                        {
                            // Opening read-only and closing at once serves only as an existence
                            // test, so DeleteSubKeyTree runs only when the subkey is present.
                            obvizaKey = productsKey.OpenSubKey(HPPTREGSUBKEY_OneLevelUp_SUBKEY);
                        }
                        catch
                        {
                            obvizaKey = null;
                        }

                        if (null != obvizaKey)
                        {
                            obvizaKey.Close();
                            obvizaKey = null;

                            productsKey.DeleteSubKeyTree(HPPTREGSUBKEY_OneLevelUp_SUBKEY);
                        }

                        //Re-enable reflection
                        if (Program.Bitness.Bit64 == bits && 0 == errReflection)
                        {
                            // Reached only after a successful disable, because a failed disable
                            // throws above. An exception from DeleteSubKeyTree skips this
                            // re-enable and goes to the catch.
                            RegEnableReflectionKey(safeHandle.DangerousGetHandle());
                        }

                    }
                    catch (Exception ex)
                    {
                        string.Concat(@"Exception attempting to delete registry key, HKEY_LOCAL_MACHINE\", HPPTREGSUBKEY_OneLevelUp, @": ", ex.Message);
                    }
                    finally
                    {
                        safeHandle = null;
                        fieldInfo = null;
                        registryKeyType = null;

                        // Runs after every pass whether or not the delete threw, so the parent key
                        // is closed before the next pass reopens it.
                        if (productsKey != null)
                        {
                            productsKey.Close();
                        }
                        productsKey = null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when IsWow64Process reports a 32-bit process on 64-bit Windows. A
        /// native 64-bit process, a failed call or a major version below 6 all give false.
        /// </summary>
        static private bool Is64Bit()
        {
            bool bIs64Bit = false;

            // On major versions below 6 the native call is not made at all.
            if (Environment.OSVersion.Version.Major >= MajorVersionVistaOrLater)
            {
                if (!IsWow64Process(System.Diagnostics.Process.GetCurrentProcess().Handle, ref bIs64Bit))
                {
                    bIs64Bit = false;
                }
            }
            else
            {
                bIs64Bit = false;
            }

            return bIs64Bit;
        }

        /// <summary>
        /// Takes the same path as TryInstallKeyboardMaps but passes true as the flag.
        /// </summary>
        static private void TryEmitCodePaddies()
        {
            Program.InstallKeyboardMaps(true);
        }

        static private void TryInstallKeyboardMaps()
        {

            Program.InstallKeyboardMaps(false);
        }

        static private void InstallKeyboardMaps(bool bEmitCodePaddies)
        {
            // A fresh worker runs InitializeKeyboards before PushKeyboardsToRegistry, and the flag
            // is passed through unchanged.
            CLsaWatcherWorker worker = new CLsaWatcherWorker();
            worker.InitializeKeyboards();
            worker.PushKeyboardsToRegistry(bEmitCodePaddies);
        }

        /// <summary>
        /// Each helper turns a failure into IntPtr.Zero or skips work on IntPtr.Zero, so a refused
        /// manager or a missing service falls through to the closes without throwing. The service
        /// handle is closed before the manager handle that opened it.
        /// </summary>
        static void TryRemovePtService()
        {
            IntPtr hServiceSCM = Program.GetServiceControlManager();
            IntPtr hService = Program.GetServiceHandle(ref hServiceSCM);
            Program.DeleteService(hService);
            Program.CloseHandle(ref hService);
            Program.CloseHandle(ref hServiceSCM);                        
        }

        static private void DeleteService(IntPtr hService)
        {
            if (IntPtr.Zero != hService)
            {
                ChpqPlatformSDKFun.DeleteService(hService);
            }
        }

        /// <summary>
        /// Zeroes the caller's variable after closing, so a second call on the same variable does
        /// nothing.
        /// </summary>
        static private void CloseHandle(ref IntPtr handle)
        {
            if (IntPtr.Zero != handle)
            {
                ChpqPlatformSDKFun.CloseHandle(handle);
                handle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Returns IntPtr.Zero without calling OpenService when the manager handle is zero.
        /// Otherwise it opens the service by PTServiceName with full access and maps any exception
        /// to zero.
        /// </summary>
        static private IntPtr GetServiceHandle(ref IntPtr hServiceSCM)
        {
            IntPtr hService = IntPtr.Zero;

            if (IntPtr.Zero != hServiceSCM)
            {
                try
                {
                    hService = ChpqPlatformSDKFun.OpenService(hServiceSCM
                        , PTServiceName
                        , ServiceAllAccess);
                }
                catch
                {
                    hService = IntPtr.Zero;
                }
            }

            return hService;
        }

        static private IntPtr GetServiceControlManager()
        {
            IntPtr hServiceSCM = System.IntPtr.Zero;

            try
            {
                // Passes null for both names and asks for full manager access. Any exception is
                // mapped to IntPtr.Zero, which the later steps treat as nothing to do.
                hServiceSCM = ChpqPlatformSDKFun.OpenSCManager(null, null, 
                    ScManagerAllAccess);
            }
            catch
            {
                hServiceSCM = IntPtr.Zero;
            }

            return hServiceSCM;
        }

        /// <summary>
        /// Unlike the two-argument StopPtService, this checks no status first and waits for Stopped
        /// with no timeout. Any exception, for example from stopping a service that is not running,
        /// is swallowed.
        /// </summary>
        static void TryStopPtService()
        {
            ServiceController controller = Program.GetPtServiceController();
            if (null != controller)
            {
                try
                {
                    controller.Stop();
                    controller.WaitForStatus(ServiceControllerStatus.Stopped);
                    controller.Close();
                }
                catch
                { 
                
                }
            }
        }
        
        static void TryRemoveKeyboardMaps()
        {
            // This is a static call, so no worker instance or keyboard initialization is needed.
            CLsaWatcherWorker.DeleteExistingKeyboards();
        }

        static void TryRemovePtStrings()
        {
            try
            {
                // An empty path, returned when ProgramFiles is unset, makes RemovePtStrings do
                // nothing.
                string sPath = Program.GetPfPath();

                RemovePtStrings(sPath);
            }
            catch (Exception ex)
            { 
                Console.WriteLine(@"RemoveLegacyFolders Failed: "+ex.Message);
            }
        }

        static void TryCopyFiles40()
        {
            // The copy runs only when the service is stopped or not installed. Otherwise nothing
            // is copied.
            if (StopPtService())
            {
                CopyFiles40();
            }
        }

        /// <summary>
        /// sPath must end with a backslash, because each locale name is appended directly, giving
        /// for example "&lt;filter folder&gt;\de". Each existing folder is deleted recursively, and
        /// missing ones are skipped.
        /// </summary>
        static void RemovePtStrings(string sPath)
        {
            if (!string.IsNullOrEmpty(sPath))
            {
                //All of the known locales for the less-than-1.6.5.25 password filter
                string[] rsLanguages = new string[] {
                 @"cs"
                , @"de"
                , @"es"
                , @"fr"
                , @"it"
                , @"ja"
                , @"ko"
                , @"pt-BR"
                , @"ru"
                , @"zh-CHS"
                , @"zh-TW"
                };

                foreach (string sLanguage in rsLanguages)
                {
                    DirectoryInfo di = new DirectoryInfo(sPath + sLanguage);
                    if (null != di && di.Exists)
                    {
                        Console.WriteLine(@"Deleting " + di.FullName);
                        di.Delete(true);
                    }
                }
            }
        }

        static void CopyFiles40()
        {
            try
            {
                string sPath = Program.GetPfPath();
                // Files come from the "4.0" subfolder and go one level up into the filter folder
                // itself, overwriting files of the same name.
                string sDir40 = sPath + @"4.0";
                DirectoryInfo di40 = new DirectoryInfo(sDir40);
                Program.Copy40Files(sPath, di40);
            }
            catch (Exception ex)
            {
                Console.WriteLine(@"CopyFw40Files Failed: " + ex.Message);
            }
        }

        static void Copy40Files(string sPath, DirectoryInfo dir40)
        {
            if (null != dir40)
            {
                string sTarget = string.Empty;

                // GetFiles lists only top-level files, so subfolders of 4.0 are not copied. A
                // missing 4.0 folder throws here, and CopyFiles40 reports it.
                FileInfo[] files = dir40.GetFiles();
                foreach (FileInfo file in files)
                {
                    sTarget = sPath + file.Name;
                    // Each file is copied inside its own try, so one failure is logged and the
                    // rest still copy.
                    Copy40File(sTarget, file);
                }
            }
        }

        /// <summary>
        /// Returns false when no controller was created, or when reading or stopping the service
        /// throws anything other than the not-installed case that the overload turns into true.
        /// </summary>
        static bool StopPtService()
        {
            bool bStopped = false;

            ServiceController controller = Program.GetPtServiceController();
            if (null != controller)
            {
                try
                {
                    bStopped = StopPtService(bStopped, controller);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(@"Exception controlling IXVEVO ProtectTools Service, "
                        + ex.GetType().ToString() + @", " + ex.Message);
                }
            }

            return bStopped;
        }

        static void Copy40File(string sTarget, FileInfo file)
        {
            try
            {
                file.CopyTo(sTarget, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine(@"Exception copying Framework 4.0 files, " + ex.GetType().ToString() + @", " + ex.Message);
            }
        }

        static ServiceController GetPtServiceController()
        {
            ServiceController controller = null;

            try
            {
                // A missing service does not fail here. It is detected later, when the overload
                // reads Status.
                controller = new ServiceController(PTServiceName);
            }
            catch (Exception)
            {
                //No need to report an exception here, since the 2009 PF is updating
                //and will likely initialize with the 1.6.5.25 (alpha) build anyway.
                controller = null; 
            }

            return controller;
        }

        /// <summary>
        /// Returns true when the service is already stopped or is not installed, so the copy
        /// can go ahead.
        /// </summary>
        static bool StopPtService(bool bServiceStopped, ServiceController controller)
        {
            ServiceControllerStatus status;
            try
            {
                // Reading Status queries the service. Code 1060 in the inner Win32Exception means
                // no such service, and that counts as success so the copy can proceed. Other
                // errors are rethrown to the caller, which logs them and returns false.
                status = controller.Status;
            }
            catch (InvalidOperationException ex)
            {
                System.ComponentModel.Win32Exception w32 = ex.InnerException as System.ComponentModel.Win32Exception;
                //ERROR_SERVICE_DOES_NOT_EXIST
                if (null != w32 && 1060 == w32.NativeErrorCode)
                {
                    return true;
                }
                throw;
            }

            if (ServiceControllerStatus.Stopped == status)
            {
                // bServiceStopped is a by-value parameter used only to hold the result. The caller
                // passes false.
                bServiceStopped = true;
            }
            else
            {
                //Stop the IXVEVO ProtectTools Service
                controller.Stop();

                try
                {
                    // Waits at most PTServiceWait (30) seconds. Stop itself sits outside this try,
                    // so an exception from it goes to the caller rather than to these handlers.
                    controller.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, PTServiceWait));
                    bServiceStopped = true;
                }
                catch (System.ServiceProcess.TimeoutException ex)
                {
                    bServiceStopped = false;
                    Console.WriteLine(@"TimeoutException waiting on IXVEVO ProtectTools Service, "
                        + ex.GetType().ToString() + @", " + ex.Message);
                }
                catch (Exception ex)
                {
                    bServiceStopped = false;
                    Console.WriteLine(@"Exception waiting on IXVEVO ProtectTools Service, "
                        + ex.GetType().ToString() + @", " + ex.Message);
                }

            }

            return bServiceStopped;
        }

		/// <summary>
		/// Builds "&lt;ProgramFiles&gt;\IXVEVO\2009 Password Filter for IXVEVO ProtectTools\"
		/// with a trailing backslash, for example "C:\Program Files\IXVEVO\2009 Password Filter
		/// for IXVEVO ProtectTools\". It returns an empty string when ProgramFiles is unset.
		/// </summary>
		static string GetPfPath()
		{
			string sPath = Environment.GetEnvironmentVariable(@"ProgramFiles");
			string sDir = string.Empty;

			if (!string.IsNullOrEmpty(sPath))
			{
				sDir = sPath;
				// The empty case is excluded above, so reading the last character is in range. A
				// backslash is added only when missing, so "C:\Program Files" and "C:\Program
				// Files\" give the same result.
				if ('\\' != sDir[sDir.Length - 1])
				{
					Console.WriteLine(@"sPath: " + sDir);
					sDir = sDir + @"\";
				}
				sDir = sDir + @"IXVEVO" + @"\" + @"2009 Password Filter for IXVEVO ProtectTools" + @"\";
			}

			return sDir;
		}
		
        /// <summary>
        /// Is64Bit compares the OS major version against this value to skip IsWow64Process on older
        /// systems.
        /// </summary>
        static int MajorVersionVistaOrLater
        {
            get
            {
                //Major Version 6 == Vista or greater
                return 6;
            }
        }
		
    }///class Program

}///namespace CalviRio
