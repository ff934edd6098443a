using NorteNor.Interop.Core;

namespace NorteNor.Interop.Bluetooth.IA
{
    partial class EnrollmentScope
    {
        /// <summary>The scope's validated operation: enrolling and deleting record its state here.</summary>
        readonly IUserOperationCore userOperationCore;
    }
}
