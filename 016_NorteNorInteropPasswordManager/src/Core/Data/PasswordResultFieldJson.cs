using Newtonsoft.Json;
namespace NorteNor.Interop.PasswordManager.Core.Data
{
	/// <summary>
	/// Internal JSON descriptor of password validation results.
	/// </summary>
	internal class PasswordResultFieldJson
	{
		/// <summary>
		/// Password policy or history index.
		/// </summary>
		[JsonProperty("index")]
		public string Id { get; set; }

		/// <summary>
		/// Whether password meets a constraint or not.
		/// </summary>
		[JsonProperty("isvalid")]
		public bool IsValid { get; set; }

		/// <summary>
		/// Validation message.
		/// </summary>
		[JsonProperty("explain")]
		public string Message { get; set; }
	}
}
