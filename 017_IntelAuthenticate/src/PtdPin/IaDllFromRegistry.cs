/*
 * Finds the MFA library path in a value under HKLM and loads or frees that library through native
 * calls. The registry view matches the process bitness, so a 32-bit process reads the 32-bit view.
 */
using System;
using System.IO;
using Intel.Authenticate.PtdPin.Helpers;
using Microsoft.Win32;

namespace Intel.Authenticate.PtdPin
{
    public class IaDllFromRegistry : IIaDllFinder
    {
        private readonly string _keyName;
        private readonly string _keyValue;

        public IaDllFromRegistry(string keyName, string keyValue)
        {
            _keyName = keyName;
            _keyValue = keyValue;
        }

        public string GetDllPath()
        {
            RegistryView view = Environment.Is64BitProcess
                ? RegistryView.Registry64
                : RegistryView.Registry32;

            RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
            RegistryKey key = localKey.OpenSubKey(_keyName);
            // Returns null when the subkey or the value is missing, as well as when the value
            // itself is null.
            object pathValue = key?.GetValue(_keyValue);

            return pathValue?.ToString();
        }

        public IntPtr LoadLibrary(string mfaLibraryPath)
        {
            IntPtr mfaDllPtr;
            // A path that does not exist raises MfaApiFailure with SystemError and the path in the
            // message, instead of being passed to the native loader.
            if (File.Exists(mfaLibraryPath))
            {
                mfaDllPtr = ExternalCalls.NativeMethods.LoadLibrary(mfaLibraryPath);
            }
            else
            {
                throw new MfaApiFailure(String.Format(Resources.Exception_CouldNotFindMfaLibrary, mfaLibraryPath),
                    MfaReturnValue.SystemError);
            }

            return mfaDllPtr;
        }

        public bool UnloadLibrary(IntPtr mfaDllPtr)
        {
            return ExternalCalls.NativeMethods.FreeLibrary(mfaDllPtr);
        }
    }
}
