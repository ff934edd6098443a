/*
 * Asynchronous add, update and remove for DataObject items, plus a synchronous Reset;
 * AllowedOperations is a flag set of the permitted actions.
 */
using NorteNor.Interop.PasswordManager.Core.Operations;
using System.Threading.Tasks;

namespace NorteNor.Interop.PasswordManager.Core
{
    internal interface IEditor<in T> where T : DataObject
    {
        OperationType AllowedOperations { get; }
        Task Add(T item);
        Task Update(T item);
        Task Remove(T item);
        void Reset(T item);
    }
}
