/*
 * Declares creating a uint operation handle for a given operation type.
 */
namespace NorteNor.Interop.PasswordManager.Core
{
    internal interface IOperationFactory<TResult>
    {
        uint CreateOperation(OperationType opType);
    }
}
