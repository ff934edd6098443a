using System.ComponentModel;
using Newtonsoft.Json;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    /// <summary>
    /// Represents serialized information about any Windows reference.
    /// A Windows accounts could be used to implement the security key authentication.
    /// </summary>
    internal class WindowsReferencePrivate : WindowsReference
    {
        /// <summary>
        /// Gets the serialized windows reference name.
        /// </summary>
        [JsonIgnore]
        public string Name { get; set; }

        [JsonProperty("disp")]
        public override string DisplayName { get; protected set; }

        /// <summary>
        /// False is omitted from output, so a missing key reads back as false.
        /// </summary>
        [JsonProperty("password", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool IsPassword { get; set; }

        /// <summary>
        /// Not serialized; IsReadOnly and IsManaged must be set after reading.
        /// </summary>
        [JsonIgnore]
        public bool IsReadOnly { get; set; }

        [JsonIgnore]
        public bool IsManaged { get; set; }
    }
}
