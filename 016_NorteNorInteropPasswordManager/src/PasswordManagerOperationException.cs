using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace NorteNor.Interop.PasswordManager
{
	/// <summary>
	/// Password manager operation exception.
	/// </summary>
	/// <version>2.0.0</version>
	[Serializable]
	public class PasswordManagerOperationException : Exception
	{
		/// <summary>
		/// Matches the first hexadecimal literal in the message, for example "failed 0x80070005"
		/// yields 80070005.
		/// </summary>
		private static readonly Regex hResultRegex = new Regex(
			@"0[xX](?<value>[0-9a-fA-F]+)", RegexOptions.Singleline | RegexOptions.Compiled);

		/// <summary>
		/// Initializes a new instance of the <see cref="PasswordManagerOperationException"/> class.
		/// </summary>
		public PasswordManagerOperationException()
			: base("Operation failed")
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PasswordManagerOperationException"/> class.
		/// </summary>
		/// <param name="message"> message.</param>
		public PasswordManagerOperationException(string message)
			: base(string.IsNullOrWhiteSpace(message) ? "Operation failed" : message)
		{
			this.InitializeHResult(message);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PasswordManagerOperationException"/> class.
		/// with a specified error message and a reference to the inner exception that is the
		/// cause of this exception.
		/// </summary>
		/// <param name="message">The error message.</param>
		/// <param name="inner">
		/// The exception that is the cause of the current exception.
		/// </param>
		public PasswordManagerOperationException(string message, Exception inner)
			: base(message, inner)
		{
			this.InitializeHResult(message);
		}

		/// <summary>
		/// Initializes a new instance of the<see cref="PasswordManagerOperationException"/> class.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Streaming context.</param>
		protected PasswordManagerOperationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		private void InitializeHResult(string message)
		{
			if (message == null)
			{
				return;
			}

			var group = hResultRegex.Match(message).Groups["value"];
			if (!group.Success)
			{
				return;
			}

			uint value;
			// Parsing as uint accepts values above int.MaxValue, and the unchecked cast keeps
			// their bit pattern: 0x80070005 becomes -2147024891. Values longer than eight hex
			// digits fail to parse and leave HResult unchanged.
			if (uint.TryParse(group.Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
			{
				this.HResult = (int)value;
			}
		}
	}
}
