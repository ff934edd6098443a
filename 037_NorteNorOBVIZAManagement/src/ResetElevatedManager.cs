/*
 * Resets authentication state and per-user bypass counters through a COM-visible class. Its
 * ResetIntelAuthenticate creates an elevated out-of-process instance of the nested bridge via an
 * elevation moniker, has it call AuthEngine.ResetSystem, then zeroes the counters in the calling
 * process. ResetBypassCounters alone runs in-process without elevation. The bridge registers
 * itself for out-of-process elevation and supports only the engine reset.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using RenvaRa;

namespace NorteNor.OBVIZA.Management
{
    [Guid("63D5F12C-CE46-401A-9A33-E6D9040F3678"), ComVisible(true)]
    public class ResetElevatedManager : ElevationMonikerBase, IResetElevatedManager
    {
        [Guid("B91432BF-D784-4C5E-A9DC-6449A78B92C0"), ComVisible(true)]
        public class OutOfProcBridge : IResetElevatedManager
        {
            void IResetElevatedManager.ResetIntelAuthenticate()
            {
                ResetIntelAuthenticate();
            }

            void IResetElevatedManager.ResetBypassCounters()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Runs when the assembly is registered for COM, so the bridge can be created through
            /// the elevation moniker.
            /// </summary>
            [ComRegisterFunction]
            public static void Register(Type t)
            {
                ElevationMonikerRegistration.RegisterForElevationOutOfProc(t);
            }

            [ComUnregisterFunction]
            public static void Unregister(Type t)
            {
                ElevationMonikerRegistration.UnregisterForElevation(t);
            }
        }

        private static void ResetIntelAuthenticate()
        {
            var authToUse = new AuthEngine(); // CLSID 89E0E724-E8DB-4C86-8028-8488C0B431A4
            authToUse.ResetSystem();
            }

        private static void ResetBypassCounters()
        {
            const string UserTilesKeyPath = @"SOFTWARE\NorteNor\Applications\Logon\UserTiles";
            // The 32-bit registry view is opened, so on 64-bit Windows the path resolves under the
            // WOW6432Node redirection.
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (var userTilesKey = hklm.OpenSubKey(UserTilesKeyPath, true))
                {
                    // A missing key means there are no user tiles, so the method returns without
                    // error.
                    if (userTilesKey == null)
                        return;
                    foreach (var userIdString in userTilesKey.GetSubKeyNames())
                    {
                        using (var userTileKey = userTilesKey.OpenSubKey(userIdString, true))
                        {
                            // A null here means the subkey could not be opened, so it is skipped
                            // instead of stopping the loop.
                            if (userTileKey == null)
                                continue;
                            // An int value is stored as a REG_DWORD; writing needs both keys
                            // opened writable.
                            userTileKey.SetValue("BypassCounter", 0);
                        }
                    }
                }
            }
        }

        void IResetElevatedManager.ResetBypassCounters() => ResetBypassCounters();

        void IResetElevatedManager.ResetIntelAuthenticate()
        {
            // Disposing the moniker result releases the elevated instance once the reset call
            // returns.
            using (var resetter = new ElevationMoniker<IResetElevatedManager, OutOfProcBridge>().Create())
            {
                resetter.Instance.ResetIntelAuthenticate();
            }
            // Runs only after the elevated reset returns, so an exception there leaves the
            // counters untouched.
            ResetBypassCounters();
        }
    }
}
