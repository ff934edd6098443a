/*
 * Contract for getting an enrollment scope, or authenticating, for a given user operation.
 */
namespace NorteNor.Interop.Bluetooth.IA
{
    public interface IBluetoothTokenProvider
    {
        IEnrollmentScope GetEnrollmentScope(IUserOperation userOperation);
        void Authenticate(IUserOperation userOperation);
    }
}
