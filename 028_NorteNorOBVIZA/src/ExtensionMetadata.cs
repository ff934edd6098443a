using System.Collections.Generic;

namespace NorteNor.OBVIZA
{
    public class ExtensionMetadata
    {
        /// <summary>
        /// Gets menu item ID. <see cref="PluginIds"/> for reserved IDs for root menu.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets parent menu item ID. <see cref="PluginIds"/> for reserved IDs for root menu.
        /// </summary>
        public string ParentId { get; }

        /// <summary>
        /// Gets 0-based order of the menu item in its parent menu item.
        /// </summary>
        public int Order { get; }

        /// <summary>
        /// Keys are the property names "Id", "ParentId" and "Order". A missing key leaves null IDs
        /// or Order 0. Values must be exactly string and int, or the casts throw.
        /// </summary>
        public ExtensionMetadata(IDictionary<string, object> metadata)
        {
            if (metadata.TryGetValue(nameof(Id), out object value)) Id = (string)value;
            if (metadata.TryGetValue(nameof(ParentId), out value)) ParentId = (string)value;
            if (metadata.TryGetValue(nameof(Order), out value)) Order = (int)value;
        }
    }
}
