namespace NorteNor.Interop.RecoveryQuestions
{
	/// <summary>
	/// Constants for the NorteNor administrative policies.
	/// </summary>
	public static class PolicyKeysRecoveryQuestions
	{
		/// <summary>
		/// Policy key to enable/disable the use of custom user questions.
		/// </summary>
		public const string IsCustomUserQuestionAllowed = "C77066C6-C7A4-4887-9BF6-4A73D202F58C";

		/// <summary>
		/// Policy key containing the administrator set list of authentication domains used to filter the available list of recovery questions that can be answered.
		/// </summary>
		public const string AuthenticationDomains = "8762E9C9-239B-4E51-8C3B-E02487E467D0";

		/// <summary>
		/// Policy key containing the administrative set list of predefined questions that can be answered.
		/// </summary>
		public const string PredefinedQuestions = "133D6508-3DB2-40B1-A194-F3F8593713C2";

		/// <summary>
		/// Policy key containing the administrative set list of custom questions that can be answered.
		/// </summary>
		public const string CustomQuestions = "F20B3AAD-5BBC-4216-AEA8-66C6BCA34325";
	}
}
