/*
 * Declares a disposable check that reports whether a named file's signature verifies.
 */
using System;

namespace NorteNor.OBVIZA
{
    internal interface ISignatureVerifier : IDisposable
    {
        bool VerifySignature(string fileName);
    }
}
