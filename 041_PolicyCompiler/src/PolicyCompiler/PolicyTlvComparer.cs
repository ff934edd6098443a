/*
 * Works on TLV-encoded policy bytes through TlvDictionary, which splits a buffer into tag and
 * value entries. Compare checks tlvA against tlvB entry by entry at the top level. PrintTree
 * writes the whole tree to the console, reparsing every value as a nested TLV buffer and indenting
 * by depth. LogIndent is the only state the print methods share, and PrintTree resets it on each
 * public call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PolicyCompiler
{
    public class PolicyTlvComparer
    {
        /// <summary>
        /// Both buffers must be set before Compare, which parses them afresh on each call.
        /// </summary>
        public byte[] tlvA { get; set; }
        public byte[] tlvB { get; set; }

        public bool Compare()
        {
            return CompareTlv(tlvA, tlvB);
        }

        #region private

        private int LogIndent { get; set; }
        /// <summary>
        /// Bytes are cast straight to chars, so any value byte below 0x20 or from 0x7F to 0x9F
        /// suppresses the text. Bytes 41 42 give "   (AB)", and an empty value gives "   ()".
        /// </summary>
        private string PrintableValue(byte[] bytes)
        {
            // check if the buffer contains some control characters
            foreach (var c in bytes)
            {
                if ( char.IsControl((char)c) )
                {
                    return "";
                }
            }

            var s = Encoding.UTF8.GetString(bytes);
            return $"   ({s})";
        }

        private void LogMessage(TlvDictionary.TagValue tagVsValue)
        {
            // BitConverter writes hyphen-separated hex such as 0A-1B, which is shown as 0A,1B.
            var valString = BitConverter.ToString(tagVsValue.Value);
            valString = valString.Replace( "-", "," );
            var line = $"{tagVsValue.Tag}(0x{(int)tagVsValue.Tag:X}) Len={ tagVsValue.Value.Count() } {valString}";
            // Two dots per nesting level.
            var indent = LogIndent * 2;
            var printLine = new String('.', indent) + line + PrintableValue( tagVsValue.Value );
            LogMessage(printLine);
        }

        private void LogMessage(string msg)
        {
            Console.WriteLine(msg);
        }

        /// <summary>
        /// Recursively print TLV policy tree.
        /// </summary>
        public int PrintTree(byte[] tlv)
        {
            LogMessage("========================");
            LogMessage("TLV policy tree");
            LogMessage("========================");
            LogIndent = 0;
            var tlvDictionary = new TlvDictionary(tlv);
            LogMessage("========================");
            // Returns the number of entries printed at all depths.
            return PrintTree(tlvDictionary.TagValues);
        }

        private int PrintTree(List<TlvDictionary.TagValue> tlvDictionary)
        {
            if (tlvDictionary == null || tlvDictionary.Count == 0)
            {
                return 0;
            }
            
            var count = tlvDictionary.Count;
            LogIndent++;
            foreach (var tagValue in tlvDictionary)
            {
                LogMessage(tagValue);
                var subTlvDictionary = new TlvDictionary(tagValue.Value);
                // Every value is reparsed as TLV, and a value that yields no entries stops the
                // descent. With two top entries where the first holds three leaf entries, the
                // count is 2 + 3 = 5.
                count += PrintTree(subTlvDictionary.TagValues);
            }

            LogIndent--;
            return count;
        }

        /// <summary>
        /// Compare two tlv trees by their top-level fields, tags and values
        /// </summary>
        private bool CompareTlv(byte[] tlvA, byte[] tlvB)
        {
            var tagValuesA = new TlvDictionary(tlvA);
            var tagValuesB = new TlvDictionary(tlvB);

            // Verify both tlv A and B have same number of fields
            if (tagValuesA.TagValues.Count != tagValuesB.TagValues.Count)
            {
                // Only a count mismatch is written to the console; tag or value differences just
                // return false.
                Console.WriteLine("CompareTlv Tlv LenA={0} LenB={1}", tagValuesA.TagValues.Count, tagValuesB.TagValues.Count);
                return false;
            }

            for (var i = 0; i < tagValuesA.TagValues.Count; i++)
            {
                var a = tagValuesA.TagValues[i];
                var b = tagValuesB.TagValues[i];
                // Entries are compared by position, so the same entries in another order count as
                // different. Whole value bytes are compared, so nested differences show without
                // parsing deeper.
                if (!Equals(a.Tag, b.Tag) || !a.Value.SequenceEqual(b.Value))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

    }
}
