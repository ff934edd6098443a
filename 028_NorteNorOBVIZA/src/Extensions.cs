/*
 * Turns an encoded image held in a byte array into a WPF BitmapImage, rejecting null or empty
 * input before any decoding starts.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace NorteNor.OBVIZA
{
    public static class Extensions
    {
        #region Extensions methods

        public static BitmapImage ToImage(this byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            else if (data.Length == 0)
            {
                throw new ArgumentException("Argument 'data' is empty.");
            }

            BitmapImage image = new BitmapImage();

            using (MemoryStream stream = new MemoryStream(data))
            {
                image.BeginInit();
                image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                // OnLoad makes EndInit read the whole stream, so the image stays usable after the
                // using block disposes the MemoryStream.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }

            return image;
        }

        #endregion
    }
}
