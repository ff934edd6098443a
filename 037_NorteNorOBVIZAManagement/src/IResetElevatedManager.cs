/*
 * Declares the two elevated reset operations, exposed to COM under a fixed interface GUID.
 */
using System;
using System.Runtime.InteropServices;

namespace NorteNor.OBVIZA.Management
{
    [ComVisible(true)]
    [Guid("531191CF-D436-43A0-BBDA-2FC7C51478DE")]
    public interface IResetElevatedManager
    {
        void ResetIntelAuthenticate();
        void ResetBypassCounters();
    }
}
