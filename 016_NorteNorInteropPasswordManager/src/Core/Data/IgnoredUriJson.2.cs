using Newtonsoft.Json;
namespace NorteNor.Interop.PasswordManager.Core.Data
{
	/// <summary>
	/// Internal JSON descriptor of ignore list item.
	/// </summary>
	[JsonConverter(typeof(IgnoredUriConverter))]
	internal class IgnoredUriJson
	{
		/// <summary>
		/// URI string.
		/// </summary>
		public string Uri { get; set; }

		/// <summary>
		/// Original URI string.
		/// </summary>
		public string OriginalUri { get; set; }

		/// <summary>
		/// Returns a copy of object.
		/// </summary>
		public IgnoredUriJson Clone()
		{
			// Shallow copy: both members are strings, so the copy shares nothing mutable.
			return (IgnoredUriJson)MemberwiseClone();
		}
	}
}
