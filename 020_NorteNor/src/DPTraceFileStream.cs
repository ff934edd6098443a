/*
 * A write-only file stream that turns each chunk written to it into a binary record: a four-byte
 * thread id, a one-byte kind taken from the chunk's first byte, a two-byte length, and a payload
 * of at most 400 bytes scrambled by EncryptData. An empty file first gets a plain-text header
 * describing the build, OS, machine and installed products. A file that already holds data gets an
 * 'N' session record instead. Each Write is preceded by date and time records, whose times come
 * from a stopwatch anchored at the first write.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace NorteNor
{
    internal sealed class DPTraceFileStream : FileStream
    {
        /// <summary>
        /// Wall-clock time taken at the first timestamped write; later times are this plus the
        /// stopwatch's elapsed time, so record times keep advancing steadily even if the system
        /// clock is changed.
        /// </summary>
        private DateTime startTime;
        private Stopwatch stopwatch;
        /// <summary>
        /// Starting at MinValue makes the first write always emit both a date and a time record.
        /// </summary>
        private DateTime lastTimeStamp = DateTime.MinValue;

        /// <summary>
        /// overwriteExistFile picks FileMode.Create, which truncates, or FileMode.Append;
        /// FileShare.ReadWrite lets other handles open the file while it is being written, and
        /// 0x3E8 is the buffer size in bytes.
        /// </summary>
        public DPTraceFileStream(string path, bool overwriteExistFile)
            : base(path, overwriteExistFile ? FileMode.Create : FileMode.Append, FileAccess.Write, FileShare.ReadWrite, 0x3E8)
        {
            // The header goes through WriteRawString, which calls base.Write and so skips framing,
            // timestamps and scrambling; the line holding only "." marks the end of the plain-text
            // part.
            if (Length == 0)
            {
                WriteRawString("trace3\r\n");
                var processExecutingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                var aboutFileInfo = new FileInfo(processExecutingAssembly.Location);
                WriteRawString(string.Format("Compiled: {0}\r\n", aboutFileInfo.LastWriteTime));
                WriteRawString(string.Format("OS: {0}\r\n", OSInfo.OSVersion));
                WriteRawString(string.Format("Service Pack: {0}\r\n", Environment.OSVersion.ServicePack));
                WriteRawString(string.Format("Machine name: {0}\r\n", Environment.MachineName));
                WriteRawString("Trace Ver: 3.0.1\r\n");
                var versionInfo = FileVersionInfo.GetVersionInfo(processExecutingAssembly.Location);
                WriteRawString(string.Format("FileVersion: {0}\r\n", versionInfo.FileVersion));
                WriteProductInfo();
                WriteRawString("Installation: NETWORK\r\n");
                WriteRawString(string.Format("{0}\r\n", DateTime.Now.ToString("MM\\/dd\\/yyyy HH\\:mm\\:ss.fff", System.Globalization.CultureInfo.InvariantCulture)));
                WriteRawString(".\r\n");
            }
            else
            {
                // Appending to existing data: the session line is framed like any record, so its
                // leading 'N' becomes the kind byte and the date follows as payload.
                Seek(0, SeekOrigin.End);
                var msgSession = string.Format("N{0}", DateTime.Now.ToString("MM-dd-yy", System.Globalization.CultureInfo.InvariantCulture));
                var bytesSession = System.Text.Encoding.UTF8.GetBytes(msgSession);
                WritePrefixedData(bytesSession, 0, bytesSession.Length);
            }
        }

        public override bool CanRead
        {
            get { return false; }
        }

        public override void Write(byte[] array, int offset, int count)
        {
            // The timestamp records must come before the data so that a reader sees the time
            // first; both go through WritePrefixedData.
            WriteTimeStamp();
            WritePrefixedData(array, offset, count);
        }

        public override void Close()
        {
            // The stopwatch stays null until the first timestamped write, so a stream that was
            // never written to has nothing to stop.
            if (stopwatch != null && stopwatch.IsRunning)
            {
                stopwatch.Stop();
            }

            base.Close();
        }

        private void WriteTimeStamp()
        {
            if (stopwatch == null)
            {
                startTime = DateTime.Now;
                stopwatch = new Stopwatch();
                stopwatch.Start();
            }

            // Example: with the first write at 10:00:00 and 2.5 s elapsed since, now is 10:00:02.5
            // on the start date, whatever the system clock says at that moment.
            var now = startTime + stopwatch.Elapsed;
            var culture = System.Globalization.CultureInfo.InvariantCulture;

            // A 't' record is emitted only when the calendar date changes, such as on the first
            // write or after midnight.
            if (now.Date != lastTimeStamp.Date)
            {
                var strDate = string.Format("t{0}", now.ToString("MM\\/dd\\/yy", culture));
                var bDate = System.Text.Encoding.Default.GetBytes(strDate);
                WritePrefixedData(bDate, 0, bDate.Length);
            }

            // With five fractional digits, two writes rarely share a time of day, so nearly every
            // write is preceded by a 'T' record.
            if (now.TimeOfDay != lastTimeStamp.TimeOfDay)
            {
                var strTime = string.Format("T{0}", now.ToString("HH\\:mm\\:ss.fffff", culture));
                var bTime = System.Text.Encoding.Default.GetBytes(strTime);
                WritePrefixedData(bTime, 0, bTime.Length);
            }

            lastTimeStamp = now;
        }

        /// <summary>
        /// Converts the string to UTF8 encoding and writes it to FileStream.
        /// </summary>
        /// <param name="value">String to write to stream.</param>
        private void WriteRawString(string value)
        {
            try
            {
                byte[] data = System.Text.Encoding.UTF8.GetBytes(value);
                base.Write(data, 0, data.Length);
            }
            catch
            {
                //Should not throw
            }
        }

        /// <summary>
        /// Writes ThreadId, Event kind
        /// </summary>
        /// <param name="array"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        private void WritePrefixedData(byte[] array, int offset, int count)
        {
            try
            {
                if (count == 0)
                    return;

                var threadId = Thread.CurrentThread.ManagedThreadId;
                // The first byte is sent as the kind and is not counted in the length. For
                // example, "UHello" is six bytes and gives kind 'U' with length 5, while a
                // 500-byte chunk is cut to a 400-byte payload and the rest is dropped.
                var len = (ushort)Math.Min(count - 1, 400);

                //SDK trace wiewer expects following header:
                //  threadId (4 Byte, little-endian)
                //  kindOfEvent (1 Byte)
                //  dataLength (2 Byte, little-endian, MAX length is 400)
                byte[] threadBytes = BitConverter.GetBytes(threadId);

                // base.Write is used so these pieces do not pass back through the overriding
                // Write, which would add timestamps and framing again.
                base.Write(threadBytes, 0, 4);
                base.Write(array, offset, 1);
                base.Write(BitConverter.GetBytes(len), 0, 2);
                // A one-byte chunk yields a header with length 0 and no payload.
                if (len > 0)
                {
                    var buffer = new byte[len];
                    Array.Copy(array, offset + 1, buffer, 0, len);
                    // EncryptData keeps the length unchanged, so exactly len bytes follow the
                    // header.
                    EncryptData(ref buffer);
                    base.Write(buffer, 0, len);
                }
            }
            catch
            {
                //Shouldn't throw
            }
        }

        private void WriteProductInfo()
        {
            try
            {
                // Each product subkey contributes one "Product:" line; the caption falls back to
                // the subkey name and the version to "(unknown version)" when those values are
                // absent.
                using (var rootKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\NorteNor\Products", false))
                {
                    if (rootKey == null)
                        return;

                    var subKeyNames = rootKey.GetSubKeyNames();
                    foreach (var subKeyName in subKeyNames)
                    {
                        using (var subKey = rootKey.OpenSubKey(subKeyName, false))
                        {
                            if (subKey == null)
                                continue;

                            // Values of any registry type are written in their text form; only I/O
                            // and security errors are caught here, so other errors pass up to the
                            // constructor.
                            var productName = Convert.ToString(subKey.GetValue("ProductCaption", subKeyName), System.Globalization.CultureInfo.InvariantCulture);
                            var versionNumber = Convert.ToString(subKey.GetValue("Version", "(unknown version)"), System.Globalization.CultureInfo.InvariantCulture);
                            WriteRawString(string.Format("Product: {0} {1}\r\n", productName, versionNumber));
                        }
                    }
                }
            }
            catch (System.IO.IOException)
            {
            }
            catch (System.Security.SecurityException)
            {
            }
        }

        /// <summary>
        /// Function converts 4 bytes from byte array into Int32.
        /// </summary>
        /// <param name="bytes">Byte array.</param>
        /// <param name="index">Index into byte array to convert 4 bytes.</param>
        /// <returns>Int32 number, converted from 4 bytes.</returns>
        private static int MakeInt32(byte[] bytes, int index)
        {
            // BitConverter reads the four bytes in the machine's byte order.
            return BitConverter.ToInt32(bytes, index);
        }


        /// <summary>
        /// Function encrypts passed buffer in place.
        /// </summary>
        /// <param name="buffer">Buffer to encrypt.</param>
        private static void EncryptData(ref byte[] buffer)
        {
            // The payload is handled in 8-byte blocks. For each block, a two-int state is put
            // through 32 mixing steps with the round words k, and the block is XORed with the
            // state's bytes. The state then restarts from that block's output bytes. The fixed
            // seeds in keyXor make equal inputs produce equal output, and the output has the same
            // length as the input.
            var key = new byte[] {
                        0x00, 0x00, 0x00, 0x00,
                        0x00, 0x00, 0x00, 0x00,
                        0x00, 0x00, 0x00, 0x00,
                        0x00, 0x00, 0x00, 0x00,
                        };

            byte[] chunk;
            var encBuffer = new byte[buffer.Length];
            var keyXor = new int[] { (int)0x35096523, (int)0x78688051 };
            var k = new int[4];
            uint delta = 0x9E3779B9;
            int len = buffer.Length;
            int count;
            int bufferOffset = 0;
            int encBufferOffset = 0;

            // The round words come from the key table, each XORed with a fixed constant, and stay
            // the same for every block.
            k[0] = MakeInt32(key, 0);
            k[1] = MakeInt32(key, 4);
            k[2] = MakeInt32(key, 8);
            k[3] = MakeInt32(key, 12);

            k[0] ^= (int)0x23650935;
            k[1] ^= (int)0x79642590;
            k[2] ^= (int)0x51806878;
            k[3] ^= unchecked((int)0x91341639);

            while (len > 0)
            {
                int y = keyXor[0];
                int z = keyXor[1];
                uint sum = 0;
                // Example: a 20-byte payload is handled as blocks of 8, 8 and 4 bytes.
                count = len > 8 ? 8 : len;

                //   32 iterations are 64 rounds of XXTEA codebook and it is equal 
                // to 128 rounds of original codebook for each 64 bits of data.
                for (int n = 32; n > 0; --n)
                {
                    sum += delta;
                    y += ((z << 4) + k[0]) ^ (z + (int)sum) ^ ((z >> 5) + k[1]);
                    z += ((y << 4) + k[2]) ^ (y + (int)sum) ^ ((y >> 5) + k[3]);
                }
                keyXor[0] = y;
                keyXor[1] = z;

                //      Instead of using a key directly we use additional xor. This fills the gap in weak keys.
                chunk = new byte[count];
                Array.Copy(buffer, bufferOffset, chunk, 0, count);
                var e = new System.Collections.BitArray(chunk);
                System.Collections.BitArray keyArray = null;
                // A tail shorter than 8 bytes is XORed with only the first count bytes of the
                // state's eight bytes; being the last block, it never feeds the state.
                if (count < 8)
                {
                    var tmp = new byte[8];
                    var tmpArray = new System.Collections.BitArray(keyXor);
                    tmpArray.CopyTo(tmp, 0);

                    var tmpBuffer = new byte[count];
                    Array.Copy(tmp, tmpBuffer, count);

                    keyArray = new System.Collections.BitArray(tmpBuffer);
                }
                else
                {
                    keyArray = new System.Collections.BitArray(keyXor);
                }
                var xor = e.Xor(keyArray);
                xor.CopyTo(encBuffer, encBufferOffset);


                // When more data follows, the state for the next block is the 8 bytes just
                // produced, so each block depends on the output of the one before it.
                if (len > count)
                {
                    //here we re-read keyXor because we changed it at the end of block
                    keyXor[0] = MakeInt32(encBuffer, encBufferOffset);
                    keyXor[1] = MakeInt32(encBuffer, encBufferOffset + 4);
                }
                len -= count;
                bufferOffset += count;
                encBufferOffset += count;
            }

            // The result is copied back into the caller's array, which is how the change is
            // returned through ref.
            encBuffer.CopyTo(buffer, 0);
        }
    }
}
