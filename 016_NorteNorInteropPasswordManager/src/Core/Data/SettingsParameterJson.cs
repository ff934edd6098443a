using Newtonsoft.Json;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    /// <summary>
    /// Raw settings value as read from or written to JSON. Name is not serialized and is set by the
    /// owner.
    /// </summary>
    internal class SettingsParameterJson
    {
        #region Properties

        /// <summary>
        /// Determines the original <see cref="AppSettingsParameter"/> value data type.
        /// </summary>
        [JsonProperty("type")]
        internal SettingsType Type { get; set; }

        /// <summary>
        /// Determines whether <see cref="AppSettingsParameter"/> value should be shown to the user.
        /// </summary>
        [JsonProperty("show")]
        internal bool Show { get; set; }

        /// <summary>
        /// Determines whether to enable setting visible to user.
        /// </summary>
        [JsonProperty("enable")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Gets the string representation of the parameter value.
        /// </summary>
        [JsonProperty("value")]
        public object Value { get; set; }

        /// <summary>
        /// Gets the parameter name.
        /// </summary>
        [JsonIgnore]
        public SettingsParameterName Name { get; set; }

        #endregion
        
        /// <summary>
        /// A shallow copy; Value is shared when it holds a reference type.
        /// </summary>
        public SettingsParameterJson Clone()
        {
            var clonedInstance = (SettingsParameterJson)MemberwiseClone();

            return clonedInstance;
        }
    }
}
