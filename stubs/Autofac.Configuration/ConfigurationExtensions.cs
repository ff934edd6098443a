// Stand-in for Autofac.Configuration (outside code, not served): the registrar contract and the
// readers of a module entry ("type", "parameters", "properties") that 028's CustomModuleRegistrar calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Autofac.Core;
using Microsoft.Extensions.Configuration;

namespace Autofac.Configuration
{
    public interface IModuleRegistrar
    {
        void RegisterConfiguredModules(ContainerBuilder builder, IConfiguration configuration);
    }
}

namespace Autofac.Configuration.Core
{
    public static class ConfigurationExtensions
    {
        /// <summary>
        /// The type named by the key: an assembly-qualified name is looked up among the assemblies
        /// already loaded (none is loaded here), a plain name in the default assembly.
        /// </summary>
        public static Type GetType(this IConfiguration configuration, string key, Assembly defaultAssembly)
        {
            var typeName = configuration[key];
            var type = Type.GetType(typeName,
                           name => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => AssemblyName.ReferenceMatchesDefinition(name, a.GetName())),
                           (assembly, name, ignoreCase) => (assembly ?? defaultAssembly)?.GetType(name, false, ignoreCase),
                           false, true)
                       ?? defaultAssembly?.GetType(typeName, false, true);
            if (type == null) throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Type '{0}' was not found.", typeName));
            return type;
        }

        /// <summary>Constructor parameters by name, each value converted to the parameter's type.</summary>
        public static IEnumerable<Parameter> GetParameters(this IConfiguration configuration, string key)
        {
            return configuration.GetSection(key).GetChildren()
                .Select(p => new ConfiguredParameter(p.Key, p.Value, info => info.Name))
                .ToArray();
        }

        /// <summary>Property values by property name, each converted to the property's type.</summary>
        public static IEnumerable<Parameter> GetProperties(this IConfiguration configuration, string key)
        {
            return configuration.GetSection(key).GetChildren()
                .Select(p => new ConfiguredParameter(p.Key, p.Value, PropertyName))
                .ToArray();
        }

        private static string PropertyName(ParameterInfo info)
        {
            // A property is set through its setter, whose one parameter belongs to "set_Name".
            var setter = info.Member as MethodInfo;
            return setter != null && setter.IsSpecialName && setter.Name.StartsWith("set_", StringComparison.Ordinal)
                ? setter.Name.Substring(4)
                : null;
        }

        private class ConfiguredParameter : Parameter
        {
            private readonly string name;
            private readonly string value;
            private readonly Func<ParameterInfo, string> nameOf;

            public ConfiguredParameter(string name, string value, Func<ParameterInfo, string> nameOf)
            {
                this.name = name;
                this.value = value;
                this.nameOf = nameOf;
            }

            public override bool CanSupplyValue(ParameterInfo pi, IComponentContext context, out Func<object> valueProvider)
            {
                valueProvider = null;
                if (!string.Equals(nameOf(pi), name, StringComparison.OrdinalIgnoreCase)) return false;

                var type = pi.ParameterType;
                valueProvider = () => type == typeof(string) || value == null
                    ? value
                    : TypeDescriptor.GetConverter(type).ConvertFromString(null, CultureInfo.InvariantCulture, value);
                return true;
            }
        }
    }
}
