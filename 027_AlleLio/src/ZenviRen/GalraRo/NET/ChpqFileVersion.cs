using System;
using System.IO;
using System.Diagnostics;
using System.Text;

namespace ZenviRen.GalraRo.NET
{
    /// <summary>
    /// Encapsulates the capability for the consumer
    /// to request the version from a file.
    /// </summary>
    public class ChpqFileVersion
    {
        /// <summary>
        /// Returns the file version in the following format
        /// {xx(FileMajorPart)}.{xx(FileMinorPart)}.{xx(FileBuildPart)}.{xxxx(FilePrivatePart)}
        /// </summary>
        /// <param name="strFileName">The file name.</param>
        /// <returns>A string holding the version in {xx(FileMajorPart)}.{xx(FileMinorPart)}.{xx(FileBuildPart)}.{xxxx(FilePrivatePart)} format.</returns>
        public string hpqGetVersion(String strFileName)
        {
            // When the file does not exist, the literal text "null" is returned, not a null
            // reference.
            string sVersion = "null";
            if (File.Exists(strFileName))
            {
                FileVersionInfo oVersionInfo = FileVersionInfo.GetVersionInfo(strFileName);
                sVersion = oVersionInfo.FileMajorPart.ToString("00") + "." + oVersionInfo.FileMinorPart.ToString("00") + "." + oVersionInfo.FileBuildPart.ToString("00") + "." + oVersionInfo.FilePrivatePart.ToString("0000");
            }
            return sVersion;
        }

        /// <summary>
        /// Returns the display version of a file.
        /// </summary>
        /// <param name="strFileName">The file name.</param>
        public string hpqGetDisplayVersion(String strFileName)
        {
            String sVersion = "null";
            if (File.Exists(strFileName))
            {
                FileVersionInfo sVersionInfo = FileVersionInfo.GetVersionInfo(strFileName);
                // A display version exists only when the build part is between 1 and 26, since it
                // is shown as one capital letter.
                if ((sVersionInfo.FileBuildPart > 0) && (sVersionInfo.FileBuildPart < 27))
                {
                    Encoding en1 = System.Text.Encoding.ASCII;
                    byte[] ba1 = new byte[1];
                    // Adding 64 maps build 1 to 'A' and build 26 to 'Z'; for example 3.10 build 2
                    // private 5 gives "3.10 B5".
                    ba1.SetValue((byte)(sVersionInfo.FileBuildPart + 64), 0);
                    sVersion = string.Format("{0}.{1} {2}{3}", sVersionInfo.FileMajorPart.ToString(), sVersionInfo.FileMinorPart.ToString("00"), en1.GetString(ba1), sVersionInfo.FilePrivatePart.ToString("0"));
                }
                else
                {
                    // Build parts of 0 or above 26 give "null", the same as a missing file.
                    sVersion = "null";
                }
            }
            return sVersion;
        }
    }
}
