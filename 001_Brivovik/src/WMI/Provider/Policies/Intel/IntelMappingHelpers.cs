/*
 * Converts property values between an internal object and an external string, driven by attributes
 * placed on the properties. MappingExtensions.Map pairs each PropertyInfo with its attribute, so a
 * caller can read the external type name and call ToExternal or ToInternal for that property.
 */
using NorteNor.Management.Policies.Schemas.v2;

namespace Brivovik.WMI.Provider.Policies.Intel
{
    using System;
    using System.Linq;
    using System.Collections.Generic;

    [AttributeUsage(AttributeTargets.Property)]
    internal abstract class MapAttribute : Attribute
    {
        public String ExternalType;

        public MapAttribute(String externalType)
        {
            this.ExternalType = externalType;
        }

        public abstract String ToExternal(Object internalValue);

        public abstract Object ToInternal(String externalValue);
    }

    internal class MapTextAttribute : MapAttribute
    {
        public MapTextAttribute()
            : base("String")
        {
        }

        public override string ToExternal(Object internalValue)
        {
            // A value that is not a string comes back as null, because the as cast fails.
            return internalValue as String;
        }

        public override Object ToInternal(string externalValue)
        {
            return externalValue;
        }
    }

    internal class MapBoolAttribute : MapAttribute
    {
        public MapBoolAttribute()
            : base("Boolean")
        {
        }

        public override string ToExternal(Object internalValue)
        {
            bool value;
            // Only a string that bool.TryParse accepts maps out, normalized by ToString, so "true"
            // gives "True"; anything else gives null.
            if (!(internalValue is String) || !bool.TryParse(internalValue as String, out value))
                return null;
            return value.ToString();
        }

        public override Object ToInternal(string externalValue)
        {
            bool value;
            // A valid input is returned as given, not normalized, so "TRUE" stays "TRUE"; an
            // invalid one yields null.
            if (!bool.TryParse(externalValue, out value))
                return null;
            return externalValue;
        }
    }

    internal static class MappingExtensions
    {
        public static IEnumerable<MappedProperty> Map(this IEnumerable<System.Reflection.PropertyInfo> properties)
        {
            foreach (var property in properties)
            {
                // Enumeration is deferred, and inherited attributes count. First throws
                // InvalidOperationException only when enumeration reaches a property with no
                // MapAttribute.
                yield return new MappedProperty() 
                    { 
                        Value = property, 
                        Map = property.GetCustomAttributes(typeof(MapAttribute), true).Cast<MapAttribute>().First()
                    };
            }
        }
    }

    internal class MappedProperty
    {
        public System.Reflection.PropertyInfo Value;
        public MapAttribute Map;
    }
}
