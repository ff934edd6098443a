using System;
using System.Runtime.Serialization;
using NorteNor.Interop.PasswordManager.Properties;

namespace NorteNor.Interop.PasswordManager
{
	/// <summary>
	/// Provides a locked password manager exception.
	/// </summary>
	/// <version>2.0.0</version>
	[Serializable]
	public class PasswordManagerLockedException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PasswordManagerLockedException"/> class.
		/// </summary>
		public PasswordManagerLockedException()
			: base(Resources.Error_OperationBlocked)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PasswordManagerLockedException"/> class.
		/// </summary>
		/// <param name="message"> message.</param>
		public PasswordManagerLockedException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PasswordManagerLockedException"/> class.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="inner">Inner exception.</param>
		public PasswordManagerLockedException(string message, Exception inner)
			: base(message, inner)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PasswordManagerLockedException"/> class.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Streaming context.</param>
		protected PasswordManagerLockedException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
