/*
 * Maps a REG_SZ text item of the client settings document to a trimmed string and back, over
 * ItemType instead of PolicyType.
 */
using NorteNor.Management.Policies.Schemas.v2;
using System;

namespace Brivovik.WMI.Provider.Policies.WgClient
{
    class MapRegTextAttribute : MapAttribute
    {
        /// <summary>
        /// "Policies" is passed ahead of the value name, matching the name of the group that
        /// WgClient_Data adds when missing.
        /// </summary>
        public MapRegTextAttribute(string name)
            : base("Policies", name, "REG_SZ", "String")
        {
        }

        public override string ToExternal(ItemType internalValue)
        {
            if (internalValue == null || internalValue.Data == null)
                return null;

            return internalValue.Data.Trim();
        }

        public override ItemType ToInternal(string id, string externalValue)
        {
            // Only null is rejected; blank input is stored as empty Data.
            if (externalValue == null)
                return null;

            return new ItemType
            {
                Id = id,
                Name = Name,
                Type = InternalType,
                Data =  (externalValue ?? "").Trim()
            };
        }
    }
}
