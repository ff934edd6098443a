/*
 * Lists the kinds of field, which Json.NET writes and reads as their one-letter EnumMember codes
 * through StringEnumConverter rather than as member names.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    internal enum FieldType
    {
        [EnumMember(Value = "t")]
        Text,
        [EnumMember(Value = "p")]
        Password,
        [EnumMember(Value = "l")]
        ListBox,
        [EnumMember(Value = "c")]
        CheckBox,
        /// <summary>
        /// RadioButtons is marked Obsolete, so code that uses it gets a compiler warning, but it
        /// still serializes as "r".
        /// </summary>
        [EnumMember(Value = "r")]
        [Obsolete]
        RadioButtons,
        [EnumMember(Value = "b")]
        Button,
        [EnumMember(Value = "d")]
        ComboBox,
        [EnumMember(Value = "m")]
        Matching
    }
}
