using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    /// <summary>
    /// Encapsulates a result returned by a HTTP request. 
    /// </summary>
    internal class PasswordResultJson
    {
        #region Properties

        /// <summary>
        /// Determines whether the HTTP request was successful.
        /// </summary>
        [JsonProperty("isvalid")]
        public bool IsValid { get; set; }

        /// <summary>
        /// Gets collection of fields to be updated.
        /// </summary>
        [JsonProperty("fields")]
        public IReadOnlyList<PasswordResultFieldJson> Fields { get; set; }

        #endregion
    }
}
