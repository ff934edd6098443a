using System;
using Newtonsoft.Json;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    // format the IgnoredUriJson
    // "url": The address of an exception management, in the RegEx format
    // "enable":	Logic value indicating permission (true – allow, false – deny)
    // {
    //     "url":"^https{0,1}://[a-zA-Z0-9\-\.]*\.domain\.com/",
    //     "enable":true
    // }
    [JsonConverter(typeof(IgnoredUriConverter))]
    internal class IgnoredUriJson
    {
        /// <summary>
        /// Current pattern, possibly edited.
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// Pattern as loaded. It serves as the identity in comparisons.
        /// </summary>
        public string OriginalUri { get; set; }
    }
}
