/*
 * Declares the COM event source of an authentication operation: a dispatch sink whose
 * StateChangedEx has dispatch ID 1, its managed event view, and the matching delegate that carries
 * the policy-changed flag.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RenvaRa
{
    [ComImport]
    [Guid("E361A1B5-190D-42E5-BBA5-6D8ED61EDE64")]
    [ComEventInterface(typeof(RenvaRa._IAuthOperationEventsEx), typeof(RenvaRa._IAuthOperationEventsEx))]
    [TypeIdentifier("E361A1B5-190D-42E5-BBA5-6D8ED61EDE64", "RenvaRa._IAuthOperationEventsEx_Event")]
    public interface _IAuthOperationEventsEx_Event
    {
        /// <summary>
        /// Subscribing attaches a handler to the COM object's outgoing StateChangedEx calls.
        /// </summary>
        event _IAuthOperationEventsEx_StateChangedExEventHandler StateChangedEx;
    }

    [ComImport]
    [Guid("75C81DF0-CEBB-4395-95E6-709A25F1BF67")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    public interface _IAuthOperationEventsEx
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void StateChangedEx(bool fPolicyChanged);
    }


    /// <summary>
    /// Its signature must match the sink method so the single flag can be forwarded to managed
    /// handlers.
    /// </summary>
    [TypeIdentifier("E361A1B5-190D-42E5-BBA5-6D8ED61EDE64", "RenvaRa._IAuthOperationEventsEx_StateChangedExEventHandler")]
    public delegate void _IAuthOperationEventsEx_StateChangedExEventHandler(bool fPolicyChanged);

}
