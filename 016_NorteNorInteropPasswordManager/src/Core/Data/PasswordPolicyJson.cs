using Newtonsoft.Json;
using System.Collections.Generic;
namespace NorteNor.Interop.PasswordManager.Core.Data
{
	/// <summary>
	/// Internal JSON descriptor of password policy.
	/// </summary>
	internal class PasswordPolicyJson
	{
		/// <summary>
		/// Password complexity.
		/// </summary>
		[JsonProperty("mix")]
		public PasswordPolicyComplexity Complexity { get; set; }

		/// <summary>
		/// Minumum password length.
		/// </summary>
		[JsonProperty("minlen")]
		public int MinLength { get; set; }

		/// <summary>
		/// Maximum password length.
		/// </summary>
		[JsonProperty("maxlen")]
		public int MaxLength { get; set; }

		/// <summary>
		/// Password constraint.
		/// </summary>
		[JsonProperty("constraint")]
		internal PasswordPolicyConstraint Constraint { get; set; }

		/// <summary>
		/// Whether to generate a random password or not.
		/// </summary>
		[JsonProperty("generate")]
		internal bool Generate { get; set; }

		/// <summary>
		/// Password history.
		/// </summary>
		[JsonProperty("hist")]
		internal IList<string> PasswordHistory { get; set; }

		/// <summary>
		/// Original password.
		/// </summary>
		[JsonProperty("wpsw")]
		internal string CurrentPassword { get; set; }

		internal PasswordPolicyJson()
		{
			// Starts with an empty history so callers can add entries without a null check.
			PasswordHistory = new List<string>();
		}

		/// <summary>
		/// Returns a copy of object.
		/// </summary>
		internal PasswordPolicyJson Clone()
		{
			// Shallow copy, so PasswordHistory is the same list instance in the original and the
			// copy.
			return (PasswordPolicyJson)MemberwiseClone();
		}
	}
}
