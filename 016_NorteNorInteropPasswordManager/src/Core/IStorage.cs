/*
 * Exposes stored DataObject items and an asynchronous LoadItems; out T allows covariant use.
 */
using System.Threading.Tasks;

namespace NorteNor.Interop.PasswordManager.Core
{
    internal interface IStorage<out T> where T : DataObject
    {
        IPasswordManagerCollection<T> Items { get; }
        Task LoadItems();
    }
}
