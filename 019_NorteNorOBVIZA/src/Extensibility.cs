using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;
using Autofac.Builder;
using Caliburn.Micro;
using NorteNor.Interop;

namespace NorteNor.OBVIZA
{
    /// <summary>
    /// A part that a module adds to the application: a page, tile, menu item or header item. Its
    /// place is given by the metadata of its registration (Id, ParentId, Order).
    /// </summary>
    public interface IExtension
    {
    }

    /// <summary>The extension id, the id of its parent and its order among the parent's children.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ExtensionAttribute : Attribute
    {
        public ExtensionAttribute(string id, string parentId)
        {
            Id = id;
            ParentId = parentId;
        }

        public string Id { get; }

        public string ParentId { get; }

        public int Order { get; set; }

        /// <summary>The attribute on T, or null when T carries none.</summary>
        public static ExtensionAttribute GetExtensionAttribute<T>()
        {
            return typeof(T).GetCustomAttributes(typeof(ExtensionAttribute), false).OfType<ExtensionAttribute>().FirstOrDefault();
        }

    }

    /// <summary>
    /// The metadata view of an extension registration; keys that a registration did not set keep
    /// their defaults.
    /// </summary>
    public class CredentialExtensionMetadata
    {
        public CredentialExtensionMetadata(IDictionary<string, object> metadata)
        {
            if (metadata.TryGetValue(nameof(Id), out var value)) Id = (string)value;
            if (metadata.TryGetValue(nameof(ParentId), out value)) ParentId = (string)value;
            if (metadata.TryGetValue(nameof(Order), out value)) Order = (int)value;
            if (metadata.TryGetValue(nameof(NavigateToExtensionId), out value)) NavigateToExtensionId = (string)value;
            if (metadata.TryGetValue(nameof(CredentialTypes), out value)) CredentialTypes = (CredentialTypes)value;
        }

        public string Id { get; }

        public string ParentId { get; }

        public int Order { get; }

        /// <summary>The page that the extension opens (menu items and tiles).</summary>
        public string NavigateToExtensionId { get; }

        /// <summary>The credential types that the extension serves (authentication tiles and pages).</summary>
        public CredentialTypes CredentialTypes { get; }
    }

    /// <summary>Registration helpers that write the extension metadata.</summary>
    public static class ExtensionRegistrationExtensions
    {
        /// <summary>Metadata from the [Extension] attribute of the registered type.</summary>
        public static IRegistrationBuilder<TLimit, TActivatorData, TStyle> WithExtensionMetadata<TLimit, TActivatorData, TStyle>(
            this IRegistrationBuilder<TLimit, TActivatorData, TStyle> registration)
        {
            var attribute = ExtensionAttribute.GetExtensionAttribute<TLimit>();
            if (attribute == null) throw new ArgumentException($"Type '{typeof(TLimit)}' has no [Extension] attribute.", nameof(registration));
            return registration.WithExtensionMetadata(attribute.Id, attribute.ParentId, attribute.Order);
        }

        /// <summary>The same, with the registered type named: WithExtensionMetadata&lt;T&gt;().</summary>
        public static IRegistrationBuilder<T, ConcreteReflectionActivatorData, SingleRegistrationStyle> WithExtensionMetadata<T>(
            this IRegistrationBuilder<T, ConcreteReflectionActivatorData, SingleRegistrationStyle> registration)
        {
            return registration.WithExtensionMetadata<T, ConcreteReflectionActivatorData, SingleRegistrationStyle>();
        }

        public static IRegistrationBuilder<TLimit, TActivatorData, TStyle> WithExtensionMetadata<TLimit, TActivatorData, TStyle>(
            this IRegistrationBuilder<TLimit, TActivatorData, TStyle> registration, string id, string parentId, int order = 0)
        {
            return registration
                .WithMetadata(nameof(CredentialExtensionMetadata.Id), id)
                .WithMetadata(nameof(CredentialExtensionMetadata.ParentId), parentId)
                .WithMetadata(nameof(CredentialExtensionMetadata.Order), order);
        }

        public static IRegistrationBuilder<TLimit, TActivatorData, TStyle> WithNavigationMetadata<TLimit, TActivatorData, TStyle>(
            this IRegistrationBuilder<TLimit, TActivatorData, TStyle> registration, string navigateToExtensionId)
        {
            return registration.WithMetadata(nameof(CredentialExtensionMetadata.NavigateToExtensionId), navigateToExtensionId);
        }

        public static IRegistrationBuilder<TLimit, TActivatorData, TStyle> WithCredentialTypesMetadata<TLimit, TActivatorData, TStyle>(
            this IRegistrationBuilder<TLimit, TActivatorData, TStyle> registration, CredentialTypes credentialTypes)
        {
            return registration.WithMetadata(nameof(CredentialExtensionMetadata.CredentialTypes), credentialTypes);
        }

        /// <summary>The extensions registered under the parent id, in their order.</summary>
        public static IEnumerable<IExtension> GetChildrenExtensions(this IComponentContext context, string parentId)
        {
            return context.Resolve<IEnumerable<Lazy<IExtension, CredentialExtensionMetadata>>>()
                .Where(p => p.Metadata.ParentId == parentId)
                .OrderBy(p => p.Metadata.Order)
                .Select(p => p.Value)
                .ToArray();
        }
    }

    public static class AssemblySourceExtensions
    {
        /// <summary>Adds the assembly to those searched for views, once.</summary>
        public static void RegisterAssembly(this IObservableCollection<Assembly> assemblySource, Assembly assembly)
        {
            if (!assemblySource.Contains(assembly)) assemblySource.Add(assembly);
        }
    }
}
