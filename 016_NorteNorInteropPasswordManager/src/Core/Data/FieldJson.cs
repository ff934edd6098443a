using System.Collections.Generic;
using System.ComponentModel;
using NorteNor.Interop.PasswordManager.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    /// <summary>
    /// Represents serializable information about profile field.
    /// </summary>
    internal class FieldJson
    {
        #region Properties

        /// <summary>
        /// Gets the field unique identifier.
        /// </summary>
        [JsonProperty("index")]
        public string Id { get; set; }

        /// <summary>
        /// Gets the internal representation of the field type.
        /// </summary>
        [JsonProperty("type")]
        public FieldType TypeInternal { get; set; }

        /// <summary>
        /// Determines whether the text field is editable.
        /// </summary>
        [JsonProperty("readonly")]
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets the field user friendly name.
        /// </summary>
        [JsonProperty("disp")]
        public string Name { get; set; }

        /// <summary>
        /// Determines whether the field should not be included in a password log in/change.
        /// If this indicator is true the field could be considered for correcting durring a general login process. 
        /// </summary>
        [JsonProperty("ignore")]
        public bool Ignore { get; set; }

        /// <summary>
        /// Determines whether the field is a behind-the-scene field.
        /// </summary>
        [JsonProperty("special")]
        public bool IsSpecial { get; set; }

        /// <summary>
        /// The string value assigned to the field.
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }
        
        /// <summary>
        /// Gets the password policy assigned to the password field.
        /// </summary>
        [JsonProperty("policy")]
        public string Policy { get; set; }
        
        /// <summary>
        /// Gets the "select to fill" values history.
        /// </summary>
        [JsonProperty("hist")]
        public List<string> History { get; set; }

        /// <summary>
        /// Gets a list of elements which list of element in the "ListBox" field.
        /// </summary>
        [JsonProperty("vals")]
        public List<string> Values { get; set; }

        /// <summary>
        /// Gets an identifier of the associated account.
        /// </summary>
        [JsonProperty("accid")]
        public int AccId { get; set; }

        /// <summary>
        /// Determines whether the field is not visible to a user.
        /// </summary>
        [JsonProperty("hide")]
        public bool IsHidden { get; set; }

        /// <summary>
        /// The key code of the key to be pressed after the field value has been typed 
        /// using <see cref="FieldDirection.Down"/> or <see cref="FieldDirection.Up"/> constant in case if the field is a SELECT element. 
        /// Determines the direction of the target field in a field chain.
        /// Only 0 or 1 should be used. 
        /// </summary>
        [JsonProperty("rdir", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(FieldDirection.None)]
        public FieldDirection Direction { get; set; }

        /// <summary>
        /// Gets the unknown parameters collection.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> AdditionalData { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Lists start empty rather than null, so callers can add to them straight away.
        /// </summary>
        public FieldJson()
        {
            History = new List<string>();
            Values = new List<string>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// A shallow copy: History, Values and AdditionalData are shared with the original.
        /// </summary>
        public FieldJson Clone()
        {
            return (FieldJson)MemberwiseClone();
        }

        #endregion
        #region Json predecessor methods

        /// <summary>
        /// A null or empty history is left out of the output.
        /// </summary>
        public bool ShouldSerializeHistory()
        {
            return History != null && History.Count > 0;
        }

        /// <summary>
        /// vals is written only for ListBox fields.
        /// </summary>
        public bool ShouldSerializeValues()
        {
            return TypeInternal == FieldType.ListBox;
        }

        #endregion
    }
}
