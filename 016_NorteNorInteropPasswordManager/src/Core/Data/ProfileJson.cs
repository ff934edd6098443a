using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    /// <summary>
    /// Represents a serializable information about login profile.
    /// </summary>
    internal class ProfileJson
    {
        #region Properties

        /// <summary>
        /// Gets the profile unique identifier.
        /// </summary>
        [JsonIgnore]
        public string Id { get; set; }

        /// <summary>
        /// Determines whether password is allowed to be read by a user.
        /// </summary>
        [DefaultValue(true)]
        [JsonProperty("allowpsw", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public bool AllowViewPassword { get; set; }

        /// <summary>
        /// The page URL indicating the associated site. For web-based applications.
        /// </summary>
        [JsonProperty("auxurl")]
        public string Location { get; set; }

        /// <summary>
        /// The login profile name.
        /// </summary>
        [JsonProperty("profilename")]
        public string Name { get; set; }

        /// <summary>
        /// Specify an account name.
        /// </summary>
        [JsonProperty("userhint", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string UserHint { get; set; }

        /// <summary>
        /// The group name. This field should not be blank when a profile assigned to a group.
        /// </summary>
        [JsonProperty("groupname")]
        public string Group { get; set; }

        /// <summary>
        /// Determines whether the profile has been obtained from the IP repository.
        /// </summary>
        [JsonProperty("ismanaged")]
        public bool IsManaged { get; set; }

        /// <summary>
        /// Determines whether the profile has been copied from the IP profile.
        /// </summary>
        [JsonProperty("ismanagedpr")]
        public bool IsCreatedFromManaged { get; set; }

        /// <summary>
        /// Indicates whether a login could be performed succesfully.
        /// </summary>
        [DefaultValue(true)]
        [JsonProperty("canbelaunched", DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool CanLogin { get; set; }

        /// <summary>
        /// Determines whether the profile has been uncompromised during the last check.
        /// </summary>
        [JsonProperty("isuncompromised")]
        public bool IsLoginUncompromised { get; set; }

        /// <summary>
        /// Determines the profile password compromised status.
        /// </summary>
        [JsonProperty("iscompromised")]
        public bool IsPasswordCompromised { get; set; }

        /// <summary>
        /// A valid compromising request indicator. 1 for break profile; 0 for uncompromised profile; 2 while verifying the compromising status of the password. 
        /// </summary>
        [JsonProperty("pswstrength")]
        public byte Strength { get; set; }

        /// <summary>
        /// Determines whether any additional actions are required to complete or initiate the authentication process,
        /// e.g. form submittion.
        /// </summary>
        [JsonProperty("submit")]
        public bool IsAutoSubmit { get; set; }

        /// <summary>
        /// Determines whether a notification about auto-submit is required to show up.
        /// </summary>
        [JsonProperty("showsubmit")]
        public bool ShowAutoSubmit { get; set; }

        /// <summary>
        /// Gets the associated OS reference information.
        /// </summary>
        [JsonIgnore]
        public IReadOnlyList<WindowsReferencePrivate> References { get; set; }

        /// <summary>
        /// Gets the additional profile fields collection.
        /// </summary>
        [JsonProperty("fields")]
        public IEnumerable<FieldJson> Fields { get; set; }

        /// <summary>
        /// User defined password policy. The value is determined by UI layer.
        /// </summary>
        [JsonProperty("policy", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Policy { get; set; }

        /// <summary>
        /// Gets a number indicating the relation to an activity.
        /// </summary>
        [JsonIgnore]
        public uint OperationHandle { get; set; }

        #endregion
        #region Constructor

        /// <summary>
        /// References and Fields start empty so they are never null after construction.
        /// </summary>
        public ProfileJson()
        {
            References = new List<WindowsReferencePrivate>().AsReadOnly();
            Fields = Enumerable.Empty<FieldJson>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fields are copied one by one, but References and each field's lists are still shared.
        /// </summary>
        public ProfileJson Clone()
        {
            var clonedObject = (ProfileJson)MemberwiseClone();
            clonedObject.Fields = Fields.Select(p => p.Clone()).ToArray();
            return clonedObject;
        }

        #endregion
    }
}
