/*
 * JSON shape of an import source: Id, Name and BrowserPath map to "id", "name" and "url". Browser
 * is skipped by the serializer, so it keeps its default value after deserialization.
 */
namespace NorteNor.Interop.PasswordManager.Core.Data
{
    using Newtonsoft.Json;

    // Описывает браузер
    internal class ImportSourceJson
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonIgnore]
        public BrowserType Browser { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("url")]
        public string BrowserPath { get; set; }

        public ImportSourceJson Clone()
        {
            return (ImportSourceJson)MemberwiseClone();
        }

    }
}
