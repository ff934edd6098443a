/*
 * Declares a COM-visible interface, with a fixed GUID, exposing one parameterless reset call.
 */
using System;
using System.Runtime.InteropServices;

namespace NorteNor.OBVIZA.Management
{
    [ComVisible(true)]
    [Guid("531191CF-D436-43A0-BBDA-2FC7C51478DE")]
    public interface IResetSystemManager
    {
        void ResetSystem();
    }
}
