using NorteNor.Interop.PasswordManager.Abstractions.Data;
using Newtonsoft.Json;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    /// <summary>
    /// Represents a serializable information about the browser integration settings.
    /// </summary>
    internal class BrowserIntegrationJson
    {
        /// <summary>
        /// Gets the target browser type. 
        /// </summary>
        [JsonIgnore]
        public BrowserType Browser { get; internal set; }

        /// <summary>
        /// Gets the target browser executable path.
        /// </summary>
        [JsonProperty("path")]
        public string BrowserPath { get; internal set; }

        /// <summary>
        /// Determines whether the browser has integration installed.
        /// </summary>
        [JsonProperty("integration")]
        public bool IsIntegrated { get; internal set; }

        /// <summary>
        /// Determines whether notices are shown for the browser.
        /// </summary>
        [JsonProperty("shownotice")]
        public bool IsNotificationsEnabled { get; internal set; }

        /// <summary>
        /// Makes a copy of the current instance.
        /// </summary>
        /// <returns>A copy of the current instance.</returns>
        public BrowserIntegrationJson Clone()
        {
            // A shallow copy. All members are a value type or a string, so the copy is
            // independent.
            return (BrowserIntegrationJson)MemberwiseClone();
        }
    }
}
