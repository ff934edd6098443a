/*
 * Receives the chosen Profile, or a cancellation, from a profile selection.
 */
namespace NorteNor.Interop.PasswordManager.Core
{
    internal interface IProfileSelector
    {
        void SelectProfile(Profile profile);
        void CancelOperation();
    }
}
