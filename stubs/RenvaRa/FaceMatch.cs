// Stand-in for the RenvaRa type library's asynchronous token match (the face sign-in of 007), its
// callbacks, and the operation id the face token provider enrolls under. There is no Windows
// Hello here: the match asks the Winbio.dll stand-in (stubs/Winbio) to verify the operation's user
// on a face unit, reports each rejected capture as progress, and hands a match to the DPFPApi
// stand-in, which verifies the face token of the operation.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;

namespace RenvaRa
{
    /// <summary>The end of an asynchronous call: its HRESULT and output.</summary>
    public interface ITokenDataAsyncCallback
    {
        void Invoke(int Result, uint OutSize, ref byte OutData, object pState);
    }

    /// <summary>Progress of an asynchronous call; a callback object may implement it beside the other.</summary>
    public interface ITokenProgressAsyncCallback
    {
        void Invoke(int ProgressCode, int Result, uint OutSize, ref byte OutData, object pState);
    }

    /// <summary>The API an operation id is asked for.</summary>
    public enum _OperationIdType
    {
        DPFPApi
    }

    public partial class DPUserOperation
    {
        private const int FacialFeatures = 2, SystemPool = 1, SidIdentity = 3, AnySubtype = 0xFF, ProgressCode = 1;
        private const int WINBIO_E_BAD_CAPTURE = unchecked((int)0x80098008);
        private static readonly Guid FaceToken = new Guid("BB586688-C793-40A1-8394-D146D7BD1B47");
        private static int lastCookie;
        private readonly Dictionary<uint, CancellationTokenSource> matches = new Dictionary<uint, CancellationTokenSource>();

        [DllImport("Winbio.dll")] private static extern int WinBioOpenSession(int factor, int pool, int flags, IntPtr units, int unitCount, IntPtr database, out IntPtr session);
        [DllImport("Winbio.dll")] private static extern int WinBioVerify(IntPtr session, byte[] identity, int subFactor, out int unitId, out byte match, out int rejectDetail);
        [DllImport("Winbio.dll")] private static extern int WinBioCloseSession(IntPtr session);
        [DllImport("DPFPApi.dll")] private static extern int DPFPTokenAuthenticate(ref Guid tokenId, uint operation, int size, [MarshalAs(UnmanagedType.LPWStr)] string sid, out int outSize, out IntPtr outData);

        public uint GetOperationId(_OperationIdType IdType)
        {
            return Operation;
        }

        /// <summary>
        /// Verifies the operation's user on a face unit until a capture is good; the callback
        /// gets each rejected capture (when it takes progress) and then the result.
        /// </summary>
        public void MatchTokenAsyncEx(uint Action, uint InSize, ref byte InData, ITokenDataAsyncCallback Callback, object State, out uint Cookie)
        {
            var sid = Native.Translate(UserName.UserName, DomainSamName, 8);
            var cancellation = new CancellationTokenSource();
            Cookie = (uint)Interlocked.Increment(ref lastCookie);
            lock (matches)
                matches.Add(Cookie, cancellation);
            new Thread(() => Match(sid, Callback, State, cancellation.Token)) { IsBackground = true }.Start();
        }

        public void DestroyAsyncOperation(uint Cookie)
        {
            lock (matches)
            {
                CancellationTokenSource cancellation;
                if (matches.TryGetValue(Cookie, out cancellation))
                    cancellation.Cancel();
                matches.Remove(Cookie);
            }
        }

        private void Match(string sid, ITokenDataAsyncCallback callback, object state, CancellationToken cancelled)
        {
            // WINBIO_IDENTITY of type SID: the type, the SID's size, then the SID.
            var identity = new byte[76];
            var binary = new byte[new SecurityIdentifier(sid).BinaryLength];
            new SecurityIdentifier(sid).GetBinaryForm(binary, 0);
            BitConverter.GetBytes(SidIdentity).CopyTo(identity, 0);
            BitConverter.GetBytes(binary.Length).CopyTo(identity, 4);
            binary.CopyTo(identity, 8);
            byte none = 0;
            IntPtr session;
            var result = WinBioOpenSession(FacialFeatures, SystemPool, 0, IntPtr.Zero, 0, IntPtr.Zero, out session);
            while (result >= 0 && !cancelled.IsCancellationRequested)
            {
                int unit, rejectDetail;
                byte match;
                result = WinBioVerify(session, identity, AnySubtype, out unit, out match, out rejectDetail);
                if (result != WINBIO_E_BAD_CAPTURE || cancelled.IsCancellationRequested)
                    break;
                (callback as ITokenProgressAsyncCallback)?.Invoke(ProgressCode, rejectDetail, 0, ref none, state);
                result = 0;
            }
            WinBioCloseSession(session);
            if (cancelled.IsCancellationRequested)
                return;
            if (result >= 0)
            {
                int outSize;
                IntPtr outData;
                var token = FaceToken;
                result = DPFPTokenAuthenticate(ref token, Operation, (sid.Length + 1) * 2, sid, out outSize, out outData);
            }
            callback.Invoke(result, 0, ref none, state);
        }
    }
}
