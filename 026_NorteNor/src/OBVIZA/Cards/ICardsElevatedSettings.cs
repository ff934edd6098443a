/*
 * Declares a COM-visible interface with a fixed GUID. The settings screen calls it through an
 * elevated instance to save the lock-on-smart-card-removal choice or to restore defaults.
 */
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace NorteNor.OBVIZA.Cards
{
    [Guid("B536BD9E-72AB-429C-ADB8-A99AAA58E134")]
    [ComVisible(true)]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Save", Justification = "Required for COM.")]
    public interface ICardsElevatedSettings
    {
        void Save(bool lockOnSmartCardRemove);
        void RestoreDefaults();
    }
}
