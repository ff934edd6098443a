/*
 * Implements the COM-visible reset contract by forwarding each call to a COM object created at run
 * time from a fixed class ID.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Autofac;
using NorteNor.DPForeign;
using NorteNor.Interop.OBVIZA.Contracts;
using NorteNor.Interop.Abstractions;
using NorteNor.Interop.Common.Contracts;
using NorteNor.Interop.OBVIZA;
using DPHPPTTrace;
using NorteNor.OBVIZA.Framework.Helpers;
using NorteNor.OBVIZA.Framework.ComponentModel;
using NorteNor.OBVIZA.Management.Helpers;

namespace NorteNor.OBVIZA.Management
{
    [ComVisible(true)]
    [Guid("63D5F12C-CE46-401A-9A33-E6D9040F3678")]
    public class ResetSystemManager : ElevationMonikerBase, IResetSystemManager
    {
        public void ResetSystem()
        {
            // Marshal.GetTypeFromCLSID gives a COM type for the class ID and
            // Activator.CreateInstance creates the object; the cast throws if the object lacks the
            // expected interface.
            var authEngine = (RenvaRa.AuthEngine)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("89E0E724-E8DB-4C86-8028-8488C0B431A4")));
            authEngine.ResetSystem();
        }
    }
}
