/*
 * Builds dependency injection modules from configuration, loading only assemblies that pass the
 * injected signature check. RegisterConfiguredModules first verifies and loads an optional default
 * assembly. It then resolves each entry under modules, instantiates it with its configured
 * parameters and properties, and defers each module's Configure to a builder callback.
 * ResolveAssembly and ResolveType plug into Type.GetType, so any assembly named in a type string
 * is looked up under defaultPath and checked before loading. Progress and failures go to the
 * PluginsLoading trace source, prefixed with fileName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autofac;
using Autofac.Builder;
using Autofac.Configuration;
using Autofac.Configuration.Core;
using Autofac.Core;
using Autofac.Core.Activators.Reflection;
using NorteNor;
using Microsoft.Extensions.Configuration;

namespace NorteNor.OBVIZA
{
    internal class CustomModuleRegistrar : IModuleRegistrar
    {
        /// <summary>
        /// Used only as a prefix in trace messages, to tell which configuration source a line came
        /// from.
        /// </summary>
        private readonly string fileName;
        /// <summary>
        /// Folder in which GetAssemblyPath resolves every assembly name to a .dll file.
        /// </summary>
        private readonly string defaultPath;
        private readonly ISignatureVerifier signatureVerifier;


        public CustomModuleRegistrar(string fileName, string defaultPath, ISignatureVerifier signatureVerifier)
        {
            this.fileName = fileName;
            this.defaultPath = defaultPath;
            this.signatureVerifier = signatureVerifier;
        }


        public void RegisterConfiguredModules(ContainerBuilder builder, IConfiguration configuration)
        {
            using var _ = DP.Trace.Hdr(this);

            if (builder == null) throw new ArgumentNullException(nameof(builder));
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));

            // Any exception below is logged and swallowed. Registration runs only after all
            // modules are created, so a failure while creating any module leaves the builder with
            // none of them.
            try
            {
                Assembly defaultAssembly = null;
                var defaultAssemblyName = configuration["defaultAssembly"];
                if (!string.IsNullOrWhiteSpace(defaultAssemblyName))
                {
                    // A default assembly that fails verification aborts the whole method, so no
                    // module from this configuration is registered.
                    if (!this.signatureVerifier.VerifySignature(GetAssemblyPath(defaultAssemblyName)))
                    {
                        DP.Trace.Message($"{fileName}: default assembly bad sign");
                        return;
                    }
                    defaultAssembly = Assembly.LoadFrom(GetAssemblyPath(defaultAssemblyName));
                }

                var modules = new List<IModule>();
                var moduleConfigurations = configuration.GetSection("modules").GetChildren();
                foreach (var moduleConfiguration in moduleConfigurations)
                {
                    var typeName = moduleConfiguration["type"];
                    DP.Trace.Message($"{fileName}: {typeName}: loading");

                    // Throwing is disabled, so unknown names or rejected assemblies give null.
                    // When the name has no assembly part, ResolveType receives a null assembly and
                    // also yields null, which sends the lookup to the default assembly.
                    var type = Type.GetType(typeName, ResolveAssembly, ResolveType, false);
                    // The default assembly search ignores case, while the resolver path passes
                    // ignoreCase false and is case-sensitive.
                    if (type == null && defaultAssembly != null) type = defaultAssembly.GetType(typeName, false, true);
                    if (type == null)
                    {
                        DP.Trace.Message($"{fileName}: {typeName}: not found or bad sign");
                        continue;
                    }
                    DP.Trace.Message($"{fileName}: {typeName}: loaded from {type.Assembly.Location}.");

                    DP.Trace.Message($"{fileName}: {typeName}: creating");
                    // The activator picks the constructor with the most parameters it can satisfy
                    // from the configured parameters and sets the configured properties on the new
                    // instance. It is disposed once the module exists.
                    using (var activator = new ReflectionActivator(
                        type,
                        new DefaultConstructorFinder(),
                        new MostParametersConstructorSelector(),
                        moduleConfiguration.GetParameters("parameters"),
                        moduleConfiguration.GetProperties("properties")))
                    {
                        // An empty container serves as the activation context, so constructor
                        // arguments can come only from configuration, not from other
                        // registrations. The cast throws if the type is not an IModule, and that
                        // lands in the catch below.
                        var module = (IModule)activator.ActivateInstance(new ContainerBuilder().Build(), Enumerable.Empty<Parameter>());
                        modules.Add(module);
                    }
                    DP.Trace.Message($"{fileName}: {typeName}: created");
                }

                foreach (var module in modules)
                {
                    var typeName = module.GetType().FullName;
                    // Configure runs later, when the builder builds the container, not now.
                    // typeName is captured per loop iteration, so each callback logs its own
                    // module.
                    builder.RegisterCallback(p =>
                    {
                        DP.Trace.Message($"{fileName}: {typeName}: configuring");
                        module.Configure(p);
                        DP.Trace.Message($"{fileName}: {typeName}: configured");
                    });
                }
            }
            catch (Exception ex)
            {
                DP.Trace.Message($"{fileName}: error {ex.Message}");
            }
        }

        
        private Assembly ResolveAssembly(AssemblyName assemblyName)
        {
            // Returning null for an unverified file makes Type.GetType give null, since throwing
            // is off. The caller then reports the name as not found or bad sign.
            var path = GetAssemblyPath(assemblyName.FullName);
            if (!this.signatureVerifier.VerifySignature(path)) return null;
            return Assembly.LoadFrom(path);
        }


        private static Type ResolveType(Assembly assembly, string type, bool ignoreCase)
        {
            return assembly?.GetType(type, false, ignoreCase);
        }


        /// <summary>
        /// Example: defaultPath C:\Plugins and name Foo give C:\Plugins\Foo.dll. The extension is
        /// appended after combining, so a name already ending in .dll gets a second one.
        /// </summary>
        private string GetAssemblyPath(string assemblyName)
        {
            return Path.Combine(this.defaultPath, assemblyName) + ".dll";
        }


        /// <summary>
        /// Holds the trace source shared by all registrar instances. The file listener is added
        /// once, in the static constructor, and only when tracing is enabled in its options.
        /// </summary>
        internal static class DP
        {
            public static readonly DPTraceSource Trace;

            static DP()
            {
                Trace = new DPTraceSource("PluginsLoading");
                if (Trace.Options.IsEnabled) Trace.Listeners.Add(new DPTraceTextWriterTraceListener("PluginsLoading"));
            }
        }
    }
}
