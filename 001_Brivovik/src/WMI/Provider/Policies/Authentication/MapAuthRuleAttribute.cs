/*
 * Converts an authentication rule between its stored form, a list of hexadecimal item strings, and
 * a comma-separated decimal string declared as UInt64[]. Unparsable items are dropped in both
 * directions, and an empty result becomes null.
 */
using NorteNor.Management.Policies.Schemas.v2;
using System;
using System.Globalization;
using System.Linq;


namespace Brivovik.WMI.Provider.Policies.Authentication
{
    class MapAuthRuleAttribute : MapAttribute
    {
        /// <summary>
        /// InternalType stays null, and ToInternal never reads it.
        /// </summary>
        public MapAuthRuleAttribute(string name)
            : base(name, null, "UInt64[]")
        {
        }

        public override string ToExternal(PolicyType internalValue)
        {
            // Only AuthenticationRule instances map; a plain PolicyType, or a rule without items,
            // yields null.
            AuthenticationRule rule = internalValue as AuthenticationRule;
            if (rule == null || rule.PolicyItems == null || rule.PolicyItems.Length == 0)
                return null;

            // Items are read as hex, so {"1A", null, "zz", "A"} keeps 26 and 10 and the result is
            // "26,10".
            var options = 
                rule.PolicyItems.Select
                    (
                        option =>
                        {
                            ulong data;
                            return
                                (option != null && ulong.TryParse(option, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out data))
                                    ? data.ToString()
                                    : null;
                        }
                    ).Where(option => !string.IsNullOrWhiteSpace(option));

            return options.Any() ? String.Join(",", options) : null;
        }

        public override PolicyType ToInternal(string id, string externalValue)
        {
            if (externalValue == null)
                return null;

            // Input splits on spaces, commas, semicolons, tabs and line breaks and parses as
            // decimal, so "26; 10" becomes items "1A" and "A"; non-numeric or out-of-range entries
            // are dropped.
            var options =
                externalValue.Split(" ,;\t\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                    .Select( option => { ulong data; return ulong.TryParse(option, out data) ? string.Format("{0:X}", data) : null;} )
                    .Where( option => ! string.IsNullOrWhiteSpace(option) );

            // The rule gets the caller's id but no Name or Type.
            return !options.Any()
                ? null
                : new AuthenticationRule
                {
                    Id = id,
                    PolicyItems = options.ToArray()
                };                
        }
    }
}
