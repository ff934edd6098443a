/*
 * Serializes a group as just its name string. On reading, it builds a GroupJson whose Name and
 * OriginalName both start as the trimmed name, so later renames can be compared against
 * OriginalName.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    [JsonConverter(typeof(GroupConverter))]
    internal class GroupJson
    {
        public string Name { get; set; }
        public string OriginalName { get; set; }

        public GroupJson Clone()
        {
            // Shallow copy; both members are strings.
            return (GroupJson)MemberwiseClone();
        }
    }

    internal class GroupConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // OriginalName is not written; only the current Name is stored.
            var jsonString = JToken.FromObject(((GroupJson)value).Name, serializer);
            jsonString.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var groupName = JToken.Load(reader).ToObject<string>(serializer);
            // A blank or null name gives empty names, while "  Work " gives Work for both.
            return string.IsNullOrWhiteSpace(groupName) 
                ? new GroupJson { Name = string.Empty, OriginalName = string.Empty }
                : new GroupJson
                {
                    Name = groupName.Trim(),
                    OriginalName = groupName.Trim()
                };
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(GroupJson) == objectType;
        }
    }
}
