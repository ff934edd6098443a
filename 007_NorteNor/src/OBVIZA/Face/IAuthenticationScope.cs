/*
 * Contract for a disposable authentication session, as returned by
 * IFaceTokenProvider.GetAuthenticationScope. It is driven by Start and Stop and reports through
 * Completed, Progress and Error.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Windows;
using NorteNor.Interop;

namespace NorteNor.OBVIZA.Face {
    public interface IAuthenticationScope : IDisposable {
        event EventHandler Completed;
        event EventHandler<AcquisitionEventArgs> Progress;
        event EventHandler<ErrorEventArgs> Error;
        void Start();
        void Stop();
    }
}
