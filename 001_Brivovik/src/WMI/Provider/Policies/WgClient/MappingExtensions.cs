/*
 * Pairs each property with the first MapAttribute of this namespace found on it, inherited ones
 * included. Pairs are built lazily, and a property without the attribute throws
 * InvalidOperationException when enumeration reaches it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Brivovik.WMI.Provider.Policies.WgClient
{
    class MappedProperty
    { 
        public PropertyInfo Value;
	    public MapAttribute Map;
    }
    static class MappingExtensions
    {
        public static IEnumerable<MappedProperty> Map(this IEnumerable<PropertyInfo> properties)
        {
            foreach(var i in properties) 
            {
                yield return 
                new MappedProperty
                {
                    Value = i,
                    Map = ((IEnumerable)i.GetCustomAttributes (typeof(MapAttribute), true)).Cast<MapAttribute>().First()
                };
            }
        }
    }
}
