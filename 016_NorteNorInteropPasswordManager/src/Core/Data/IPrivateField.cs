/*
 * A field with an integer Id that writes its changes into a ProfileJson.
 */
namespace NorteNor.Interop.PasswordManager.Core.Data
{
    internal interface IPrivateField
    {
        int Id { get; }
        void ApplyChanges(ProfileJson profile);
        bool ContainsId(string id);
    }
}
