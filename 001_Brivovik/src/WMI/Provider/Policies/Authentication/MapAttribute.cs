/*
 * Base attribute for properties that map one policy value between its stored PolicyType form and a
 * string form. Subclasses supply both conversions, and the two type labels set here describe each
 * side.
 */
using System;

using NorteNor.Management.Policies.Schemas.v2;

namespace Brivovik.WMI.Provider.Policies.Authentication
{
    [AttributeUsage(AttributeTargets.Property)]
    abstract class MapAttribute : Attribute
    {
        public string Name;
        public string InternalType;
        public string ExternalType;
        public MapAttribute(string name, string internalType, string externalType)
        {
            Name = name;
            InternalType = internalType;
            ExternalType = externalType;
        }

        public abstract string ToExternal(PolicyType internalValue);
        public abstract PolicyType ToInternal(string id, string externalValue);
    }
}
