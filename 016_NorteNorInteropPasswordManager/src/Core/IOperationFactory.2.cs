/*
 * Asynchronously builds the operation that applies one OperationType to a given DataObject item.
 */
using NorteNor.Interop.PasswordManager.Core.Operations;
using System.Threading.Tasks;

namespace NorteNor.Interop.PasswordManager.Core
{
    internal interface IOperationFactory<in T> where T : DataObject
    {
        Task<IPasswordManagerOperation> GetOperation(T editItem, OperationType operationType);
    }
}
