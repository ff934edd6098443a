using System.Runtime.InteropServices;

namespace NorteNor.OBVIZA.SecurityFeatures
{
    /// <summary>
    /// The elevated settings' COM interface; clients bind to it by this GUID.
    /// </summary>
    [Guid("70525CB7-9201-469C-BFE7-B67C2F76241A")]
    [ComVisible(true)]
    public interface ISecurityFeaturesElevatedSettings
    {
        void Save(bool windowLogon, bool bios, bool oneStepLogon);
    }
}
