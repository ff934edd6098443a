namespace NorteNor.Interop.PasswordManager
{
	/// <summary>
	/// Provides trace options.
	/// </summary>
	/// <remarks>
	/// By default tracing is off.
	/// Before using it please ensure you register a trace log listener.
	/// </remarks>
	/// <version>2.0.0</version>
	public static class TraceOptions
	{
		/// <summary>
		/// Gets or sets a value indicating whether DP trace should output JSON data structures.
		/// </summary>
		/// <value>
		///   <c>true</c> to trace JSON data structures; otherwise, <c>false</c>.
		/// </value>
		public static bool TraceJson { get; set; }
	}
}
