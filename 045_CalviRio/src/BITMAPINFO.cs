/*
 * Declares a struct holding the Windows bitmap header fields, followed by a color table of two
 * entries stored as separate byte fields, so the whole block can be marshaled as one bitmap
 * description.
 */
using System.Runtime.InteropServices;

namespace AlleLio.GalraRo
{
    /// <summary>
    /// Sequential layout keeps fields in their declared order, so reordering or inserting fields
    /// would break the native memory layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential), ComVisible(false)]
    public struct BITMAPINFO
    {
        public uint biSize;
        public int biWidth;
        public int biHeight;
        public short biPlanes;
        public short biBitCount;
        public uint biCompression;
        public uint biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public uint biClrUsed;
        public uint biClrImportant;
        /// <summary>
        /// Each color entry is stored in blue, green, red, reserved byte order.
        /// </summary>
        public byte blue0;
        public byte green0;
        public byte red0;
        public byte reserved0;
        public byte blue1;
        public byte green1;
        public byte red1;
        public byte reserved1;

    }
}
