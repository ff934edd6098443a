using NorteNor.Interop.Core;

namespace NorteNor.OBVIZA.Face
{
    internal partial class AuthenticationScope
    {
        /// <summary>
        /// The operation being verified; the scope reports the verified face to it.
        /// </summary>
        private readonly IUserOperationCore userOperation;
    }
}
