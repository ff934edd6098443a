/*
 * Tracks an original T value and whether the object is new, and builds a new T.
 */
namespace NorteNor.Interop.PasswordManager.Core.Data
{
    internal interface IPrivateObject<T>
    {
        bool IsNew { get; set; }
        T OriginalValue { get; set; }

        void Initialize(T originalValue);

        T ToNewJsonObject();
    }
}
