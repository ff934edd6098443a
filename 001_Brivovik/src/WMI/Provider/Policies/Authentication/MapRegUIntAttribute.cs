/*
 * Maps a REG_DWORD policy, stored as hexadecimal text, to a decimal UInt32 string and back.
 */
using NorteNor.Management.Policies.Schemas.v2;
using System;
using System.Globalization;

namespace Brivovik.WMI.Provider.Policies.Authentication
{
    class MapRegUIntAttribute : MapAttribute
    {
        public MapRegUIntAttribute( string name) : base(name, "REG_DWORD", "UInt32")
        {
        }

        public override string ToExternal(PolicyType internalValue)
        {
            uint data;
            // Data is parsed as hex, so "1F" reads as 31; a null policy or non-hex Data gives
            // null.
            if (internalValue == null || 
                !uint.TryParse(internalValue.Data, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out data))
                return null;

            return data.ToString();            
        }

        public override PolicyType ToInternal(string id, string externalValue)
        {
            uint data;
            // Input must be decimal: "31" is stored as "1F", while negative, non-numeric or above
            // 4294967295 gives null.
            if (!uint.TryParse(externalValue, out data))
                return null;

            return new PolicyType
            {
                Id = id,
                Name = Name,
                Type = InternalType,
                Data = String.Format("{0:X}", data)

            };
        }
    }
}
