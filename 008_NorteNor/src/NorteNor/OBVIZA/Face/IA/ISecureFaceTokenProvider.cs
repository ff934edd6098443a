/*
 * Declares a face token provider contract that can also authenticate operations.
 */
using System;
using NorteNor.Interop;

namespace NorteNor.OBVIZA.Face.IA
{
    public interface ISecureFaceTokenProvider : IFaceTokenProvider
    {
        Boolean Authenticate(IUserOperation userOperation);
    }
}
