/*
 * Maps a REG_SZ text policy to a plain string, trimming surrounding whitespace in both directions.
 */
using NorteNor.Management.Policies.Schemas.v2;
using System;

namespace Brivovik.WMI.Provider.Policies.Authentication
{
    class MapRegTextAttribute : MapAttribute
    {
        public MapRegTextAttribute(string name)
            : base(name, "REG_SZ", "String")
        {
        }

        public override string ToExternal(PolicyType internalValue)
        {
            // A missing policy or null Data reads as null, not as an empty string.
            if (internalValue == null || internalValue.Data == null)
                return null;

            return internalValue.Data.Trim();
        }

        public override PolicyType ToInternal(string id, string externalValue)
        {
            // Only null is rejected; whitespace-only input is stored as empty Data.
            if (externalValue == null)
                return null;

            return new PolicyType
            {
                Id = id,
                Name = Name,
                Type = InternalType,
                Data = (externalValue ?? "").Trim()
            };
        }
    }
}
