/*
 * Maps a date policy stored as REG_SZ text to a Date string, parsing with the invariant culture
 * and writing yyyy-MM-dd in both directions.
 */
using System;
using NorteNor.Management.Policies.Schemas.v2;
using System.Globalization;

namespace Brivovik.WMI.Provider.Policies.Authentication
{
    class MapRegDateAttribute : MapAttribute
    {
        public MapRegDateAttribute(string name)
            : base(name, "REG_SZ", "Date")
        {
        }

        public override string ToExternal(PolicyType internalValue)
        {
            DateTime date;
            // A null policy or unparsable Data yields null; any time part is dropped from the
            // result.
            if (internalValue == null ||
                !DateTime.TryParse(internalValue.Data, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date))
                return null;

            return date.ToString("yyyy-MM-dd");
        }

        public override PolicyType ToInternal(string id, string externalValue)
        {
            DateTime date;
            // A null or unparsable input gives null, so no policy is built.
            if (!DateTime.TryParse(externalValue, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date))
                return null;

            return new PolicyType
            {
                Id = id,
                Name = Name,
                Type = InternalType,
                Data = date.ToString("yyyy-MM-dd")
            };
        }

    }
}
