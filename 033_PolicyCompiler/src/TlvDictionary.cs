/*
 * Builds and parses a flat binary tag-length-value encoding for policy data. Each record is a
 * 2-byte tag from PolicyTlvTag, a 2-byte signed length and the value bytes, with numbers written
 * in the reverse of BitConverter's byte order, which is big-endian on a little-endian host. The
 * AddToDictionary overloads turn a typed value into bytes, frame it through TlvSerializer and
 * append the record to TlvData while growing Size. The byte[] constructor goes the other way,
 * splitting a buffer into TagValue records whose accessors reverse the bytes back to read numbers.
 * Parsing covers one level only, so each value stays as raw bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PolicyCompiler;


namespace PolicyCompiler
{
    /// <summary>
    /// One instance either accumulates records for writing or holds the records parsed from a
    /// buffer; the two constructors set different properties.
    /// </summary>
    [Serializable()]
    public class TlvDictionary
    {
        /// <summary>
        /// Running byte total behind Size, raised by 4 header bytes plus the value length on each
        /// append.
        /// </summary>
        public int _size;

        public TlvDictionary()
        { }

        /// <summary>
        /// Only TagValues is filled here, and it is null when the buffer is malformed or empty;
        /// TlvData and Size keep their defaults.
        /// </summary>
        public TlvDictionary(byte[] data)
        {
            TagValues = DeSerializeToTlvDictionaryWithTags(data);
        }

        public int Size
        {
            get { return _size; }
            private set { _size = value; }
        }

        /// <summary>
        /// Null until the first append; mergeArrays skips the null, so the first record simply
        /// becomes the whole buffer.
        /// </summary>
        public byte[] TlvData { get; private set; }

        public List<TagValue> TagValues { get; private set; }

        /// <summary>
        /// Inclusive range check, so any number between BASE and LAST_VALID_TAG passes, including
        /// values that no enum member names.
        /// </summary>
        private bool isValidTag(PolicyTlvTag tag)
        {
            if ((tag < PolicyTlvTag.BASE) || (tag > PolicyTlvTag.LAST_VALID_TAG))
                return false;
            else
                return true; 
        }

        /// <summary>
        /// Sums the non-null lengths first so the result is allocated once, then copies each array
        /// in list order; null entries add nothing.
        /// </summary>
        private byte[] mergeArrays(List<byte[]> arrays)
        {
            int size = 0, offset = 0;
            foreach (byte[] array in arrays)
            {
                if (array != null)
                {
                    size += array.Length;
                }
                else
                {
                    continue; 
                }
            }

            byte[] rv = new byte[size];
            foreach (byte[] array in arrays)
            {
                if (array != null)
                {
                    System.Buffer.BlockCopy(array, 0, rv, offset, array.Length);
                    offset += array.Length;
                }
            }
            return rv;
        }

        /// <summary>
        /// Returns a new array and leaves the input unchanged.
        /// </summary>
        public static Byte[] Reverse(Byte[] array)
        {
            var length = array.Length;
            var reversed = new Byte[length];
            for (var i = 0; i < length; i++)
            {
                reversed[i] = array[length - i - 1];
            }
            return reversed;
        }

        /// <summary>
        /// A null string encodes as an empty value, which still yields a record with length 0.
        /// </summary>
        private byte[] convertToByteArray(string value)
        {
            if (value == null)
                return new byte[0];
            else
                return Encoding.UTF8.GetBytes(value);
        }

        private byte[] convertToByteArray(int value)
        {
            return Reverse(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Values that fit in an int use 4 bytes, others 8: 5L becomes 00 00 00 05, while
        /// 4294967296L keeps all 8 bytes.
        /// </summary>
        private byte[] convertToByteArray(long value)
        {
            byte[] bytes = BitConverter.GetBytes(value);

            // Take(4) keeps the low-order bytes, since BitConverter output is taken here as least
            // significant first.
            if (Int32.MaxValue >= value && Int32.MinValue <= value)
            {
                return Reverse(bytes.Take(4).ToArray());
            }

            return Reverse(bytes);
        }

        private byte[] convertToByteArray(short value)
        {
            return Reverse(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Fixed 4-byte form, so true is 00 00 00 01 and ValueToBool reads the last byte.
        /// </summary>
        private byte[] convertToByteArray(bool value)
        {
            return new byte[] { 0, 0, 0, Convert.ToByte(value) };
        }
        
        /// <summary>
        /// Treats the input as a big-endian unsigned number: {01, 02} gives 258, and 4-byte FF FF
        /// FF FF gives 4294967295 rather than -1 because no sign is extended.
        /// </summary>
        public long convertToLong(byte[] value)
        {
            if (value == null || value.Length == 0)
                throw new Exception("Invalid byte to Long conversion");

            // With more than 8 bytes, the reversed array is read from its start, so only the last
            // 8 input bytes count.
            if (value.Length >= 8)
                value = Reverse(value);
            else
            {
                // Reverses the short input into the low end of a zeroed 8-byte buffer, leaving the
                // high bytes zero.
                byte[] newbytes = new byte[8];
                for (int i = 0; i < value.Length; i++)
                    newbytes[i] = value[value.Length - i - 1];
                value = newbytes;
            }

            return BitConverter.ToInt64(value, 0);
        }

        /// <summary>
        /// Writes tag and length as 2 bytes each; the length parameter is written as given and is
        /// not checked against value.Length.
        /// </summary>
        public Byte[] TlvSerializer(PolicyTlvTag tag, short length, byte[] value)
        {
            List<byte[]> buffsArray = new List<byte[]>();
            byte[] tagData = convertToByteArray((short)tag);
            byte[] lengthData = convertToByteArray(length);

            buffsArray.Add(tagData);
            buffsArray.Add(lengthData);
            buffsArray.Add(value);

            return mergeArrays(buffsArray);
        }

        /// <summary>
        /// Size grows by the real value length, not by the length argument, so the two can differ
        /// if a caller passes a mismatched length.
        /// </summary>
        public void AddToDictionary(PolicyTlvTag tag, short length, byte[] value)
        {
            _size += 4 + value.Length;

            byte[] newPair = TlvSerializer(tag, length, value);
            List<byte[]>buffsArray = new List<byte[]>();
            // Existing buffer goes first so records keep the order they were added in; each append
            // copies the whole buffer.
            buffsArray.Add(TlvData);
            buffsArray.Add(newPair);
            TlvData = mergeArrays(buffsArray);
        }

        /// <summary>
        /// A null array adds no record at all, unlike a null string.
        /// </summary>
        public void AddToDictionary(PolicyTlvTag tag, byte[] value)
        {
            if (value != null)
            {
                // Convert.ToInt16 throws OverflowException for values longer than 32767 bytes, so
                // no partial record is appended.
                AddToDictionary(tag, Convert.ToInt16(value.Length), value);
            }
        }

        public void AddToDictionary(PolicyTlvTag tag, string value)
        {
            AddToDictionary(tag, convertToByteArray(value));
        }

        public void AddToDictionary(PolicyTlvTag tag, long value)
        {
            AddToDictionary(tag, convertToByteArray(value));
        }

        public void AddToDictionary(PolicyTlvTag tag, short value)
        {
            AddToDictionary(tag, convertToByteArray(value));
        }
       
        public void AddToDictionary(PolicyTlvTag tag, int value)
        {
            AddToDictionary(tag, convertToByteArray(value));
        }

        public void AddToDictionary(PolicyTlvTag tag, bool value)
        {
            AddToDictionary(tag, convertToByteArray(value));
        }

        /// <summary>
        /// Reads records back to back from index until it lands exactly on the end of the buffer;
        /// any bad header or overrun returns null for the whole buffer instead of a partial list.
        /// </summary>
        private List<TagValue> DeSerializeToTlvDictionaryWithTags(byte[] tlvData, int index = 0)
        {
            List<TagValue> tagTree = new List<TagValue>();

            bool finished = false;
            while (finished != true)
            {
                //calc remainding bytes in buffer

                int remainingBytes = tlvData.Length - index - 4;
                //if ledd than header size, then problem
                if (remainingBytes < 0)
                {
                    return null;
                }

                // Tag bytes are reversed before BitConverter reads them, mirroring how
                // TlvSerializer wrote them.
                PolicyTlvTag tag = (PolicyTlvTag)BitConverter.ToInt16(Reverse(new[] { tlvData[index], tlvData[index + 1] }), 0);
                if (!isValidTag(tag))
                    return null;
                short length = BitConverter.ToInt16(Reverse(new[] { tlvData[index + 2], tlvData[index + 3] }), 0);

                // Rejects a negative length, which a length bit pattern of 0x8000 or above yields,
                // and any length longer than the bytes left.
                remainingBytes = tlvData.Length - index - 4 - length;
                if (length < 0 || remainingBytes < 0)
                {
                    return null;
                }

                byte[] value = new byte[length];
                int valIndex = 0;
                index += 4;
                for (int i = index; i < index + length; i++)
                {
                    value[valIndex] = tlvData[i];
                    valIndex++;
                }

                tagTree.Add(new TagValue(tag, value));
                index += value.Length;
                // Only an exact match ends the loop; leftover bytes shorter than a header make the
                // next pass return null.
                if (index == tlvData.Length)
                    finished = true;
            }
            return tagTree;
        }

        /// <summary>
        /// Holds one parsed record; the ValueTo methods return false, 0 or an empty string for a
        /// null or empty value.
        /// </summary>
        public class TagValue
        {
            public PolicyTlvTag Tag { get; set; }
            public byte[] Value { get; set; }

            public TagValue(PolicyTlvTag tag, byte[] value)
            {
                Tag = tag;
                Value = value;
            }

            /// <summary>
            /// After reversing, BitConverter reads the first byte, which is the last byte of Value,
            /// so 00 00 00 01 is true.
            /// </summary>
            public bool ValueToBool()
            {
                if (Value == null || Value.Length == 0)
                    return false;
                return BitConverter.ToBoolean(Reverse(Value), 0);
            }

            /// <summary>
            /// Reads the last 2 bytes of Value as a big-endian short; a 1-byte value makes
            /// BitConverter throw.
            /// </summary>
            public short ValueToInt16()
            {
                if (Value == null || Value.Length == 0)
                    return 0;
                return BitConverter.ToInt16(Reverse(Value), 0);
            }

            /// <summary>
            /// Reads the last 4 bytes, so an 8-byte value gives its low 32 bits and a value shorter
            /// than 4 bytes throws.
            /// </summary>
            public int ValueToInt()
            {
                if (Value == null || Value.Length == 0)
                    return 0;
                return BitConverter.ToInt32(Reverse(Value), 0);
            }

            public string ValueToString()
            {
                if (Value == null || Value.Length == 0)
                    return "";
                return Encoding.UTF8.GetString(Value);
            }
            /// <summary>
            /// Same byte reading as ValueToInt, but all 32 bits are taken as unsigned.
            /// </summary>
            public uint ValueToUInt()
            {
                if (Value == null || Value.Length == 0)
                    return 0;
                return BitConverter.ToUInt32(Reverse(Value), 0);
            }
        }
    }

    /// <summary>
    /// Numbers written as the 2-byte tag of each record; parsing accepts a tag only inside the
    /// range that BASE and LAST_VALID_TAG bound.
    /// </summary>
    public enum PolicyTlvTag
    {
        BASE = 31616,
        POLICY_ID = 31617,
        POLICY_VERSION = 31618,
        SPEC_VERSION = 31619,
        POLICY_DATE = 31620,
        POLICY_DEFINITION = 31621,
        POLICY_DECLERATION = 31622,

        PARAMETER_NAME = 31623,
        PARAMETER_ISENROLLMENT = 31624,
        PARAMETER_TYPE = 31625,
        PARAMETER_DEFAULT = 31626,
        PARAMETER_MAX = 31627,
        PARAMETER_MIN = 31628,

        FACTOR_DEFINITION_NAME = 31629,
        FACTOR_DEFINITION_UI = 31630,
        FACTOR_DEFINITION_ISCONTINUOUS = 31631,
        FACTOR_DEFINITION_ISHARDENED = 31632,
        FACTOR_PARAMETERS = 31633,

        ACTION_DEFINITION_NAME = 31634,
        ACTION_POLICY_ID = 31635,

        POLICY_ACTIONS = 31636,
        POLICY_FACTORS = 31637,

        PARAMETER_INSTANCE_NAME = 31638,
        PARAMETER_INSTANCE_VALUE = 31639,

        FACTOR_INSTANCE_NAME = 31640,
        FACTOR_INSTANCE_CONDITION = 31641,
        FACTOR_INSTANCE_PARAMS = 31642,

        CONTINUOUS_ISFORCE=31643,
        CONTINUOUS_DISCONNECT=31644,
        CONTINUOUS_RECONNECT=31645,

        FACTORSET_INSTANCES=31646,
        FACTORSET_CONTINUOUS = 31647,
        POLICY_INSTANCE_ID = 31648,
        POLICY_INSTANCE_FACTORS = 31649,
        FACTOR_DECLARATION_NAME = 31650,
        FACTOR_DECLARATION_DEFNAME = 31651,
        FACTOR_DECLARATION_PARAMS = 31652,
        POLICY_DECLARATION_DECS = 31653,
        POLICY_DECLARATION_INSTANCES = 31654,
        FACTOR_DEFINITION_TYPE = 31655,
        FORMAT_VERSION = 31656,
        MINIMAL_FORMAT_VERSION = 31657,

        POLICY_SYSTEM_SETTINGS = 31658,
        POLICY_SYSTEM_SETTING = 31659,
        POLICY_SYSTEM_SETTING_KEY = 31660,
        POLICY_SYSTEM_SETTING_VALUE = 31661,

        /// <summary>
        /// The numbers skip ahead here, yet the skipped values still pass isValidTag because it
        /// only checks the range.
        /// </summary>
        ACTION_DEFINITION_AUTHENTICATION_CACHING_TIME = 31672,
        ACTION_DEFINITION_CERTIFICATE_TEMPLATE_NAME = 31673,
        ACTION_DEFINITION_OID = 31674,
        ACTION_DEFINITION_CA_URL = 31675,
        ACTION_DEFINITION_ATTENDED_ENROLLMENT = 31676,
        ACTION_DEFINITION_DESCRIPTION = 31677,
        ACTION_DEFINITION_DISPLAY_NAME = 31678,
        ACTION_DEFINITION_IS_MANAGED = 31679,
        ACTION_DEFINITION_WEB_SERVER = 31680,

        POLICY_SCEHMA_MAJOR_VERSION = 31696,
        POLICY_SCEHMA_MINOR_VERSION = 31697,

        /// <summary>
        /// Alias for the highest member, so the range check in isValidTag must move with any tag
        /// added above it.
        /// </summary>
        LAST_VALID_TAG = POLICY_SCEHMA_MINOR_VERSION
    }
}
