using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using AlleLio.PTLog;
using ZenviRen.GalraRo.NET.BIOS;

namespace AlleLio.GalraRo
{
    /// <summary>
    /// Base class of the suite's objects: result code, process and platform queries, and the
    /// edition of the installed copy.
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class CPTObject
    {
        public const uint PT_SUCCESS = 0;

        /// <summary>
        /// True when the BIOS reports the AuthNext capability (its security keys are set).
        /// Any failure to reach the BIOS counts as false.
        /// </summary>
        public static bool AuthNextCapability
        {
            get
            {
                try
                {
                    return new CBiosWmi(false).bAuthNextSupported;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// A shipping copy runs on a platform whose BIOS answers the security interface in secure
        /// mode; on any other machine the copy is an evaluation copy.
        /// </summary>
        public static enPtCopy EvalCopy
        {
            get
            {
                try
                {
                    if (new CBiosWmi(false).TestBIOSSecureMode() == PT_SUCCESS)
                    {
                        return enPtCopy.ShippingCopy;
                    }
                }
                catch (Exception)
                {
                }
                return enPtCopy.EvaluationCopy;
            }
        }

        /// <summary>
        /// Text to put before the product name: empty for a shipping copy, else the edition name
        /// followed by sSeparator.
        /// </summary>
        public static string EvalPrefix(string sSeparator)
        {
            switch (EvalCopy)
            {
                case enPtCopy.ShippingCopy:
                    return string.Empty;
                case enPtCopy.InternalCopy:
                    return "Internal Copy" + sSeparator;
                default:
                    return "Evaluation Copy" + sSeparator;
            }
        }

        /// <summary>
        /// True when this process is one of the signed host executables.
        /// </summary>
        public static bool IsPtHostExe
        {
            get
            {
                string sExe = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
                return PTSignedFiles.PTHostExes.ContainsKey(sExe);
            }
        }

        public static bool Is32BitOs
        {
            get { return !Environment.Is64BitOperatingSystem; }
        }

        /// <summary>
        /// True when the process token holds the administrators group.
        /// </summary>
        public static bool IsProcessElevated
        {
            get
            {
                try
                {
                    return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public bool IsElevated
        {
            get { return IsProcessElevated; }
        }

        public bool IsNtDomainMember(CPTLog log)
        {
            try
            {
                return DomainMembership.IsSystemDomainMember();
            }
            catch (Exception e)
            {
                if (log != null)
                {
                    log.LogErrorMessage(GetType().ToString(), "IsNtDomainMember", ChpqException.GetMessages(e));
                }
                return false;
            }
        }

        /// <summary>
        /// Debug dump: writes aby as hex text to sFileName in the logging folder.
        /// </summary>
        public void DumpAby(byte[] aby, string sFileName)
        {
            string sLocation = string.Empty;
            CPTLog.SetLoggingLocation(ref sLocation);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; aby != null && i < aby.Length; i++)
            {
                sb.Append(aby[i].ToString("X2")).Append((i % 16 == 15) ? Environment.NewLine : " ");
            }
            File.WriteAllText(Path.Combine(sLocation, sFileName), sb.ToString());
        }

        /// <summary>
        /// The program's own assembly (the entry assembly, or this library when hosted natively).
        /// </summary>
        public CPTAssembly ProcessAssembly
        {
            get { return new CPTAssembly(Assembly.GetEntryAssembly() ?? typeof(CPTObject).Assembly); }
        }

        public Dictionary<Assembly, CPTAssembly> AllAssemblies
        {
            get
            {
                Dictionary<Assembly, CPTAssembly> all = new Dictionary<Assembly, CPTAssembly>();
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    all[assembly] = new CPTAssembly(assembly);
                }
                return all;
            }
        }
    }
}
