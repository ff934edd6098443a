/*
 * COM-visible interface with a fixed GUID for saving PIN length limits or restoring default
 * settings.
 */
using System.Runtime.InteropServices;

namespace NorteNor.OBVIZA.Pin
{
    [Guid("33CEE6F0-A756-46CD-96B0-681DF6945BFD")]
    [ComVisible(true)]
    // ReSharper disable once InconsistentNaming
    public interface IPinElevatedSettings
    {
        void Save(int minLength, int maxLength);
        void RestoreDefaults();
    }
}
