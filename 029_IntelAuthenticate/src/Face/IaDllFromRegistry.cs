using System;
using System.IO;
using Microsoft.Win32;
using Intel.Authenticate.Face.ExternalCalls;
using Intel.Authenticate.Face.Helpers;
using Intel.Authenticate.Properties;

namespace Intel.Authenticate.Face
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
        /// <summary>
        /// Returns null when the key is missing, or when the key exists but has no such value.
        /// </summary>
        public string GetDllPath()
        {
            // Matches the registry view to the process bitness, so a 32-bit process reads the
            // 32-bit view and gets the path of a library it can load.
            RegistryView target = Environment.Is64BitProcess ? RegistryView.Registry64 : RegistryView.Registry32;

            using (RegistryKey mfaRegKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, target))
            {
                using (RegistryKey key = mfaRegKey.OpenSubKey(_keyName))
                {
                    if (key != null)
                    {
                        return key.GetValue(_keyValue)?.ToString();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }
        /// <summary>
        /// A null or nonexistent path fails File.Exists and throws MfaApiFailure with SystemError.
        /// Otherwise this returns whatever module handle NativeMethods.LoadLibrary gives.
        /// </summary>
        public IntPtr LoadLibrary(string mfaLibraryPath)
        {
            IntPtr mfaDllPtr;
            if (File.Exists(mfaLibraryPath))
            {
                mfaDllPtr = NativeMethods.LoadLibrary(mfaLibraryPath);
            }
            else
            {
                throw new MfaApiFailure(string.Format(Resources.Exception_CouldNotFindMfaLibrary, mfaLibraryPath), MfaReturnValue.SystemError);
            }
            return mfaDllPtr;
        }

        /// <summary>
        /// Pass the handle from LoadLibrary; returns the FreeLibrary result.
        /// </summary>
        public bool UnloadLibrary(IntPtr mfaDllPtr)
        {
            return NativeMethods.FreeLibrary(mfaDllPtr);
        }
    }
}
