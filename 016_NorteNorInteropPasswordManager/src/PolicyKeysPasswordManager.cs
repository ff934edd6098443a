using System.Collections.Generic;

namespace NorteNor.Interop.PasswordManager
{
	/// <summary>
	/// Password Manager policies keys.
	/// </summary>
	/// <version>2.0.0</version>
	public static class PolicyKeysPasswordManager
	{
		/// <summary>
		/// Policy key to show password complexity to end user.
		/// </summary>
		public const string ShowPasswordComplexity = "F92E4829-5D09-4A08-9901-0D1DD86837FD";

		/// <summary>
		/// Policy keys mapping: key - policy guid, value - string key.
		/// </summary>
		public static readonly IReadOnlyDictionary<string, string> PolicyKeysMapping =
			new Dictionary<string, string>
			{
				[ShowPasswordComplexity] = nameof(ShowPasswordComplexity)
			};
	}
}
