/*
 * Exposes to COM three operations: add a question entry, save with a custom-question flag, and
 * restore defaults.
 */
using System;
using System.Runtime.InteropServices;

using Cpl = NorteNor.OBVIZA.RecoveryQuestions.Properties.Resources;

namespace NorteNor.OBVIZA.RecoveryQuestions
{
	#region COM Interface

	/// <summary>
	/// COM clients bind to this fixed GUID, so changing it breaks them.
	/// </summary>
	[Guid("7F739DA1-C807-4F49-89D2-A55039E865CA")]
	[ComVisible(true)]
	public interface IRecoveryQuestionsElevatedSettings
	{
		void AddModifiedQuestion(string questionText, bool isEnabled, bool isCustom);

		void Save(bool isCustomUserQuestionAllowed);

		void RestoreDefaults();
	}

	#endregion
}
