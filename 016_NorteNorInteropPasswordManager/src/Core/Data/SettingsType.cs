/*
 * Value kinds a setting can hold, written to JSON as one-letter EnumMember codes by
 * StringEnumConverter rather than as names.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    internal enum SettingsType
    {
        [EnumMember(Value = "s")]
        String,
        [EnumMember(Value = "b")]
        Bool,
        [EnumMember(Value = "i")]
        Integer
    }
}
