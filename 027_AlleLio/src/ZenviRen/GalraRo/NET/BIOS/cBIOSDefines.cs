using System.Runtime.InteropServices;

namespace ZenviRen.GalraRo.NET.BIOS
{
    /// <summary>
    /// Legal values used a intMemSize for method intcWritePTKGUIData and intcReadPTKGUIData    
    /// </summary>
    [ComVisible(false)]
    public enum enSizeIn : int
    {
        /// <summary>
        /// Zero is reserved as an unset size, so a buffer of length zero is never a valid request.
        /// </summary>
        eSIZE_0    = 0,  // Value has no meaning 
        eSIZE_4    = 4,
        eSIZE_64   = 64,   
        eSIZE_128  = 128,
        eSIZE_1024 = 1024,
        eSIZE_4096 = 4096,
    };

    /// <summary>
    /// Legal values of bits but as numbers
    /// USed to set the POLICY, POLMASK and AUTHORIZE GUID data
    /// </summary>
    [ComVisible(false)]
    public enum enBits : byte
    {
        /// <summary>
        /// Each member is a single bit mask, 1 shifted left by the bit number, for example eBit4 =
        /// 1 &lt;&lt; 4 = 0x10. Masks can be ORed together, so eBit0 | eBit2 gives 5.
        /// </summary>
        eBit0 = 1,
        eBit1 = 2,
        eBit2 = 4,
        eBit3 = 8,
        eBit4 = 0x10,
        eBit5 = 0x20,
        eBit6 = 0x40,
        eBit7 = 0x80
    };

    /// <summary>
    /// Legal values used a intMemSize for method intcWritePTKGUIData and intcReadPTKGUIData    
    /// </summary>
    [ComVisible(false)]
    public enum enSizeOut : int
    {
        /// <summary>
        /// Output sizes mirror the input sizes but have no 64-byte entry, so a 64-byte read has no
        /// matching output size.
        /// </summary>
        eSIZE_0     = 0,  // Value has no meaning 
        eSIZE_4     = 4  , 
        eSIZE_128   = 128,
        eSIZE_1024  = 1024,
        eSIZE_4096  = 4096,
    };
}
