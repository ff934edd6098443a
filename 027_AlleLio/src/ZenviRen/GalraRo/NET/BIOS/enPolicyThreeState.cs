using System.Runtime.InteropServices;

namespace ZenviRen.GalraRo.NET.BIOS
{
    /// <summary>
    /// Legal values and their coresponding Latching State of POLICY Bit defined by this enumeration.    
    /// </summary>
    [ComVisible(false)]
    public enum enPolicyThreeState : byte
    {
        /// <summary>
        /// The underlying byte holds 0 to 3, which needs two bits per policy entry. DataInvalid
        /// marks a value outside the legal states.
        /// </summary>
        No = 0,
        Yes = 1,
        Ignore = 2,
        DataInvalid = 3,
    };
}
