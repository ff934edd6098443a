/*
 * Reads the policy integer through SimplePolicy and turns its two lowest bits into a read-only
 * list of user types.
 */
using System.Collections.Generic;

namespace NorteNor.Interop.Core.Policy
{
    internal class SupportedUserTypesPolicy : SimplePolicy<int>
    {
        public SupportedUserTypesPolicy()
            : base("SupportedUserTypes", PolicyNames.PolicyKeysMapping["38F7350D-17F2-4FE0-84C8-61D47571ADA5"], PolicyEditRights.CanReadByUser | PolicyEditRights.CanReadByAdmin)
        { }

        public override object Read(PolicySource policySource)
        {
            object policyValue = base.Read(policySource);

            if (policyValue == null)
                return null;

            var result = new List<UserType>();
            // For example, 3 sets both bits and yields ActiveDirectoryUser then AltusUser; bits
            // above the second are ignored.
            if (((int)policyValue & 1) == 1)
                result.Add(UserType.ActiveDirectoryUser);

            if (((int)policyValue & 2) == 2)
                result.Add(UserType.AltusUser);

            // A value with neither bit set, such as 0 or 4, yields both types instead of an empty
            // list.
            if (result.Count == 0)
            {
                result.Add(UserType.ActiveDirectoryUser);
                result.Add(UserType.AltusUser);
            }

            return result.AsReadOnly();
        }
    }
}
